/*
 * Plain data holder for a contact's e-mail, name, company, web, postal and phone details; every
 * member is a settable string with no validation or defaults, so unset fields stay null.
 */
namespace Act.Outlook.API.Services.Integration
{
    public class ContactDetails
    {
        public string EmailAddress { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string Website { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string StateProvince { get; set; }
        public string WorkPhone { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
    }
}
