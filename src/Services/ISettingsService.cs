/*
 * Contract for typed settings stored by string key, with explicit load and save steps and a change
 * event.
 */
using System;
using KeyValuePair = Act.Outlook.API.Services.KeyValuePair<string, string>;
namespace Act.Outlook.API.Services
{
    public interface ISettingsService
    {
        event EventHandler SettingsChanged;

        void LoadSettings();
        T    Get<T>(string   key,   T      defaultValue);
        void Set<T>(string   key,   T      value);
        void SaveSettings();
    }
}
