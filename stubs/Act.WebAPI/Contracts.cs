// Stand-in for the CRM web API's data contracts (Act.WebAPI.Contracts): plain records with
// settable properties and parameterless constructors, as the file cache serializes them.
using System;
using System.Collections.Generic;

namespace Act.WebAPI.Contracts
{
    public enum ChangeType
    {
        Added,
        Changed,
        Deleted
    }

    public class Address
    {
        public string Line1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
    }

    public class Contact
    {
        public string Id { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string Company { get; set; }
        public string JobTitle { get; set; }
        public string BusinessPhone { get; set; }
        public string MobilePhone { get; set; }
        public string FaxPhone { get; set; }
        public string Website { get; set; }
        public Address BusinessAddress { get; set; }
    }

    public class EmbeddedContact
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class EmbeddedActivityContact
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class History
    {
        public string Id { get; set; }
        public int? HistoryTypeID { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsPrivate { get; set; }
        public string Regarding { get; set; }
        public string Details { get; set; }
        public List<EmbeddedContact> Contacts { get; set; }
    }

    public class Attachment
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }

    public class ActivityOccurrence
    {
        public string Id { get; set; }
        /// <summary>The calendar item's global id, which the activity is found by.</summary>
        public string GlobalId { get; set; }
        public string ActivityTypeName { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }

    public class HistoryType2
    {
        public int? Id { get; set; }
        public string Name { get; set; }
    }

    public class ActivityType
    {
        public int? Id { get; set; }
        public string Name { get; set; }
    }

    public class PriorityType
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public bool? IsActive { get; set; }
    }

    public class Preference
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class UserInfo
    {
        public string Id { get; set; }
        public string Username { get; set; }
    }

    public class Currency
    {
        public string Country { get; set; }
        public string Symbol { get; set; }
        public int DecimalDigits { get; set; }
        public string DecimalSeparator { get; set; }
        public string PercentSymbol { get; set; }
    }

    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Opportunity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<EmbeddedContact> Contacts { get; set; }
    }

    public class OpportunityProduct
    {
        public string Id { get; set; }
        public string OpportunityId { get; set; }
        public string Name { get; set; }
    }
}

namespace Act.WebAPI.Repository
{
    /// <summary>Describes one contact field of the database.</summary>
    public class Field
    {
        public string name { get; set; }
        public string displayName { get; set; }
        public string type { get; set; }
        public bool isNullable { get; set; }
        public Picklist Picklst { get; set; }
    }

    public class Picklist
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
