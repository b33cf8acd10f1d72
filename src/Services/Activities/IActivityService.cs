/*
 * Contract for recording e-mails and activities in the CRM database. The two e-mail overloads take
 * either EmbeddedContact or Contact targets plus the mail data and recording options, and they
 * return the new history id. The history type, activity type and priority caches are each filled
 * by their Build method, which reports success as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Activities
{
    public interface IActivityService
    {
        /// <summary>
        /// Keyed by string, unlike the two list caches below.
        /// </summary>
        Dictionary<string, HistoryType2> HistoryTypeCache { get; }
        List<ActivityType> ActivityTypeCache { get; }
        List<PriorityType> PriorityTypeCache { get; }

        Task<string> AddContactHistory(EmailOrigination origination, IEnumerable<EmbeddedContact> contacts, MailItemData mailItemData, HistoryEmailRecordingOption historyEmailRecordingOption, bool allowEmailAttachments, bool isPrivate, bool isAutoAttach);
        Task<string> AddHistory(EmailOrigination emailOriginator, IEnumerable<Contact> contacts, MailItemData mailItemData, HistoryEmailRecordingOption historyEmailRecordingOption, bool allowEmailAttachments, bool isPrivate, bool isAutoAttach);
        Task<string> AddHistory(History history, Contact contact);
        Task<string> AddActivityOccurrence(ActivityOccurrence activityOccurrence);
        Task<string> UpdateActivityOccurrence(ActivityOccurrence activityOccurrence);
        bool CreateActivity(object outlookItem, ContactMatchLists contacts, OptionsWrapper wrapper);
        Task<bool> DeleteActivtyFromActCalendar(string id);
        ActivityOccurrence GetActivityByExternalId(string globalId);
        Task<bool> BuildHistoryTypeCache();
        Task<bool> BuildActivityTypeCache();
        Task<bool> BuildPriorityTypeCache();
    }
}
