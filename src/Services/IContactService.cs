/*
 * Contact lookups by e-mail address across the given fields, contact creation, and the cached
 * contact field list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services
{
    public interface IContactService
    {
        Task<List<string>> EmailFields();
        /// <summary>
        /// Takes field names, such as those returned by EmailFields, to match the address against.
        /// </summary>
        Task<List<Contact>> GetContactFromEmail(string emailAddress, List<string> fields);
        Task<string> AddContact(Contact contact);
        Task<bool> RefreshServerCache(CancellationToken token);
        Task<List<Field>> GetContactFields(CancellationToken token);
    }
}
