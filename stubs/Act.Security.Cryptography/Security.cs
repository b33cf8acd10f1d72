// Stand-in for the maker's password library (Act.Security.Cryptography), which no registry serves.
// Text is protected for the current user with ProtectedData and kept as base64; empty stays empty.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Act.Security.Cryptography
{
    public class Security
    {
        public string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }

    public static class DebugHelper
    {
        public static void InitDebugSession(out Security security)
        {
            security = new Security();
        }
    }
}
