/*
 * Keeps the web API's preference list in memory and in a cache, and writes changes back to the
 * API. LoadPreferences and Invalidate fetch every preference and rebuild Preferences keyed by
 * name. Both then store it in the cache under "Preferences" and refresh HistoryRecordOption and
 * IsHistoryPrivate, which raises OnPreferencesChanged. SavePreferenceChanges walks a list of
 * key/value changes: it PUTs keys already present in Preferences and POSTs the rest. It records
 * each outcome in a ChangeSummary, updates Preferences to match and caches it again. The load and
 * save methods log errors and do not rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Database;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Preferences
{
    public class PreferenceService : IPreferenceService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;
        private readonly ICacheService _cacheService;

        private const string EditedMsg = "EDITED";
        private const string AddedMsg = "ADDED";
        private const string FailedMsg = "FAILED";

        public event EventHandler<PreferenceChangedEventArgs> OnPreferencesChanged;

        public int HistoryRecordOption { get; set; }
        public bool IsHistoryPrivate { get; set; }

        /// <summary>
        /// The event is invoked synchronously, so handlers run before this method returns.
        /// </summary>
        private void PreferenceChanged(string key, string value)
        {
            OnPreferencesChanged?.Invoke(this, new PreferenceChangedEventArgs
            {
                PreferenceKey = key,
                Value = value
            });
        }

        /// <summary>
        /// Each successful load replaces the whole dictionary, so a reference held from an earlier
        /// load keeps the older entries.
        /// </summary>
        public SerializableDictionary<Preference> Preferences { get; private set; } = new SerializableDictionary<Preference>();

        public PreferenceService(IApiClient client, ILogSupport logSupport, ICacheService cacheService)
        {
            _logSupport = logSupport;
            _apiClient = client;
            _cacheService = cacheService;
        }

        public async Task<bool> LoadPreferences()
        {
           return await LoadPreferencesInternal();
           
        }

        private async Task<bool> LoadPreferencesInternal(bool forceLoad = false)
        {
            var success = false;
            _logSupport.BeginMethod(nameof(LoadPreferencesInternal), nameof(LoadPreferencesInternal));
            try
            {
                var response = await _apiClient.PreferencesGetAsync().ConfigureAwait(false);
                // If building the dictionary throws, for example on two names that match when case
                // is ignored, Preferences and the cache keep their previous content and the method
                // returns false.
                Preferences = LoadList(response.Result);
                _cacheService.Set<SerializableDictionary<Preference>>("Preferences", Preferences);
                // success is set before SetRecordingOptions, so an exception thrown there is
                // logged but the load still returns true.
                success = true;
                SetRecordingOptions();
            }
            catch (Exception error)
            {
                _logSupport.LogError(error);
            }

            _logSupport.EndMethod(nameof(LoadPreferencesInternal), nameof(LoadPreferencesInternal));
            return success;
        }

        private SerializableDictionary<Preference> LoadList(ICollection<Preference> responseResult)
        {
            var result = new SerializableDictionary<Preference>();
            // A null collection makes the foreach throw, and LoadPreferencesInternal's catch turns
            // that into a failed load.
            foreach (var pref in responseResult)
            {
               // Add is used rather than the indexer, so a repeated name, compared without regard
               // to case, throws instead of replacing the first entry.
               result.Add(pref.Name, pref);
            }

            return result;
        }

        public async Task Invalidate()
        {
            // Refetches everything in the same way as LoadPreferences and rebuilds Preferences and
            // the cache.
            await LoadPreferencesInternal(true);
        }

        public void SetRecordingOptions()
        {
            // Reads the sent-email settings through an OptionsWrapper over the primary database.
            // HistoryRecordOption keeps the enum's integer value.
            var wrapper = new OptionsWrapper(ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase);
            IsHistoryPrivate = wrapper.SentHistoryIsPrivate;
            HistoryRecordOption = (int)wrapper.SentHistoryType;
            // An empty key and value tell handlers nothing about which setting changed, so they
            // must reread whatever they need.
            PreferenceChanged("", "");
        }

        public async Task<Dictionary<string, SystemPreferenceList>> SavePreferenceChanges(SystemPreferenceList setPreferences)
        {
            _logSupport.BeginMethod(nameof(SavePreferenceChanges), nameof(SavePreferenceChanges));
            var changeSummary = new ChangeSummary(_logSupport);

            try
            {
                // The keys are logged before any API call, so the requested set appears in the log
                // even if a later call throws.
                _logSupport.LogDebug($"({string.Join(", ", setPreferences.Select(np => np.Key))}");

                foreach (var chgPreference in setPreferences)
                {
                    // A key that appears twice in one list is POSTed the first time and PUT the
                    // second time, because a successful insert adds it to Preferences before the
                    // loop moves on.
                    if (Preferences.TryGetValue(chgPreference.Key, out var preference))
                    {
                        await UpdatePreference(preference, chgPreference, changeSummary);
                    }
                    else
                    {
                        await InsertPreference(chgPreference, changeSummary);
                    }
                }
                
                // Skipped if any change throws. The loop stops at that change, later changes are
                // not sent, and the returned summary holds only the outcomes recorded before it.
                _cacheService.Set<SerializableDictionary<Preference>>("Preferences", Preferences);

            }
            catch (Exception error)
            {
                _logSupport.LogError(error);
            }

            _logSupport.EndMethod(nameof(SavePreferenceChanges), nameof(SavePreferenceChanges));
            return changeSummary;
        }

        private async Task UpdatePreference(Preference preference, SystemPreference chgPreference, ChangeSummary changeSummary)
        {
            // The in-memory object is changed before the PUT. A failed or thrown PUT puts the previous
            // value back.
            var previousValue = preference.Value;
            preference.Value = chgPreference.Value;
            _logSupport.LogDebug($@"{nameof(UpdatePreference)}({preference.Name} [{preference.Value}])");
            ApiResponse<Preference> result;
            try
            {
                result = await _apiClient.PreferencesPutAsync(preference.Id, preference).ConfigureAwait(false);
            }
            catch
            {
                preference.Value = previousValue;
                throw;
            }
            if (result.StatusCode == HttpStatusCode.OK)
            {
                _logSupport.LogDebug($@"preferencesResponse.StatusCode {result.StatusCode} - Id {result.Result.Id}");
                changeSummary.AddToChangeSummary(changeSummary, EditedMsg, chgPreference);
               // The same object is already stored under this name, so the change to its Value
               // made above is what updates the entry.
               Preferences[preference.Name] = preference;
            }
            else
            {
                _logSupport.LogDebug($@"preferencesResponse.StatusCode {result.StatusCode}");
                changeSummary.AddToChangeSummary(changeSummary, FailedMsg, chgPreference);
                preference.Value = previousValue;
            }
           
        }

        private async Task InsertPreference(SystemPreference chgPreference, ChangeSummary changeSummary)
        {
            _logSupport.LogDebug($@"Preference {chgPreference.Key} NOT found - adding");
            // missing create the entry
            var preference = new Preference
            {
                Name = chgPreference.Key,
                Value = chgPreference.Value
            };
                    
            _logSupport.LogDebug($@"PreferencesPostAsync({preference.Name}/{preference.Value})");
            // An exception from the POST propagates to SavePreferenceChanges, and nothing is added
            // to Preferences.
            var result = await _apiClient.PreferencesPostAsync(preference).ConfigureAwait(false);
            if(result.StatusCode == HttpStatusCode.OK)
            {
                _logSupport.LogDebug($@"preferencesResponse.StatusCode {result.StatusCode} - Id {result.Result.Id}");
                changeSummary.AddToChangeSummary(changeSummary, AddedMsg, chgPreference);
                // The stored entry takes the server's new Id, so a later update PUTs to it.
                preference.Id = result.Result.Id;
                Preferences.Add(preference.Name, preference);
            }
            else
            {
                _logSupport.LogDebug($@"preferencesResponse.StatusCode {result.StatusCode}");
                // A failed insert leaves Preferences unchanged, so the same key is POSTed again on
                // the next save.
                changeSummary.AddToChangeSummary(changeSummary, FailedMsg, chgPreference);
            }
        }
    }
}
