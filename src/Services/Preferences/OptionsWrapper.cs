/*
 * Reads Outlook email history settings from a database's preference store and returns them as
 * typed values. Each key property builds a preference name, and most of these names start with the
 * current user's id in upper case. Each typed property passes its name to one of the As...
 * helpers. The helper looks the name up in _database.Preferences.Preferences and converts the
 * stored text to a bool, an enum or a date. The typed properties read the store again on every
 * access, except the setup date, which is kept in a field once it is parsed.
 */
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Database;
using Act.WebAPI;
using System;

namespace Act.Outlook.API.Services.Preferences
{
    public class OptionsWrapper
    {
        /// <summary>
        /// With current user id "U1" this gives "U1_EMAIL/ACTEMAIL/HISTORYOPTION". With no current
        /// user it gives "_EMAIL/ACTEMAIL/HISTORYOPTION".
        /// </summary>
        public string HistoryOptionKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYOPTION";

        public string RecordUserToUserEmails => $"{CurrentUserId}_Email/ActEmail/HistoryUserToUserEmails";

        public string SentHistoryIsPrivateKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYPRIVATE";

        /// <summary>
        /// This key and the next have no user prefix, so each names one setting shared by every
        /// user of the database.
        /// </summary>
        public string AllowUserAttachmentsKey => "ALLOW_USER_EMAIL_ATTACHMENTS";

        public string AllowEmailAttachmentKey => "ALLOW_EMAIL_ATTACHMENTS";

        public string SentHistoryExcludeMyRecordKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYSENDEXCLUDEMYRECORD";

        public string HistoryIncomingOptionKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYINCOMINGOPTION";

        public string HistoryRecievedPrivateKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYRECEIVEPRIVATE";

        public string InitialOutlookSetupKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/INITIALOUTLOOKSETUPDATE";

        public string HistoryAttachOptionKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHOPTION";

        public string HistoryAttachPrivateKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHPRIVATE";

        public string HistoryAttachContactTypeKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHCONTACTTYPE";

        public string HistoryCreateContactsKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHCREATECONTACTS";

        public string HistoryAttachMyRecordKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHADDMYRECORD";

        public string InvitationCreateActivityKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY";

        public string NotifyUnmatchedContactsKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYNOTIFYOFUNMATCHEDCONTACTS";

        public string ExcludeOutlookSearchPrefKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/EXCLUDEEXCHANGEGROUPSEARCH";

        /// <summary>
        /// Kept per instance, so each wrapper reads the setup date of its own database and user.
        /// </summary>
        private DateTime _prefsInitialDate = DateTime.MaxValue;

        /// <summary>
        /// Each bool property is true only when the stored text, upper-cased, equals "TRUE". A
        /// missing key reads as false.
        /// </summary>
        public bool ExcludeExchangeGroupSearch => AsBool(ExcludeOutlookSearchPrefKey);

        public bool AllowUserToUserHistory => AsBool(RecordUserToUserEmails);

        public bool AdminAllowEmailAttachments => AsBool(AllowEmailAttachmentKey);

        public AppointmentEditCreateOption AppointmentEditCreateOptions => AsActivityRecordOptions(InvitationCreateActivityKey);

        public HistoryEmailRecordingOption SentHistoryType => AsHistoryEmailRecordingOption(HistoryOptionKey);

        public bool SentHistoryIsPrivate => AsBool(SentHistoryIsPrivateKey);

        public bool SentExcludeMyRecord => AsBool(SentHistoryExcludeMyRecordKey); 

        public HistoryEmailRecordingOption ReceivedEmailHistoryType => AsHistoryEmailRecordingOption(HistoryIncomingOptionKey);

        public bool ReceivedHistoryIsPrivate => AsBool(HistoryRecievedPrivateKey);

        public DateTime InitialPrefSetupdate => AsHistoryPrefsInitialDate(InitialOutlookSetupKey);

        public HistoryEmailRecordingOption HistoryType => AsHistoryEmailRecordingOption(HistoryAttachOptionKey);

        public bool HistoryAttachIsPrivate => AsBool(HistoryAttachPrivateKey);

        public HistoryContactsOption ContactsToBeAttachedType => AsHistoryContactsOption(HistoryAttachContactTypeKey);

        public bool CreateMissingContacts => AsBool(HistoryCreateContactsKey);

        public bool ExcludeMyRecordForContacts => AsBool(HistoryAttachMyRecordKey);

        public bool NotifyNonExistingContacts => AsBool(NotifyUnmatchedContactsKey);

        /// <summary>
        /// Resolved once, when the type is first used, so an ILogSupport must already be registered
        /// in ServiceContainer.Current by then.
        /// </summary>
        private static readonly ILogSupport Log = ServiceContainer.Current.Get<ILogSupport>();

        private readonly ActDatabase _database;

        public OptionsWrapper(ActDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Upper-casing makes the prefix the same whatever case the id arrives in: "ab12" and
        /// "AB12" both give "AB12_...".
        /// </summary>
        private string CurrentUserId
        {
            get
            {
                var currentUser = _database.Users?.CurrentUserInfo?.Id;
                if (!string.IsNullOrEmpty(currentUser))
                {
                    return currentUser.ToUpper();
                }

                // A null Users, a null CurrentUserInfo and an empty id all end here, and every key
                // built from this result then starts with a bare underscore.
                Log.LogDebug($"{nameof(CurrentUserId)} Accessed while null or empty.");

                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the same key as AllowUserToUserHistory, so the two properties always agree.
        /// </summary>
        public bool UserToUserAllowed => AsBool(RecordUserToUserEmails);

        private DateTime AsHistoryPrefsInitialDate(string optionKey)
        {
            var preferences = _database.Preferences;
            Log.LogDebug($"{nameof(AsHistoryPrefsInitialDate)} * {optionKey}");

            try
            {
                // Parsing happens only while the field still holds its MaxValue start value. A
                // stored date is returned on later calls without touching the store, and the
                // result stays MaxValue while the setup key is absent.
                if (_prefsInitialDate == DateTime.MaxValue && preferences.Preferences.ContainsKey(InitialOutlookSetupKey))
                {
                    // A failed TryParse sets the field to DateTime.MinValue. That is no longer
                    // MaxValue, so this wrapper does not retry the parse.
                    DateTime.TryParse(preferences.Preferences[optionKey].Value.ToString(), out _prefsInitialDate);
                }
            }
            catch (Exception e)
            {
                Log.LogDebug($"{nameof(AsHistoryPrefsInitialDate)} * failed {e.Message}");
            }

            return _prefsInitialDate;
        }

        private AppointmentEditCreateOption AsActivityRecordOptions(string optionKey)
        {
            Log.BeginMethod($"{nameof(AsActivityRecordOptions)}", $"{nameof(AsActivityRecordOptions)}");
            var preferences = _database.Preferences;
            var editAndCreate = AppointmentEditCreateOption.EditAndCreate;
            // A missing key falls back to the text "1". Enum.TryParse accepts numeric text, so
            // this gives the member whose value is 1.
            var option = "1";
            if (preferences.Preferences.ContainsKey(optionKey))
            {
                option = preferences.Preferences[optionKey].Value.ToString();
            }

            // TryParse always writes its out argument, so the result is the parsed member or, when
            // the text does not parse, the enum's zero value.
            Enum.TryParse(option, true, out editAndCreate);
            Log.EndMethod($"{nameof(AsActivityRecordOptions)}", $"{nameof(AsActivityRecordOptions)}");
            return editAndCreate;
        }

        private HistoryEmailRecordingOption AsHistoryEmailRecordingOption(string optionKey)
        {
            var preferences = _database.Preferences;
            Log.LogDebug($"{nameof(AsHistoryEmailRecordingOption)} * {optionKey}");

            var option = HistoryEmailRecordingOption.Invalid;

            try
            {
                var historyOption = string.Empty;

                if (preferences.Preferences.ContainsKey(optionKey))
                {
                    historyOption = preferences.Preferences[optionKey].Value.ToString();
                }

                // A missing key leaves the text empty, which does not parse, so the result is then
                // the enum's zero value. The Invalid start value is returned only when an
                // exception is thrown before TryParse runs.
                Enum.TryParse(historyOption, true, out option);
                Log.LogDebug($"{nameof(AsHistoryEmailRecordingOption)} * result {option}");
            }
            catch (Exception e)
            {
                Log.LogDebug($"{nameof(AsHistoryEmailRecordingOption)} * failed {e.Message}");
            }

            return option;
        }

        private HistoryContactsOption AsHistoryContactsOption(string optionKey)
        {
            var preferences = _database.Preferences;
            Log.LogDebug($"{nameof(AsHistoryContactsOption)} * {optionKey}");

            var option = HistoryContactsOption.From;

            try
            {
                // Here TryParse runs only when the key exists, so a missing key keeps From. A
                // value that is present but does not parse gives the enum's zero value.
                if (preferences.Preferences.ContainsKey(optionKey))
                {
                    Enum.TryParse(preferences.Preferences[optionKey].Value.ToString(), true, out option);
                }

                Log.LogDebug($"{nameof(AsHistoryContactsOption)} * result {option}");
            }
            catch (Exception e)
            {
                Log.LogDebug($"{nameof(AsHistoryContactsOption)} * failed {e.Message}");
            }

            return option;
        }

        private bool AsBool(string optionKey)
        {
            Log.LogDebug($"{nameof(AsBool)} * {optionKey}");
            var preferences = _database.Preferences;
            var value = false;

            try
            {
                if (preferences.Preferences.ContainsKey(optionKey))
                {
                    // ToUpper makes the comparison ignore case, so "true" and "True" both count,
                    // while "1" or "yes" do not.
                    value = preferences.Preferences[optionKey].Value.ToString().ToUpper() == "TRUE";
                }

                Log.LogDebug($"{nameof(AsBool)} * result {value.ToString().ToUpper()}");
            }
            catch (Exception e)
            {
                // Exceptions such as a null stored Value are logged at debug level, and the method
                // returns false.
                Log.LogDebug($"{nameof(AsBool)} * failed {e.Message}");
            }

            return value;
        }
    }
}
