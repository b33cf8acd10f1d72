using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.Contacts
{
    /// <summary>
    /// Finds and creates contacts and keeps the database's contact fields.
    /// </summary>
    public class ContactService : IContactService
    {
        private readonly ILogSupport _logSupport;
        private readonly IMetadataClient _metadataClient;
        private readonly IContactsClient _contactsClient;
        private List<Field> _contactFields;

        private const string TypeName = "ContactService";

        public ContactService(IApiClient client, CompaniesClient companies, IGroupsClient groups, IMetadataClient metadata, ILogSupport logSupport, IContactsClient contacts)
        {
            _metadataClient = metadata;
            _logSupport = logSupport;
            _contactsClient = contacts;
        }

        /// <summary>
        /// Returns null when the fields cannot be read.
        /// </summary>
        public async Task<List<Field>> GetContactFields(CancellationToken token)
        {
            List<Field> fields = null;
            _logSupport.BeginMethod(TypeName, nameof(GetContactFields));
            try
            {
                fields = (await _metadataClient.ContactFieldsGetAsync(token)).Result.ToList();
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(GetContactFields));
            return fields;
        }

        /// <summary>
        /// Reloads the kept contact fields. On failure the previous fields are kept and the method
        /// returns false.
        /// </summary>
        public async Task<bool> RefreshServerCache(CancellationToken token)
        {
            var fields = await GetContactFields(token);
            if (fields == null)
            {
                return false;
            }

            _contactFields = fields;
            return true;
        }

        /// <summary>
        /// Names of the kept fields of e-mail type, loaded on first use.
        /// </summary>
        public async Task<List<string>> EmailFields()
        {
            if (_contactFields == null)
            {
                await RefreshServerCache(CancellationToken.None);
            }

            return (_contactFields ?? new List<Field>())
                   .Where(f => string.Equals(f.type, "email", StringComparison.OrdinalIgnoreCase))
                   .Select(f => f.name)
                   .ToList();
        }

        /// <summary>
        /// The contacts whose value in any of the fields equals the address, ignoring case. Failures
        /// give an empty list.
        /// </summary>
        public async Task<List<Contact>> GetContactFromEmail(string emailAddress, List<string> fields)
        {
            var contacts = new List<Contact>();
            _logSupport.BeginMethod(TypeName, nameof(GetContactFromEmail));
            try
            {
                var options = new QueryOptions
                              {
                                  Filter = string.Join(" or ", fields.Select(f => $"{f} eq '{emailAddress}'"))
                              };
                contacts = (await _contactsClient.ContactsGetAsync(options, CancellationToken.None)).Result.ToList();
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(GetContactFromEmail));
            return contacts;
        }

        /// <summary>
        /// Returns the new contact's id, or null when it was not created.
        /// </summary>
        public async Task<string> AddContact(Contact contact)
        {
            string contactId = null;
            _logSupport.BeginMethod(TypeName, nameof(AddContact));
            try
            {
                contactId = (await _contactsClient.ContactsPostAsync(contact, CancellationToken.None)).Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex);
            }
            _logSupport.EndMethod(TypeName, nameof(AddContact));
            return contactId;
        }
    }
}
