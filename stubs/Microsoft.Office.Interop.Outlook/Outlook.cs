// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), the add-in's host, which
// no registry serves: plain classes with settable properties, named as Outlook names them, holding
// only what the library calls. They are no COM objects, so Marshal.ReleaseComObject refuses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeDistributionListAddressEntry = 1,
        olExchangeRemoteUserAddressEntry = 5,
        olOutlookContactAddressEntry = 10,
        olOutlookDistributionListAddressEntry = 11,
        olSmtpAddressEntry = 30
    }

    /// <summary>The selected items; the indexer counts from 1.</summary>
    public class Selection
    {
        public List<object> Items { get; } = new List<object>();
        public int Count => Items.Count;
        public object this[int index] => Items[index - 1];
    }

    public class Folder
    {
        public string EntryID { get; set; }
        public string StoreID { get; set; }
        public string Name { get; set; }
    }

    public class Items
    {
    }

    /// <summary>Named MAPI properties; reading one that was never set throws, as Outlook does.</summary>
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object GetProperty(string schemaName)
        {
            if (!_properties.TryGetValue(schemaName, out var value))
                throw new ArgumentException($"Property {schemaName} is unknown or cannot be found.");
            return value;
        }

        public void SetProperty(string schemaName, object value)
        {
            _properties[schemaName] = value;
        }
    }

    public class ExchangeUser
    {
        public string Name { get; set; }
        public string PrimarySmtpAddress { get; set; }
    }

    public class ExchangeDistributionList
    {
        public AddressEntries Members { get; set; }
    }

    public class AddressEntry
    {
        public string Name { get; set; }
        public string Address { get; set; }
        private OlAddressEntryUserType? _addressEntryUserType;
        /// <summary>Reading the type of an entry whose type was never set throws, as Outlook does for an entry it cannot resolve.</summary>
        public OlAddressEntryUserType AddressEntryUserType
        {
            get => _addressEntryUserType ?? throw new System.Runtime.InteropServices.COMException("The address entry type cannot be read.");
            set => _addressEntryUserType = value;
        }
        public PropertyAccessor PropertyAccessor { get; set; } = new PropertyAccessor();
        /// <summary>The Exchange user behind an Exchange entry, null for others.</summary>
        public ExchangeUser ExchangeUser { get; set; }
        public ExchangeDistributionList ExchangeDistributionList { get; set; }
        /// <summary>The members of an Outlook distribution list.</summary>
        public AddressEntries Members { get; set; }

        public ExchangeUser GetExchangeUser() => ExchangeUser;

        public ExchangeDistributionList GetExchangeDistributionList() => ExchangeDistributionList;
    }

    public class AddressEntries : IEnumerable
    {
        public List<AddressEntry> Entries { get; } = new List<AddressEntry>();
        public int Count => Entries.Count;
        public IEnumerator GetEnumerator() => Entries.GetEnumerator();
    }

    public class Recipient
    {
        /// <summary>An OlMailRecipientType value.</summary>
        public int Type { get; set; }
        public AddressEntry AddressEntry { get; set; }
    }

    public class Recipients : IEnumerable
    {
        public List<Recipient> Items { get; } = new List<Recipient>();
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class MailItem
    {
        public object Parent { get; set; }
        public string EntryID { get; set; }
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; }
        public AddressEntry Sender { get; set; }
        public Recipients Recipients { get; set; } = new Recipients();
        public PropertyAccessor PropertyAccessor { get; set; } = new PropertyAccessor();

        /// <summary>Writes the item's sender, subject and body to the file.</summary>
        public void SaveAs(string path)
        {
            File.WriteAllText(path, $"From: {SenderName} <{SenderEmailAddress}>\r\nSubject: {Subject}\r\n\r\n{Body}");
        }
    }

    public class ContactItem
    {
        public string EntryID { get; set; }
        public string FullName { get; set; }
        public string Email1Address { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string WebPage { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
    }

    public class AppointmentItem
    {
        public Recipients Recipients { get; set; } = new Recipients();
    }
}
