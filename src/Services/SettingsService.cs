/*
 * Holds settings as string key-value pairs in memory and persists them as a list of "Setting"
 * pairs in Act.Outlook.Settings.xml under the add-in folder. Set changes only memory. SaveSettings
 * writes the file and raises SettingsChanged. Get converts the stored string to the requested type
 * on each call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using KeyValuePair = Act.Outlook.API.Services.KeyValuePair<string, string>;

namespace Act.Outlook.API.Services
{
    public class SettingsService : DynamicObject, ISettingsService
    {
        #region private fields
        private const string Filename = "Act.Outlook.Settings.xml";


        private Dictionary<string, string> _settings = new Dictionary<string, string>();
        #endregion

        #region events
        public event EventHandler SettingsChanged;
        #endregion


        #region ctor
        public SettingsService()
        {
            LoadSettings();
        }
        #endregion
        #region private properties
        private string FilePath => Path.Combine(PathProvider.RootFolder(), Filename);
        #endregion

        #region methods
        public void LoadSettings()
        {
            if (File.Exists(FilePath))
            {
                var settings = XmlSerializerUtil.Deserialize<List<KeyValuePair>>(FilePath);
                // When the file is missing or deserializes to null, the settings are reset to
                // defaults and the file is rewritten.
                if (settings != null)
                {
                    _settings.Clear();
                    foreach (var keyValuePair in settings)
                    {
                        // Pairs with a null key are skipped; with repeated keys the last one read
                        // wins.
                        if (keyValuePair.Key != null)
                        {
                            _settings[keyValuePair.Key] = keyValuePair.Value;
                        }
                    }

                    return;
                }
            }

            _settings = new Dictionary<string, string>();
            InitDefaultSettings();
        }

        private void InitDefaultSettings()
        { // Add values here
            Set("CallLinkFormat", "tel:{0}");
            // When reached from the constructor, no handler has subscribed yet, so the
            // SettingsChanged raised here reaches no one.
            SaveSettings();
        }

        public T Get<T>(string key, T defaultValue)
        {
            if (!_settings.ContainsKey(key))
                return defaultValue;
            // An empty stored string, which Set writes for null, also returns the default.
            if (string.IsNullOrEmpty(_settings[key]))
                return defaultValue;
            // A stored "30" read with Get<int> gives 30. A string that cannot convert makes
            // ChangeType throw.
            return (T)System.Convert.ChangeType(_settings[key], typeof(T));
        }

        public void Set<T>(string key, T value)
        {
            if (value == null)
                _settings[key] = string.Empty;
            else
                _settings[key] = value.ToString();
        }

        public void SaveSettings()
        {
            var settings = new List<KeyValuePair>();
            foreach (var key in _settings.Keys)
            {
                settings.Add(new KeyValuePair() {Key = key, Value = _settings[key]});
            }

            XmlSerializerUtil.Serialize(FilePath, settings);

            SettingsChanged?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion
    }
}
