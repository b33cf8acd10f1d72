// Stand-in for the CRM server behind the web API: one in-memory database per database name,
// which the tests and the example fill. The clients in Clients.cs read and write it.
using System;
using System.Collections.Generic;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.WebAPI
{
    public class ServerDatabase
    {
        /// <summary>Passwords by user name.</summary>
        public Dictionary<string, string> Passwords { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<UserInfo> Users { get; } = new List<UserInfo>();
        public Currency Currency { get; set; }
        public List<Preference> Preferences { get; } = new List<Preference>();
        public List<HistoryType2> HistoryTypes { get; } = new List<HistoryType2>();
        public List<ActivityType> ActivityTypes { get; } = new List<ActivityType>();
        public List<PriorityType> Priorities { get; } = new List<PriorityType>();
        public List<Group> Groups { get; } = new List<Group>();
        /// <summary>Contact ids by group id.</summary>
        public Dictionary<string, List<string>> GroupMembers { get; } = new Dictionary<string, List<string>>();
        public List<Field> ContactFields { get; } = new List<Field>();
        public List<Contact> Contacts { get; } = new List<Contact>();
        public List<Opportunity> Opportunities { get; } = new List<Opportunity>();
        public List<OpportunityProduct> OpportunityProducts { get; } = new List<OpportunityProduct>();
        public List<History> Histories { get; } = new List<History>();
        /// <summary>Attachments by history id.</summary>
        public Dictionary<string, List<Attachment>> Attachments { get; } = new Dictionary<string, List<Attachment>>();
        public List<ActivityOccurrence> Activities { get; } = new List<ActivityOccurrence>();
        /// <summary>The bearer tokens issued at sign-in.</summary>
        public HashSet<string> Tokens { get; } = new HashSet<string>();

        public void AddUser(UserInfo user, string password)
        {
            Users.Add(user);
            Passwords[user.Username] = password;
        }
    }

    public static class ActServer
    {
        private static readonly Dictionary<string, ServerDatabase> Databases = new Dictionary<string, ServerDatabase>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates the named database, replacing one of that name.</summary>
        public static ServerDatabase AddDatabase(string name)
        {
            lock (Databases)
            {
                return Databases[name] = new ServerDatabase();
            }
        }

        public static bool RemoveDatabase(string name)
        {
            lock (Databases)
            {
                return Databases.Remove(name);
            }
        }

        public static ServerDatabase GetDatabase(string name)
        {
            lock (Databases)
            {
                return name != null && Databases.TryGetValue(name, out var database) ? database : null;
            }
        }
    }
}
