/*
 * Holds the loaded groups and reads a group's contacts one page at a time.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Groups
{
    public interface IGroupService
    {
        List<Group> Groups { get; set; }
        Task<bool> LoadGroups(CancellationToken token);
        Task<List<Contact>> ContactsGetAsync(string groupId, int page, int pageSize);
    }
}
