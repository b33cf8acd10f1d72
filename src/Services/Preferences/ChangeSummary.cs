/*
 * Groups SystemPreference items into lists keyed by a status message.
 */
using System.Collections.Generic;
using Act.WebAPI;

namespace Act.Outlook.API.Services.Preferences
{
    public class ChangeSummary : Dictionary<string, SystemPreferenceList>
    {
        private readonly ILogSupport _logSupport;

        public ChangeSummary(ILogSupport logSupport)
        {
            _logSupport = logSupport;
        }
        /// <summary>
        /// Creates a list of SystemPreferences that need to be synchronized to the api.
        /// </summary>
        /// <param name="changeSummary"></param>
        /// <param name="statusMessage"></param>
        /// <param name="systemPreference"></param>
        public void AddToChangeSummary(Dictionary<string, SystemPreferenceList> changeSummary,
                                       string statusMessage, SystemPreference systemPreference)
        {
            _logSupport.LogDebug($"category {statusMessage} preference {systemPreference.Key}/{systemPreference.Value}");
            // Works on the dictionary passed in, which need not be this instance. The first
            // preference for a message creates its list, and later ones append to it, so two calls
            // with "Updated" leave one key holding two preferences. Repeated preferences are all
            // kept.
            if (changeSummary.TryGetValue(statusMessage, out var listToChange))
            {
                _logSupport.LogDebug($"category {statusMessage} exists adding preference {systemPreference.Key}/{systemPreference.Value} to list");
                listToChange.Add(systemPreference);
            }
            else
            {
                _logSupport.LogDebug($"adding category {statusMessage} and creating list with preference {systemPreference.Key}/{systemPreference.Value}");
                changeSummary.Add(statusMessage, new SystemPreferenceList{systemPreference});
            }
            
        }
    }
}
