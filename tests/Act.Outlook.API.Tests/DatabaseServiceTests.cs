/*
 * Exercises the primary database's sub-services against the seeded Sales data. It covers saving
 * and reloading preferences, the history recording options derived from them, the option lookup
 * lists, users and currency, paged group contacts, opportunities, contact fields turned into
 * editable fields, and the XML round trip of the activity layout. Offline points at book 99, which
 * no call to WriteBook creates, to show what each service returns without a connection.
 * Preferences added to the shared cache are removed or reloaded before a test ends.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.CustomField;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Localization;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using Xunit;
using static Act.Outlook.API.Tests.ApiFixture;

namespace Act.Outlook.API.Tests
{
    [Collection("api")]
    public class DatabaseServiceTests
    {
        private readonly ApiFixture _api;

        public DatabaseServiceTests(ApiFixture api)
        {
            _api = api;
        }

        private ActDatabase Db => _api.Database;

        /// <summary>
        /// Each access builds a new, unconnected database, so nothing carries over between uses.
        /// </summary>
        private static ActDatabase Offline => new ActDatabase(new ActDatabaseConfiguration(ProductKey, 99));

        [Fact]
        public async Task SavePreferenceChangesReportsEditedAddedAndFailed()
        {
            var preferences = Db.Preferences;
            // GHOST exists only in the local cache with an id the server does not hold, so saving
            // it fails.
            preferences.Preferences["GHOST"] = new Preference { Id = "gone", Name = "GHOST", Value = "1" };
            var changes = new SystemPreferenceList();
            // The first value is the one saved; the HISTORYINCOMINGOPTION pair is equal and
            // appears in no group of the summary.
            changes.AddIfChanged("U1_EMAIL/ACTEMAIL/HISTORYPRIVATE", "true", "false");
            changes.AddIfChanged("U1_EMAIL/ACTEMAIL/HISTORYINCOMINGOPTION", "Date", "Date");
            changes.AddIfChanged("GHOST", "2", "1");
            changes.AddIfChanged("Allow_Email_Attachments", "True", "False");

            // A key the server already holds counts as EDITED, even with different case
            // ("Allow_Email_Attachments"). A key unknown to the server is ADDED. A rejected one is
            // FAILED.
            var summary = await preferences.SavePreferenceChanges(changes);

            Assert.Equal(new[] { "Allow_Email_Attachments" }, summary["EDITED"].Select(p => p.Key));
            Assert.Equal(new[] { "U1_EMAIL/ACTEMAIL/HISTORYPRIVATE" }, summary["ADDED"].Select(p => p.Key));
            Assert.Equal(new[] { "GHOST" }, summary["FAILED"].Select(p => p.Key));
            // A failed save leaves the cached value at "1" rather than the attempted "2".
            Assert.Equal("1", preferences.Preferences["GHOST"].Value);
            Assert.Equal("true", _api.Sales.Preferences.Single(p => p.Name == "U1_EMAIL/ACTEMAIL/HISTORYPRIVATE").Value);
            Assert.True(new OptionsWrapper(Db).SentHistoryIsPrivate);
            // The key added above now exists on the server, so saving it again counts as EDITED.
            var again = new SystemPreferenceList { new SystemPreference("U1_EMAIL/ACTEMAIL/HISTORYPRIVATE", "false") };
            Assert.True((await preferences.SavePreferenceChanges(again)).ContainsKey("EDITED"));
            Assert.Equal("false", _api.Sales.Preferences.Single(p => p.Name == "U1_EMAIL/ACTEMAIL/HISTORYPRIVATE").Value);

            // Reloading replaces the cache with the server's list, which drops GHOST; the offline
            // database returns false.
            Assert.True(await preferences.LoadPreferences());
            Assert.False(preferences.Preferences.ContainsKey("GHOST"));
            Assert.False(await Offline.Preferences.LoadPreferences());
        }

        [Fact]
        public void OptionsWrapperReadsTheCurrentUsersKeysAndItsDefaults()
        {
            // Keys carry the U1 prefix, matching current user u1, and the options read the seeded
            // HISTORYOPTION value.
            var options = HistoryRecordingOptions.GetActivePreferences();
            Assert.Equal("U1_EMAIL/ACTEMAIL/HISTORYOPTION", options.HistoryOptionKey);
            Assert.Equal(HistoryEmailRecordingOption.DateTimeSubject, options.SentHistoryType);
            Assert.Equal((int)HistoryEmailRecordingOption.DateTimeSubject, Db.Preferences.HistoryRecordOption);
            Assert.True(options.AdminAllowEmailAttachments);
            // Keys that were never seeded fall back to these defaults: None, EditAndCreate, From
            // and false.
            Assert.Equal(HistoryEmailRecordingOption.None, options.ReceivedEmailHistoryType);
            Assert.Equal(AppointmentEditCreateOption.EditAndCreate, options.AppointmentEditCreateOptions);
            Assert.Equal(HistoryContactsOption.From, options.ContactsToBeAttachedType);
            Assert.False(options.CreateMissingContacts);

            // The same options object sees values put into the cache afterwards, and parsing
            // ignores case, as "all" and "TRUE" show.
            var preferences = Db.Preferences.Preferences;
            preferences["U1_EMAIL/ACTEMAIL/HISTORYATTACHCONTACTTYPE"] = new Preference { Value = "all" };
            preferences["U1_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY"] = new Preference { Value = "AutoCreate" };
            preferences["U1_EMAIL/ACTEMAIL/HISTORYATTACHCREATECONTACTS"] = new Preference { Value = "TRUE" };
            try
            {
                Assert.Equal(HistoryContactsOption.All, options.ContactsToBeAttachedType);
                Assert.Equal(AppointmentEditCreateOption.AutoCreate, options.AppointmentEditCreateOptions);
                Assert.True(HistoryRecordingOptions.GetPrimaryPreferences().CreateMissingContacts);
            }
            finally
            {
                // Removed in finally so that other tests see the defaults again.
                preferences.Remove("U1_EMAIL/ACTEMAIL/HISTORYATTACHCONTACTTYPE");
                preferences.Remove("U1_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY");
                preferences.Remove("U1_EMAIL/ACTEMAIL/HISTORYATTACHCREATECONTACTS");
            }
        }

        [Fact]
        public void OptionLookupsListTheChoicesWithTheirTexts()
        {
            var recording = new HistoryRecordingLookup();
            // Ids come in this order, and index 2 shows its display text through ToString.
            Assert.Equal(new[] { "None", "DateTimeSubject", "DateTimeSubjectMessage", "EmailAsAttachment" }, recording.Select(o => o.Id));
            Assert.Equal("Date/Time, Subject, and Message", recording[2].ToString());
            var contacts = new HistoryContactOptions();
            Assert.Equal(new[] { "From", "To", "CarbonCopy", "All" }, contacts.Select(o => o.Id));
            Assert.Equal("From, To, and CC", contacts[2].DisplayText);
        }

        [Fact]
        public async Task UsersAndCurrencyComeFromTheServer()
        {
            Assert.Equal(new[] { "chris", "sam" }, Db.Users.UserInfos.Select(u => u.Username));
            Assert.Equal("€", Db.Users.CurrentCurrency.Symbol);
            // Loading again with this argument succeeds and keeps u1 as the current user.
            Assert.True(await Db.Users.LoadUserInfos("2"));
            Assert.Equal("u1", Db.Users.CurrentUserInfo.Id);

            var offline = Offline.Users;
            // Offline, loading fails, the currency falls back to "$", and there is no current
            // user.
            Assert.False(await offline.LoadUserInfos("1"));
            Assert.Equal("$", offline.CurrentCurrency.Symbol);
            Assert.Null(offline.CurrentUserInfo);
        }

        [Fact]
        public async Task GroupsAndTheirContactsArePaged()
        {
            Assert.Equal("Customers", Assert.Single(Db.Groups.Groups).Name);
            // The page index is zero-based with a size of 2: page 0 holds c1 and c2, page 1 holds
            // c3. An unknown group gives an empty list rather than null.
            Assert.Equal(new[] { "c1", "c2" }, (await Db.Groups.ContactsGetAsync("g1", 0, 2)).Select(c => c.Id));
            Assert.Equal(new[] { "c3" }, (await Db.Groups.ContactsGetAsync("g1", 1, 2)).Select(c => c.Id));
            Assert.Empty(await Db.Groups.ContactsGetAsync("nope", 0, 2));

            var offline = Offline.Groups;
            // Offline, loading groups returns false and leaves the list empty.
            Assert.False(await offline.LoadGroups(CancellationToken.None));
            Assert.Empty(offline.Groups);
        }

        [Fact]
        public async Task OpportunitiesAndTheirProductsAreFoundByContact()
        {
            // Only c1 is linked to o1, so c2 gets no opportunities and an unknown opportunity id
            // gets no products.
            var opportunity = Assert.Single(await Db.Opportunities.GetContactOpportunities("c1", CancellationToken.None));
            Assert.Equal("Renewal", opportunity.Name);
            Assert.Equal("Licence", Assert.Single(await Db.Opportunities.GetOpportunityProducts(opportunity.Id, CancellationToken.None)).Name);
            Assert.Empty(await Db.Opportunities.GetContactOpportunities("c2", CancellationToken.None));
            Assert.Empty(await Db.Opportunities.GetOpportunityProducts("nope", CancellationToken.None));
        }

        [Fact]
        public async Task ContactFieldsGiveCaptionsAndEditableFields()
        {
            // All three seeded fields come back, and looking up a field by name ignores case
            // ("emailaddress").
            Assert.Equal(3, (await Db.GetContactFields()).Count);
            Assert.True(await Db.RefreshServerCache());
            var email = await Db.GetContactFieldByName("emailaddress");
            Assert.Equal("Email", email.type);
            // EmailFields lists the names of fields whose type is Email.
            Assert.Equal(new[] { "EmailAddress" }, await Db.Contacts.EmailFields());

            var captions = ServiceContainer.Current.Get<ILocalizationService>();
            // Captions come from the field's displayName; an unknown field returns the default
            // that was passed in.
            Assert.Equal("E-mail", captions.GetLocalizedCaptionText("EmailAddress", "x"));
            Assert.Equal("x", captions.GetLocalizedCaptionText("Nickname", "x"));

            // The factory picks the class from the field type: Email gives EmailField and a
            // picklist gives a multi-select PicklistField. "Date" in either case gives a date-only
            // DateField. An unknown or missing type gives null. IsRequired follows from isNullable
            // being false.
            var emailField = EditableFieldFactory.GetEditableField(email);
            Assert.IsType<EmailField>(emailField);
            Assert.Equal("E-mail", emailField.Caption);
            Assert.False(emailField.IsRequired);
            Assert.True(EditableFieldFactory.GetEditableField(await Db.GetContactFieldByName("FullName")).IsRequired);
            var status = Assert.IsType<PicklistField>(EditableFieldFactory.GetEditableField(await Db.GetContactFieldByName("idstatus")));
            Assert.Equal("pl1", status.PicklistId);
            Assert.True(status.MultiSelect);
            Assert.True(Assert.IsType<DateField>(EditableFieldFactory.GetEditableField(new Field { type = "Date" })).DateOnly);
            Assert.True(((DateField)EditableFieldFactory.GetEditableField(new Field { type = "date" })).DateOnly);
            Assert.Null(EditableFieldFactory.GetEditableField(new Field { type = "blob" }));
            Assert.Null(EditableFieldFactory.GetEditableField(new Field()));
        }

        [Fact]
        public void TheActivityLayoutReadsAndWritesBackToTheSameFields()
        {
            // The default activity layout has one Subject header field and one General tab;
            // IsPropertyBound ignores case and returns false for null.
            var entity = EditableFieldSchemaProvider.GetEditableEntity("Activity");
            Assert.Equal("Subject", Assert.Single(entity.HeaderFields).BindProperty);
            var tab = Assert.Single(entity.Tabs);
            Assert.Equal("General", tab.Caption);
            Assert.True(entity.IsPropertyBound("location"));
            Assert.True(entity.IsPropertyBound("SUBJECT"));
            Assert.False(entity.IsPropertyBound("Details"));
            Assert.False(entity.IsPropertyBound(null));

            // Adds a field of each further kind, writes the schema to XML and builds a new entity
            // from it, which must describe the same fields.
            tab.Fields.Add(new NumericField { BindProperty = "Duration", Caption = "Minutes" });
            tab.Fields.Add(new NoteField { BindProperty = "Details", Caption = "Notes" });
            tab.Fields.Add(new PicklistField { BindProperty = "Priority", Caption = "Priority", PicklistId = "pl9", PicklistDescription = "Priorities" });
            var document = new XmlDocument();
            document.LoadXml(entity.GetSchemaDocument());
            var copy = new EditableEntity(document);

            Assert.Equal(Describe(entity), Describe(copy));
            var priority = (PicklistField)copy.Tabs[0].Fields.Last();
            Assert.Equal("pl9", priority.PicklistId);
            Assert.Equal("Priorities", priority.PicklistDescription);

            // An EditField element in the header produces no header field.
            document.LoadXml("<Layout><Header><Fields><EditField property=\"Subject\" /></Fields></Header></Layout>");
            Assert.Empty(new EditableEntity(document).HeaderFields);
        }

        /// <summary>
        /// Produces one line per field, header fields first and then each tab's fields in order;
        /// DateOnly is blank for fields that are not dates.
        /// </summary>
        private static string[] Describe(EditableEntity entity)
        {
            return entity.HeaderFields.Concat(entity.Tabs.SelectMany(t => t.Fields))
                         .Select(f => $"{f.GetControlName()} {f.BindProperty} {f.Caption} {(f as DateField)?.DateOnly}").ToArray();
        }
    }
}
