/*
 * Fetches all groups and pages of a group's contacts through two API clients, logging method
 * entry, exit and errors through the log support object. LoadGroups keeps its result in the public
 * Groups list and reports success as a bool, while ContactsGetAsync returns its page directly.
 * Neither method rethrows; failures are logged and become false or an empty list.
 */
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.Groups
{
    public class GroupService : IGroupService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;
        private readonly IGroupsClient _groups;

        private const string TypeName = "GroupService";

        #region Properties
        /// <summary>
        /// Starts empty, so reading it before LoadGroups yields no groups rather than null.
        /// </summary>
        public List<Group> Groups { get; set; } = new List<Group>();
        #endregion Properties

        public GroupService(IApiClient client, IGroupsClient groups, ILogSupport logSupport)
        {
            _apiClient = client;
            _groups = groups;
            _logSupport = logSupport;
        }

        public async Task<bool> LoadGroups(CancellationToken token)
        {
            bool success = false;
            _logSupport.BeginMethod(TypeName, "LoadGroups");
            try
            {
                // Groups is replaced only after the call completes, so on an exception the
                // previous list stays.
                Groups = (await _apiClient.GroupsGetAsync(token)).Result.ToList();
                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, "LoadGroups");
            return (success);
        }

        public async Task<List<Contact>> ContactsGetAsync(string groupId, int page, int pageSize)
        {
            _logSupport.BeginMethod(TypeName, "ContactsGetAsync");
            try
            {
                // Passes CancellationToken.None, so callers cannot cancel this request.
                var contacts = (await _groups.ContactsGetAsync(groupId, page, pageSize, CancellationToken.None)).Result.ToList();
                _logSupport.EndMethod(TypeName, "ContactsGetAsync");
                return contacts;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, "ContactsGetAsync");
            return (new List<Contact>());
        }
    }
}
