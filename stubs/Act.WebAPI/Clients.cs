// Stand-in for the CRM web API client library (Act.WebAPI.Repository): each client answers from
// the in-memory server in ActServer.cs for the database its configuration names, NotFound when
// the server does not hold that database and Unauthorized without a token it issued at sign-in.
// Records are copied in and out, as over the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Group = Act.WebAPI.Contracts.Group;
using System.Threading;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;

namespace Act.WebAPI.Repository
{
    /// <summary>
    /// The copies made here are shallow, and every returned task is already complete, so this stub
    /// is unlike a web API reached over the network. On such an API a reply shares nothing with the
    /// server's records, and a call can still be running after it returns.
    /// </summary>
    public interface IApiClient
    {
        bool Connected { get; set; }
        ActDatabaseConfiguration Configuration { get; }
        Task<ApiResponse<string>> RefreshAuthenticationTokenAsync();
        Task<ApiResponse<History>> HistoryPostAsync(History history, CancellationToken token);
        Task<ApiResponse<ICollection<HistoryType2>>> HistoryTypesGetAsync(CancellationToken token);
        Task<ApiResponse<ActivityOccurrence>> ActivitiesPostAsync(ActivityOccurrence activity, CancellationToken token);
        Task<ApiResponse<ActivityOccurrence>> ActivitiesPutAsync(string id, ActivityOccurrence activity, CancellationToken token);
        Task<ApiResponse<object>> ActivitiesDeleteAsync(string id, CancellationToken token);
        Task<ApiResponse<ActivityOccurrence[]>> ActivityGetByGlobalIdAsync(string globalId, CancellationToken token);
        Task<ApiResponse<ICollection<ActivityType>>> ActivityTypesGetAsync(CancellationToken token);
        Task<ApiResponse<ICollection<PriorityType>>> ActivityPrioritiesGetAsync(CancellationToken token);
        Task<ApiResponse<ICollection<Group>>> GroupsGetAsync(CancellationToken token);
        Task<ApiResponse<ICollection<Preference>>> PreferencesGetAsync();
        Task<ApiResponse<Preference>> PreferencesPutAsync(string id, Preference preference);
        Task<ApiResponse<Preference>> PreferencesPostAsync(Preference preference);
        Task<ApiResponse<ICollection<UserInfo>>> UsersGetAsync(CancellationToken token);
        Task<ApiResponse<Currency>> GetCurrentCurrency(CancellationToken token);
    }

    public interface IAttachmentsClient
    {
        Task<ApiResponse<Attachment>> HistoryPostAsync(string historyId, FileParameter file, CancellationToken token);
    }

    public interface IGroupsClient
    {
        Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(string groupId, int page, int pageSize, CancellationToken token);
    }

    public interface IContactsClient
    {
        Task<ApiResponse<ICollection<Opportunity>>> OpportunitiesAsync(string contactId, CancellationToken token);
        Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(QueryOptions options, CancellationToken token);
        Task<ApiResponse<Contact>> ContactsPostAsync(Contact contact, CancellationToken token);
    }

    public interface IOpportunitiesClient
    {
        Task<ApiResponse<ICollection<OpportunityProduct>>> OpportunityProductsGetAsync(string opportunityId, QueryOptions options, CancellationToken token);
    }

    public interface IMetadataClient
    {
        Task<ApiResponse<ICollection<Field>>> ContactFieldsGetAsync(CancellationToken token);
    }

    public abstract class ClientBase
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        protected ClientBase(ActDatabaseConfiguration configuration, ILogSupport log)
        {
            Configuration = configuration;
        }

        public ActDatabaseConfiguration Configuration { get; }

        /// <summary>Runs the call on the configured database: Unauthorized without a token it issued, unless signing in.</summary>
        protected Task<ApiResponse<T>> Call<T>(Func<ServerDatabase, ApiResponse<T>> call, bool signIn = false)
        {
            var database = ActServer.GetDatabase(Configuration.ActDatabaseName);
            if (database == null)
                return Task.FromResult(Answer<T>(HttpStatusCode.NotFound));
            lock (database)
            {
                if (!signIn && !database.Tokens.Contains(Configuration.BearerToken ?? string.Empty))
                    return Task.FromResult(Answer<T>(HttpStatusCode.Unauthorized));
                // The call runs to its end under the lock before the task is made, so the caller
                // always gets a finished task. Over the network, a call's task finishes only once
                // the reply arrives.
                return Task.FromResult(call(database));
            }
        }

        protected Task<ApiResponse<ICollection<T>>> Query<T>(Func<ServerDatabase, IEnumerable<T>> select)
        {
            return Call(db => Ok<ICollection<T>>(select(db).Select(Copy).ToList()));
        }

        protected static ApiResponse<T> Ok<T>(T result) => new ApiResponse<T>(HttpStatusCode.OK, result);

        protected static ApiResponse<T> Answer<T>(HttpStatusCode statusCode) => new ApiResponse<T>(statusCode, default(T));

        /// <summary>
        /// MemberwiseClone copies only the top level. Nested objects and lists, such as
        /// History.Contacts or Opportunity.Contacts, stay shared between the caller's copy and the
        /// stored record. A real server serializes its replies, so it never shares them.
        /// </summary>
        protected static T Copy<T>(T item) => item == null ? item : (T)CloneMethod.Invoke(item, null);

        protected static string IdOf(object item) => item.GetType().GetProperty("Id").GetValue(item) as string;

        /// <summary>Keeps a copy of the record under a new id.</summary>
        protected static ApiResponse<T> Insert<T>(List<T> records, T record)
        {
            var stored = Copy(record);
            typeof(T).GetProperty("Id").SetValue(stored, Guid.NewGuid().ToString());
            records.Add(stored);
            return Ok(Copy(stored));
        }

        protected static ApiResponse<T> Replace<T>(List<T> records, string id, T record)
        {
            var index = records.FindIndex(r => IdOf(r) == id);
            if (index < 0)
                return Answer<T>(HttpStatusCode.NotFound);
            var stored = Copy(record);
            typeof(T).GetProperty("Id").SetValue(stored, id);
            records[index] = stored;
            return Ok(Copy(stored));
        }
    }

    public class ApiClient : ClientBase, IApiClient
    {
        public ApiClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }

        public bool Connected { get; set; }

        /// <summary>A new token when the configured user and password match a user of the database.</summary>
        public Task<ApiResponse<string>> RefreshAuthenticationTokenAsync()
        {
            return Call(db =>
            {
                if (!db.Passwords.TryGetValue(Configuration.User ?? string.Empty, out var password) || password != Configuration.Password)
                    return Answer<string>(HttpStatusCode.Unauthorized);
                var token = Guid.NewGuid().ToString("N");
                db.Tokens.Add(token);
                return Ok(token);
            }, signIn: true);
        }

        public Task<ApiResponse<History>> HistoryPostAsync(History history, CancellationToken token) => Call(db => Insert(db.Histories, history));

        public Task<ApiResponse<ICollection<HistoryType2>>> HistoryTypesGetAsync(CancellationToken token) => Query(db => db.HistoryTypes);

        public Task<ApiResponse<ActivityOccurrence>> ActivitiesPostAsync(ActivityOccurrence activity, CancellationToken token) => Call(db => Insert(db.Activities, activity));

        public Task<ApiResponse<ActivityOccurrence>> ActivitiesPutAsync(string id, ActivityOccurrence activity, CancellationToken token) => Call(db => Replace(db.Activities, id, activity));

        public Task<ApiResponse<object>> ActivitiesDeleteAsync(string id, CancellationToken token)
        {
            return Call(db => Answer<object>(db.Activities.RemoveAll(a => a.Id == id) > 0 ? HttpStatusCode.NoContent : HttpStatusCode.NotFound));
        }

        public Task<ApiResponse<ActivityOccurrence[]>> ActivityGetByGlobalIdAsync(string globalId, CancellationToken token)
        {
            return Call(db =>
            {
                var found = db.Activities.Where(a => a.GlobalId == globalId).Select(Copy).ToArray();
                return found.Length > 0 ? Ok(found) : Answer<ActivityOccurrence[]>(HttpStatusCode.NotFound);
            });
        }

        public Task<ApiResponse<ICollection<ActivityType>>> ActivityTypesGetAsync(CancellationToken token) => Query(db => db.ActivityTypes);

        public Task<ApiResponse<ICollection<PriorityType>>> ActivityPrioritiesGetAsync(CancellationToken token) => Query(db => db.Priorities);

        public Task<ApiResponse<ICollection<Group>>> GroupsGetAsync(CancellationToken token) => Query(db => db.Groups);

        public Task<ApiResponse<ICollection<Preference>>> PreferencesGetAsync() => Query(db => db.Preferences);

        public Task<ApiResponse<Preference>> PreferencesPutAsync(string id, Preference preference) => Call(db => Replace(db.Preferences, id, preference));

        public Task<ApiResponse<Preference>> PreferencesPostAsync(Preference preference) => Call(db => Insert(db.Preferences, preference));

        public Task<ApiResponse<ICollection<UserInfo>>> UsersGetAsync(CancellationToken token) => Query(db => db.Users);

        public Task<ApiResponse<Currency>> GetCurrentCurrency(CancellationToken token) => Call(db => Ok(Copy(db.Currency)));
    }

    public class AttachmentsClient : ClientBase, IAttachmentsClient
    {
        public AttachmentsClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }

        /// <summary>Reads the file from its stream and keeps it with the history.</summary>
        public Task<ApiResponse<Attachment>> HistoryPostAsync(string historyId, FileParameter file, CancellationToken token)
        {
            return Call(db =>
            {
                if (!db.Histories.Any(h => h.Id == historyId))
                    return Answer<Attachment>(HttpStatusCode.NotFound);
                var content = new MemoryStream();
                file.Data.CopyTo(content);
                var attachment = new Attachment { Id = Guid.NewGuid().ToString(), FileName = Path.GetFileName(file.FileName), Content = content.ToArray() };
                if (!db.Attachments.ContainsKey(historyId))
                    db.Attachments[historyId] = new List<Attachment>();
                db.Attachments[historyId].Add(attachment);
                return Ok(Copy(attachment));
            });
        }
    }

    public class GroupsClient : ClientBase, IGroupsClient
    {
        public GroupsClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }

        /// <summary>One page of the group's contacts; pages count from 0.</summary>
        public Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(string groupId, int page, int pageSize, CancellationToken token)
        {
            return Call(db =>
            {
                if (!db.GroupMembers.TryGetValue(groupId, out var members))
                    return Answer<ICollection<Contact>>(HttpStatusCode.NotFound);
                var contacts = members.Skip(page * pageSize).Take(pageSize)
                                      .Select(id => Copy(db.Contacts.FirstOrDefault(c => c.Id == id)))
                                      .Where(c => c != null).ToList();
                return Ok<ICollection<Contact>>(contacts);
            });
        }
    }

    public class ContactsClient : ClientBase, IContactsClient
    {
        private static readonly Regex Clause = new Regex(@"^\s*(\w+)\s+eq\s+'(.*)'\s*$");

        public ContactsClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }

        public Task<ApiResponse<ICollection<Opportunity>>> OpportunitiesAsync(string contactId, CancellationToken token)
        {
            return Query(db => db.Opportunities.Where(o => o.Contacts != null && o.Contacts.Any(c => c.Id == contactId)));
        }

        /// <summary>The contacts for which any clause of the filter holds, ignoring case.</summary>
        public Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(QueryOptions options, CancellationToken token)
        {
            var clauses = Regex.Split(options?.Filter ?? string.Empty, " or ").Select(c => Clause.Match(c)).Where(m => m.Success).ToList();
            return Query(db => db.Contacts.Where(contact => clauses.Any(m => Matches(contact, m.Groups[1].Value, m.Groups[2].Value))));
        }

        private static bool Matches(Contact contact, string field, string value)
        {
            var property = typeof(Contact).GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return string.Equals(property?.GetValue(contact) as string, value, StringComparison.OrdinalIgnoreCase);
        }

        public Task<ApiResponse<Contact>> ContactsPostAsync(Contact contact, CancellationToken token) => Call(db => Insert(db.Contacts, contact));
    }

    public class OpportunitiesClient : ClientBase, IOpportunitiesClient
    {
        public OpportunitiesClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }

        public Task<ApiResponse<ICollection<OpportunityProduct>>> OpportunityProductsGetAsync(string opportunityId, QueryOptions options, CancellationToken token)
        {
            return Call(db => db.Opportunities.Any(o => o.Id == opportunityId)
                ? Ok<ICollection<OpportunityProduct>>(db.OpportunityProducts.Where(p => p.OpportunityId == opportunityId).Select(Copy).ToList())
                : Answer<ICollection<OpportunityProduct>>(HttpStatusCode.NotFound));
        }
    }

    public class MetadataClient : ClientBase, IMetadataClient
    {
        public MetadataClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }

        public Task<ApiResponse<ICollection<Field>>> ContactFieldsGetAsync(CancellationToken token) => Query(db => db.ContactFields);
    }

    public class CompaniesClient : ClientBase
    {
        public CompaniesClient(ActDatabaseConfiguration configuration, ILogSupport log) : base(configuration, log) { }
    }
}
