/*
 * A list of preference changes that takes an entry only when the new value differs from the old
 * one.
 */
using System.Collections.Generic;

namespace Act.Outlook.API.Services.Preferences
{
    public class SystemPreferenceList : List<SystemPreference>
    {
        public void AddIfChanged<T>(string key, T newValue, T oldValue)
        {
            // For example, AddIfChanged("K", true, false) adds ("K", "True"), which
            // OptionsWrapper's bool check reads back as true.
            if (!newValue.Equals(oldValue))
            {
                Add(new SystemPreference(key, newValue.ToString()));
            }
        }
    }
}
