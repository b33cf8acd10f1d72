/*
 * Extension that turns each Contact into an EmbeddedActivityContact carrying its Id, with FullName
 * as DisplayName, and returns a new list in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services
{
    public static class ContactSupport
    {
        public static ICollection<EmbeddedActivityContact> ToActivityContacts(this List<Contact> contacts)
        {
            return contacts.Select(c => new EmbeddedActivityContact()
                                        {
                                            Id          = c.Id,
                                            DisplayName = c.FullName
                                        }).ToList();
        }
    }
}
