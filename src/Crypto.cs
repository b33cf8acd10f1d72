/*
 * Reads saved connection settings from the current user's registry and returns them as a dynamic
 * object. The stored password is decrypted through the Act security library.
 */
using System.Dynamic;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Act.Outlook.API
{
    internal static class Crypto
    {
        internal static string Decrypt(string inPassword)
        {
            Act.Security.Cryptography.Security security = new Act.Security.Cryptography.Security();
            // The out parameter replaces the instance created on the line above, so Decrypt runs
            // on the object InitDebugSession returns.
            Act.Security.Cryptography.DebugHelper.InitDebugSession(out security);
            return security.Decrypt(inPassword);
        }

      
        internal static object GetAuthBundle()
        {
            object result = new ExpandoObject();

            using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ACT\APFWOutlookAddressBooks\1");
            // Without the key the bundle has no members, so reading User through dynamic access
            // fails at run time instead of giving an empty string.
            if (key == null)
                return result;

            // Missing values become empty strings, and an empty password is still passed to
            // Decrypt.
            string user = key.GetValue("user") is object userValue? userValue.ToString(): string.Empty;
            string password = key.GetValue("password") is object passwordValue? passwordValue.ToString(): string.Empty;
            password = Decrypt(password);
            string host = key.GetValue("host") is object hostValue? hostValue.ToString(): string.Empty;
            string database = key.GetValue("database") is object databaseValue? databaseValue.ToString(): string.Empty;
            string webApiUrl = key.GetValue("WebAPIURL") is object webApiUrlValue? webApiUrlValue.ToString(): string.Empty;

            (result as dynamic).User = user;
            (result as dynamic).Password = password;
            (result as dynamic).Host = host;
            (result as dynamic).Database = database;
            (result as dynamic).WebAPIUrl = webApiUrl;

            return result;
        }
    }
}
