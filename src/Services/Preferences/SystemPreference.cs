/*
 * Holds one preference change as a key and its value in text form.
 */
namespace Act.Outlook.API.Services.Preferences
{
    public class SystemPreference
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public SystemPreference(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
