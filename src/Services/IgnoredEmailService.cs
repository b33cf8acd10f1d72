using System.Collections.Generic;
using System.IO;

namespace Act.Outlook.API.Services
{
    public class IgnoredEmailService : IIgnoredEmailService
    {
        private const string Filename = "IgnoredEmails.xml";

        private HashSet<string> _ignoredEmails;

        public bool IsIgnored(string emailAddress)
        {
            // Null or empty addresses are never reported as ignored.
            if (string.IsNullOrEmpty(emailAddress))
            {
                return false;
            }

            var address = emailAddress.ToLower();
            return _ignoredEmails.Contains(address);
        }

        public IgnoredEmailService()
        {
            _ignoredEmails = new HashSet<string>();
            LoadIgnoredEmails();
        }


        public void Ignore(string emailAddress)
        {
            var address = emailAddress.ToLower();
            if (_ignoredEmails.Contains(address)) return;
            _ignoredEmails.Add(address);
            Save();
        }

        public void Unignore(string emailAddress)
        {
            var address = emailAddress.ToLower();
            if (!_ignoredEmails.Contains(address)) return;
            _ignoredEmails.Remove(address);
            Save();
        }

        private string FilePath => Path.Combine(PathProvider.RootFolder(), Filename);

        private void LoadIgnoredEmails()
        {
            // A null deserialize result starts an empty set.
            _ignoredEmails = XmlSerializerUtil.Deserialize<HashSet<string>>(FilePath) ??
                             new HashSet<string>();
        }

        private void Save()
        {
            XmlSerializerUtil.Serialize(FilePath, _ignoredEmails);
        }
    }
}
