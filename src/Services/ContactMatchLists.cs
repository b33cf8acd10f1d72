/*
 * Sorts recipients into Act contacts that match their email address and placeholder contacts that
 * don't. DoSearch reads the active database's email fields once, then searches each recipient in
 * turn, awaiting each search before starting the next. SearchForMatches fills Matched and
 * UnMatched, which only ever grow. With createMissing set, an unmatched recipient is added to the
 * database and counted as matched instead.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Integration;
using Act.WebAPI.Contracts;
using ActOutlookAddIn;

namespace Act.Outlook.API.Services
{
    public class ContactMatchLists
    {
        private readonly RecipientInfoList _recipients;
        private readonly bool              _createMissing;

        public List<Contact> Matched   { get; }
        public List<Contact> UnMatched { get; }

        public ContactMatchLists()
        {
            Matched   = new List<Contact>();
            UnMatched = new List<Contact>();
        }

        public ContactMatchLists(RecipientInfoList recipients, bool createMissing) : this()
        {
            _recipients    = recipients;
            _createMissing = createMissing;
        }

        /// <summary>
        /// Needs the two-argument constructor: with the parameterless one _recipients is null and
        /// the foreach throws.
        /// </summary>
        public async Task DoSearch()
        {
            var fields = await ServiceContainer.Current
                                               .Get<IActDatabaseService>()
                                               .ActiveDatabase
                                               .Contacts
                                               .EmailFields();
            foreach (var recipient in _recipients)
            {
                await SearchForMatches(recipient, fields, _createMissing);
            }
        }

        public async Task SearchForMatches(RecipientInfo mailContact, List<string> fields, bool createMissing = false)
        {
            ServiceContainer.Logger.LogDebug("QuickAttachToContacts_Click * Search for Existing Contacts");

            var    db             = ServiceContainer.Current.Get<IActDatabaseService>().ActiveDatabase;
            var    contactService = db.Contacts;
            var    contacts       = await contactService.GetContactFromEmail(mailContact.EmailAddress, fields);

            // A null result and an empty list are both treated as no match.
            if (contacts == null || contacts.Count == 0)
            {
                // no contact was found that resembles the email;
                // create one if told to so
                var contact = new Contact
                              {
                                  EmailAddress = mailContact.EmailAddress,
                                  FullName     = mailContact.DisplayName
                              };

                if (createMissing)
                {
                    contacts = new List<Contact>();
                    // .Result blocks this call until AddContact finishes. The returned id is
                    // stored on the new contact before it is counted as matched.
                    contact.Id = contactService.AddContact(contact).Result;
                    contacts.Add(contact);
                }
                else
                {
                    UnMatched.Add(contact);
                }

            }

            // Found contacts are appended without checking Matched for them, so two recipients
            // that resolve to the same contact add it twice.
            if (contacts != null && contacts.Count > 0)
            {
                Matched.AddRange(contacts);
            }

        }

        public bool HasMatches => Matched != null && Matched.Count > 0;

        public bool HasUnmatched => UnMatched != null && UnMatched.Count > 0;
    }
}
