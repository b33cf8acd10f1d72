/*
 * Loads, invalidates and saves the user's preferences, keeps the history recording option and
 * privacy flag, and raises OnPreferencesChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Preferences
{
    public interface IPreferenceService
    {
        event EventHandler<PreferenceChangedEventArgs> OnPreferencesChanged;
        /// <summary>
        /// An int rather than HistoryEmailRecordingOption.
        /// </summary>
        int HistoryRecordOption { get; set; }
        bool IsHistoryPrivate { get; set; }
        SerializableDictionary<Preference> Preferences { get; }
        Task<bool> LoadPreferences();
        Task Invalidate();
        void SetRecordingOptions();
        Task<Dictionary<string, SystemPreferenceList>> SavePreferenceChanges(SystemPreferenceList setPreferences);
    }
}
