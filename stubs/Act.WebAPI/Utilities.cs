// Stand-in for the CRM web API client library's registry helpers (Act.WebAPI.Utilities).
using Microsoft.Win32;

namespace Act.WebAPI
{
    public static class Utilities
    {
        /// <summary>The value under HKCU\SOFTWARE\key, or null.</summary>
        public static string HKCUSOFTWARE_KeyValue(string key, string name)
        {
            return ReadValue(RegistryHive.CurrentUser, RegistryView.Default, key, name);
        }

        public static string HKLMSOFTWARE_KeyValue(string key, string name)
        {
            return ReadValue(RegistryHive.LocalMachine, RegistryView.Default, key, name);
        }

        public static string HKLMSOFTWARE_KeyValue64(string key, string name)
        {
            return ReadValue(RegistryHive.LocalMachine, RegistryView.Registry64, key, name);
        }

        private static string ReadValue(RegistryHive hive, RegistryView view, string key, string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var subKey = baseKey.OpenSubKey($@"SOFTWARE\{key}"))
            {
                return subKey?.GetValue(name)?.ToString();
            }
        }
    }
}
