/*
 * Records Outlook mail items as contact histories, creates, updates, deletes and looks up
 * activities through the API client, and loads three lookup lists: history types, activity types
 * and priorities. Both AddHistory overloads reduce contacts to embedded contacts, and the mail
 * overload hands off to AddContactHistory, which picks a history type and time from the mail's
 * folder, posts the history and may then upload the .msg file as an attachment. The three Build
 * methods share one pattern. A fresh file cache copy is used if there is one; otherwise the list
 * is fetched from the API and written back to the file cache, with an expired copy used when the
 * API answers with a status other than OK. Most methods catch and log exceptions and return null,
 * empty or false instead of throwing.
 */
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Preferences;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.Activities
{
    public class ActivityService : IActivityService
    {
        /// <summary>
        /// Values given to HistoryTypeID in AddContactHistory, with 102 as the default for mail
        /// that is in neither the Inbox nor the Sent folder.
        /// </summary>
        private const int HISTORYTYPE2_EMAILAUTOATTACHED = 104;
        private const int HISTORYTYPE2_EMAILSENT = 16;
        private const int HISTORYTYPE2_EMAIL_ATTACHMENT = 102;

        private const string TypeName = nameof(ActivityService);

        /// <summary>
        /// The build methods replace this property and the two lists below wholesale instead of
        /// changing them in place. The starting dictionary compares keys ignoring case, but
        /// BuildHistoryCache swaps it for a SerializableDictionary whose keys are already
        /// upper-cased.
        /// </summary>
        public Dictionary<string, HistoryType2> HistoryTypeCache { get; private set; } = new Dictionary<string, HistoryType2>(StringComparer.InvariantCultureIgnoreCase);
        public List<ActivityType> ActivityTypeCache { get; private set; } = new List<ActivityType>();
        public List<PriorityType> PriorityTypeCache { get; private set; } = new List<PriorityType>();

        private ILogSupport _logSupport;
        private IApiClient _apiClient;
        private IAttachmentsClient _attachmentsClient;
        private IPreferenceService _preferenceService;
        private IContactService _contactService;
        private readonly ICacheService _cacheService;

        /// <summary>
        /// Stores the collaborators as given, with no null checks, so a missing dependency only
        /// fails when a method first uses it.
        /// </summary>
        public ActivityService(IApiClient client, IAttachmentsClient attachments, IPreferenceService preferenceService, IContactService contacts, ILogSupport logSupport, ICacheService cacheService)
        {
            _cacheService = cacheService;
            _logSupport = logSupport;
            _apiClient = client;
            _attachmentsClient = attachments;
            _preferenceService = preferenceService;
            _contactService = contacts;
        }

        /// <summary>
        /// The file cache key of a lookup list, prefixed with the database's name so that each
        /// database keeps its own list.
        /// </summary>
        private string CacheKey(string name) => $"{_apiClient.Configuration.ActDatabaseName}_{name}";

        /// <summary>
        /// Returns the new history's id. It returns string.Empty when there are no contacts or the
        /// option is None, and null if an exception is thrown before the post returns an id.
        /// </summary>
        public async Task<string> AddContactHistory(EmailOrigination origination, IEnumerable<EmbeddedContact> contacts, MailItemData mailItemData, HistoryEmailRecordingOption historyEmailRecordingOption, bool allowEmailAttachments, bool isPrivate, bool isAutoAttach)
        {
            string historyId = null;

            _logSupport.BeginMethod(TypeName, nameof(AddContactHistory));

            try
            {
                _logSupport.LogDebug($"MailItemRootFolder {mailItemData.MailItemRootFolder} historyEmailRecordingOption {historyEmailRecordingOption.ToString()} isPrivate {isPrivate}");

                // The time comes from the origination first, but the folder checks below override
                // it. For example, mail passed as Sent but lying in the Inbox still gets its
                // ReceivedTime and an inbox history type.
                DateTimeOffset datetimeValue = (origination == EmailOrigination.Recieved) ? new DateTimeOffset(mailItemData.ReceivedTime) : GetSentOnDate(mailItemData.SentOn);

                int? type = HISTORYTYPE2_EMAIL_ATTACHMENT;
                if (mailItemData.MailItemRootFolder == MailItemRootFolder.Inbox)
                {
                    type = (isAutoAttach) ? HISTORYTYPE2_EMAILAUTOATTACHED : HISTORYTYPE2_EMAIL_ATTACHMENT;
                    datetimeValue = new DateTimeOffset(mailItemData.ReceivedTime);
                }
                else if (mailItemData.MailItemRootFolder == MailItemRootFolder.Sent)
                {
                    type = HISTORYTYPE2_EMAILSENT;
                    datetimeValue = GetSentOnDate(mailItemData.SentOn);
                }

                _logSupport.LogDebug($"build history");

                History history = new History()
                {
                    Contacts = contacts.Select(ab => { return new EmbeddedContact { Id = ab.Id, DisplayName = ab.DisplayName }; }).ToList(),
                    EndTime = datetimeValue,
                    HistoryTypeID = type,
                    IsPrivate = isPrivate,
                    StartTime = datetimeValue
                };

                // Without contacts the history would belong to no one, so nothing is posted.
                if (!history.Contacts.Any())
                {
                    _logSupport.LogDebug($"No History Contacts");
                    return string.Empty;
                }

                // Date leaves Regarding and Details unset. The subject becomes Regarding for every
                // option except Date and None, and only DateTimeSubjectMessage also sends the HTML
                // body as Details. None returns after the contact check and before any post.
                switch (historyEmailRecordingOption)
                {
                    case HistoryEmailRecordingOption.Date:
                        break;
                    case HistoryEmailRecordingOption.DateTimeSubject:
                        history.Regarding = mailItemData.Subject;
                        break;
                    case HistoryEmailRecordingOption.DateTimeSubjectMessage:
                        history.Regarding = mailItemData.Subject;
                        history.Details = mailItemData.HTMLBody;
                        break;
                    case HistoryEmailRecordingOption.EmailAsAttachment:
                        history.Regarding = mailItemData.Subject;
                        break;
                    case HistoryEmailRecordingOption.None:
                        return string.Empty;
                    default:
                        break;
                }

                _logSupport.LogDebug($"HistoryPostAsync(history)");
                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // caller's synchronization context.
                ApiResponse<History> historyResponse = await _apiClient.HistoryPostAsync(history, CancellationToken.None).ConfigureAwait(false);
                _logSupport.LogDebug($"historyResponse.StatusCode {historyResponse.StatusCode} - Id {historyResponse.Result.Id}");
                // The id is kept before the attachment step, so a failed upload still returns the
                // id of the history that was already created.
                historyId = historyResponse.Result.Id;

                // Three switches must all agree before the file is uploaded: the EmailAsAttachment
                // option, the allowEmailAttachments argument, and the ALLOW_EMAIL_ATTACHMENTS
                // preference, whose value must read "TRUE" in any letter case.
                if (historyEmailRecordingOption == HistoryEmailRecordingOption.EmailAsAttachment && allowEmailAttachments)
                {
                    _logSupport.LogDebug($"HistoryPostAsync({historyId}): EmailAsAttachment");
                    if (_preferenceService.Preferences["ALLOW_EMAIL_ATTACHMENTS"].Value.ToString().ToUpper() == "TRUE")
                    {
                        _logSupport.LogDebug($"HistoryPostAsync({historyId}): ALLOW_EMAIL_ATTACHMENTS");
                        _logSupport.LogDebug($"HistoryPostAsync({mailItemData.MSGFileName})");
                        // The .msg file is opened read-only, and the using block closes it once
                        // the upload finishes or throws. The path itself serves as the file name,
                        // with the Outlook message content type.
                        using (FileStream fs = new FileStream(mailItemData.MSGFileName, FileMode.Open, FileAccess.Read))
                        {
                            FileParameter fileParameter = new FileParameter(fs, mailItemData.MSGFileName, "application/vnd.ms-outlook");

                            await _attachmentsClient.HistoryPostAsync(historyId, fileParameter, CancellationToken.None).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        _logSupport.LogDebug($"HistoryPostAsync({historyId}): ALLOW_EMAIL_ATTACHMENTS does not allow EmailAsAttachment");
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged and swallowed, including a failed upload after the
                // history was posted, and then historyId is returned as it stood.
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(AddContactHistory));
            return historyId;
        }

        /// <summary>
        /// Turns a sent date into an offset. DateTime.MinValue or any date in year 4501 gives the
        /// current local time instead, through the implicit conversion from DateTime.
        /// </summary>
        private DateTimeOffset GetSentOnDate(DateTime datetime)
        {
            if (datetime == DateTime.MinValue || datetime.Year == 4501)
            {
                return DateTime.Now;
            }
            // The DateTimeOffset constructor takes its offset from the value's Kind: zero for UTC,
            // and the local offset for local or unspecified values.
            return new DateTimeOffset(datetime);
        }

        /// <summary>
        /// Maps each Contact's FullName to DisplayName, then relies on AddContactHistory for all
        /// checks, logging and error handling.
        /// </summary>
        public async Task<string> AddHistory(EmailOrigination emailOriginator, IEnumerable<Contact> contacts, MailItemData mailItemData, HistoryEmailRecordingOption historyEmailRecordingOption, bool allowEmailAttachments, bool isPrivate, bool isAutoAttach)
        {
            List<EmbeddedContact> embeddedContacts = contacts.Select(ab => { return new EmbeddedContact { Id = ab.Id, DisplayName = ab.FullName }; }).ToList();
            return await AddContactHistory(emailOriginator, embeddedContacts, mailItemData, historyEmailRecordingOption, allowEmailAttachments, isPrivate, isAutoAttach);
        }

        /// <summary>
        /// Changes the caller's history object, replacing any contacts already on it with this
        /// single contact before posting. Any exception returns string.Empty rather than null.
        /// </summary>
        public async Task<string> AddHistory(History history, Contact contact)
        {
            string historyId;
            EmbeddedContact embeddedContact = new EmbeddedContact { Id = contact.Id , DisplayName = contact.FullName};
            history.Contacts = new List<EmbeddedContact> { embeddedContact };
            try
            {
                ApiResponse<History> historyResponse = await _apiClient.HistoryPostAsync(history, CancellationToken.None).ConfigureAwait(false);
                historyId = historyResponse.Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
                return string.Empty;
            }
            return historyId;
        }

        /// <summary>
        /// Posts a new activity and returns the id the server assigned, or null if the call or
        /// reading the response throws.
        /// </summary>
        public async Task<string> AddActivityOccurrence(ActivityOccurrence activityOccurrence)
        {
            _logSupport.BeginMethod(TypeName, nameof(AddActivityOccurrence));
            string activityOccurrenceId = null;

            try
            {
                _logSupport.LogDebug($"{activityOccurrence.ActivityTypeName} {activityOccurrence.Location} {activityOccurrence.Subject} {activityOccurrence.StartTime} {activityOccurrence.EndTime}");

                _logSupport.LogDebug($"ActivitiesPostAsync(activityOccurrence)");
                ApiResponse<ActivityOccurrence> activityResponse = await _apiClient.ActivitiesPostAsync(activityOccurrence, CancellationToken.None).ConfigureAwait(false);
                _logSupport.LogDebug($"activityResponse.StatusCode {activityResponse.StatusCode} - Id {activityResponse.Result.Id}");
                activityOccurrenceId = activityResponse.Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }

            _logSupport.EndMethod(TypeName, nameof(AddActivityOccurrence));

            return activityOccurrenceId;
        }

        /// <summary>
        /// The occurrence's own Id is used as the id in the PUT request, so it must already be set.
        /// The method returns the id echoed back, or null on an exception.
        /// </summary>
        public async Task<string> UpdateActivityOccurrence(ActivityOccurrence activityOccurrence)
        {
            _logSupport.BeginMethod(TypeName, nameof(UpdateActivityOccurrence));
            string activityOccurrenceId = null;

            try
            {
                _logSupport.LogDebug($"{activityOccurrence.ActivityTypeName} {activityOccurrence.Location} {activityOccurrence.Subject} {activityOccurrence.StartTime} {activityOccurrence.EndTime}");

                _logSupport.LogDebug($"ActivitiesPutAsync(activityOccurrence)");
                ApiResponse<ActivityOccurrence> activityResponse = await _apiClient.ActivitiesPutAsync(activityOccurrence.Id, activityOccurrence, CancellationToken.None).ConfigureAwait(false);
                _logSupport.LogDebug($"activityResponse.StatusCode {activityResponse.StatusCode} - Id {activityResponse.Result.Id}");
                activityOccurrenceId = activityResponse.Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(UpdateActivityOccurrence));
            return activityOccurrenceId;
        }

        public bool CreateActivity(object outlookItem, ContactMatchLists contacts, OptionsWrapper wrapper)
        {
            return true;
        }

        /// <summary>
        /// OK, NoContent and NotFound all count as success, so deleting an activity that is already
        /// gone returns true. Any other status returns false.
        /// </summary>
        public async Task<bool> DeleteActivtyFromActCalendar(string id)
        {
            ApiResponse<object> response = null;
            try
            {
                response = await _apiClient.ActivitiesDeleteAsync(id, CancellationToken.None);
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.NotFound)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // response is set only if the delete call itself returned. An exception thrown by
                // the call leaves it null, and the method returns false.
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Blocks on the async call through .Result, so faults arrive wrapped in an
        /// AggregateException. Those faults, and an empty OK result whose [0] index throws, are
        /// logged and return null. When several activities match, only the first is returned.
        /// </summary>
        public ActivityOccurrence GetActivityByExternalId(string globalId)
        {
            try
            {
                ApiResponse<ActivityOccurrence[]> response = _apiClient.ActivityGetByGlobalIdAsync(globalId, CancellationToken.None).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Result[0];
                }
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            return null;
        }

        /// <summary>
        /// Once the dictionary holds entries it is kept and never refreshed while this instance
        /// lives. Only an empty or null dictionary reaches the file cache or the API.
        /// </summary>
        public async Task<bool> BuildHistoryTypeCache()
        {
            _logSupport.BeginMethod(TypeName, nameof(BuildHistoryTypeCache));

            if (HistoryTypeCache != null && HistoryTypeCache.Count > 0)
            {
                _logSupport.LogDebug($"History Type Cache is already loaded");
                return true; //already loaded
            }

            bool success = false;
            try
            {
                // CacheKey puts the database name in front, so the same list name is cached
                // separately for each database.
                CachedFile<List<HistoryType2>> cached = _cacheService.Get<List<HistoryType2>>(CacheKey("History_Type"));
                // A file copy that exists and is not IsExpired(60) is used without calling the
                // API.
                if (cached != null && cached.Exists && !cached.IsExpired(60))
                {
                    _logSupport.LogDebug($"Loaded History Types from File Cache");
                    BuildHistoryCache(cached.Item);
                    return true;
                }

                _logSupport.LogDebug($"Loading History Types from API");

                ApiResponse<ICollection<HistoryType2>> response = await _apiClient.HistoryTypesGetAsync(CancellationToken.None).ConfigureAwait(false);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logSupport.LogDebug($"HistoryTypesGetAsync failed with {response.StatusCode}");
                    // A copy that has expired is still preferred to an empty dictionary when the
                    // API fails. The method returns false only when there is no file copy at all.
                    if (cached != null && cached.Exists)
                    {
                        _logSupport.LogDebug($"Unable to load history types. Falling back to Cache");
                        BuildHistoryCache(cached.Item);
                        return true;
                    }
                    else
                    {
                        _logSupport.LogDebug($"Unable to load history types. No Cache available");
                        return false;
                    }
                }

                List<HistoryType2> historyType2s = response.Result.ToList();
                // The full API list is written to the file cache before the dictionary is built,
                // so later loads from the file go through the same BuildHistoryCache rules.
                _cacheService.Set<List<HistoryType2>>(CacheKey("History_Type"), historyType2s);
                BuildHistoryCache(historyType2s);

                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(BuildHistoryTypeCache));
            return success;
        }

        /// <summary>
        /// Keys are upper-cased and then trimmed, and the first item wins when keys collide. For
        /// example, names "Call " and "call" both give "CALL", and only the first is kept. An item
        /// whose Name is null throws, which the calling method's catch logs.
        /// </summary>
        private void BuildHistoryCache(List<HistoryType2> list)
        {
            HistoryTypeCache = new SerializableDictionary<HistoryType2>();
            foreach (HistoryType2 item in list)
            {
                string key = item.Name.ToUpper().Trim();
                if (!HistoryTypeCache.Keys.Contains(key))
                {
                    HistoryTypeCache.Add(key, item);
                }
            }
        }

        /// <summary>
        /// Unlike the other two builds, this one has no in-memory check, so each call rereads the
        /// file cache or calls the API and replaces ActivityTypeCache.
        /// </summary>
        public async Task<bool> BuildActivityTypeCache()
        {
            bool success = false;
            _logSupport.BeginMethod(TypeName, nameof(BuildActivityTypeCache));
            try
            {
                CachedFile<List<ActivityType>> cached = _cacheService.Get<List<ActivityType>>(CacheKey("Activities"));
                if (cached != null && cached.Exists && !cached.IsExpired(60))
                {
                    _logSupport.LogDebug($"Loaded Activity Types from File Cache");
                    ActivityTypeCache = cached.Item;
                    return true;
                }

                _logSupport.LogDebug($"Loading Activity Types from API");
                ApiResponse<ICollection<ActivityType>> response = await _apiClient.ActivityTypesGetAsync(CancellationToken.None).ConfigureAwait(false);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logSupport.LogDebug($"ActivityTypesGetAsync failed with {response.StatusCode}");
                    if (cached != null && cached.Exists)
                    {
                        _logSupport.LogDebug($"Unable to load activity types. Falling back to Cache");
                        ActivityTypeCache = cached.Item;
                        return true;
                    }
                    else
                    {
                        _logSupport.LogDebug($"Unable to load activity types. No Cache available");
                        return false;
                    }
                }

                // The unfiltered API list is both kept and written to the file cache.
                ActivityTypeCache = response.Result.ToList();
                _cacheService.Set<List<ActivityType>>(CacheKey("Activities"), ActivityTypeCache);

                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(BuildActivityTypeCache));
            return success;
        }

        public async Task<bool> BuildPriorityTypeCache()
        {
            // A list already loaded is returned as success at once, before any logging, so
            // priorities load only once per instance.
            if (PriorityTypeCache.Count > 0)
            {
                return true;
            }

            bool success = false;
            _logSupport.BeginMethod(TypeName, nameof(BuildPriorityTypeCache));
            try
            {
                CachedFile<List<PriorityType>> cached = _cacheService.Get<List<PriorityType>>(CacheKey("Priorities"));
                if (cached != null && cached.Exists && !cached.IsExpired(60))
                {
                    _logSupport.LogDebug($"Loaded Priority Types from File Cache");
                    PriorityTypeCache = cached.Item;
                    return true;
                }

                _logSupport.LogDebug($"Loading Priority Types from API");
                ApiResponse<ICollection<PriorityType>> response = await _apiClient.ActivityPrioritiesGetAsync(CancellationToken.None).ConfigureAwait(false);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logSupport.LogDebug($"ActivityPrioritiesGetAsync failed with {response.StatusCode}");
                    if (cached != null && cached.Exists)
                    {
                        _logSupport.LogDebug($"Unable to load priority types. Falling back to Cache");
                        PriorityTypeCache = cached.Item;
                        return true;
                    }
                    else
                    {
                        _logSupport.LogDebug($"Unable to load priority types. No Cache available");
                        return false;
                    }
                }

                // Only priorities whose IsActive is true are kept, so false and null are both
                // dropped. They are sorted by Id, with a missing Id counted as 0: ids 3, null and
                // 1 sort as null, 1, 3. The filtered list is what gets cached, so file copies
                // never hold inactive priorities.
                PriorityTypeCache = response.Result.Where(p => p.IsActive == true).OrderBy(p => p.Id.GetValueOrDefault()).ToList();
                _cacheService.Set<List<PriorityType>>(CacheKey("Priorities"), PriorityTypeCache);

                success = true;
            }
            catch (Exception ex)
            {
                // An exception leaves success false, and PriorityTypeCache keeps whatever value it
                // had before the call.
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(BuildPriorityTypeCache));
            return success;
        }
    }
}
