// Stand-in for the CRM web API client library's address-book configuration
// (Act.WebAPI.ActDatabaseConfiguration): one book read from HKCU\SOFTWARE\<productKey>\<bookId>.
using Microsoft.Win32;

namespace Act.WebAPI
{
    public class ActDatabaseConfiguration
    {
        private readonly string _productKey;

        public ActDatabaseConfiguration(string productKey, int bookId)
        {
            _productKey = productKey;
            BookId = bookId;
            LoadConfiguration();
        }

        public int BookId { get; }
        public string KeyId => BookId.ToString();
        public string ActDatabaseName { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public string Host { get; private set; }
        public string WebApiUrl { get; private set; }
        public string BearerToken { get; set; }

        /// <summary>This book is the product key's default one.</summary>
        public bool IsPrimary => GetDefaultDb(_productKey) == KeyId;

        public void LoadConfiguration()
        {
            using (var key = Registry.CurrentUser.OpenSubKey($@"SOFTWARE\{_productKey}\{BookId}"))
            {
                if (key == null)
                    return;
                User = key.GetValue("user") as string;
                Act.Security.Cryptography.DebugHelper.InitDebugSession(out var security);
                Password = security.Decrypt(key.GetValue("password") as string);
                Host = key.GetValue("host") as string;
                ActDatabaseName = key.GetValue("database") as string;
                WebApiUrl = key.GetValue("WebAPIURL") as string;
            }
        }

        public bool IsInitialized()
        {
            return !string.IsNullOrEmpty(ActDatabaseName) && !string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(WebApiUrl);
        }

        public static string[] GetConfiguredDatabases(string productKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey($@"SOFTWARE\{productKey}"))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }

        public static string GetDefaultDb(string productKey)
        {
            return Utilities.HKCUSOFTWARE_KeyValue(productKey, "DefaultDb");
        }
    }
}
