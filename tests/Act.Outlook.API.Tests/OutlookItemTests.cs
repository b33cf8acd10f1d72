using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using ActOutlookAddIn;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using static Act.Outlook.API.Tests.ApiFixture;

namespace Act.Outlook.API.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one at a time and shares a single ApiFixture among them,
    /// so notices and Sales contacts built up by one test remain visible to later ones.
    /// </summary>
    [Collection("api")]
    public class OutlookItemTests
    {
        private readonly ApiFixture _api;

        public OutlookItemTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Projects recipients to their addresses in order, so assertions check both the order and
        /// any duplicates.
        /// </summary>
        private static string[] Addresses(IEnumerable<RecipientInfo> recipients) => recipients.Select(r => r.EmailAddress).ToArray();

        [Fact]
        public void MailItemDataReadsFolderSenderRecipientsAndMessageFile()
        {
            // The mixed-case To address comes back lower-cased, which shows that MailItemData
            // normalises every address it reads.
            var mail = Mail(false, "boss@corp.com", To("Ann@corp.com"), To("ben@corp.com", OlMailRecipientType.olCC), To("cy@corp.com", OlMailRecipientType.olBCC));
            mail.ReceivedTime = new DateTime(2019, 5, 6, 7, 8, 9);
            var data = new MailItemData(_api.Outlook, mail);

            Assert.Equal(MailItemRootFolder.Inbox, data.MailItemRootFolder);
            Assert.Equal("boss@corp.com", data.Originator.EmailAddress);
            Assert.Equal(new[] { "ann@corp.com" }, Addresses(data.To));
            Assert.Equal(new[] { "ben@corp.com" }, Addresses(data.CC));
            Assert.Equal(new[] { "cy@corp.com" }, Addresses(data.BCC));
            Assert.Equal(new[] { "ann@corp.com", "ben@corp.com", "cy@corp.com" }, Addresses(data.All));
            // The HTML body keeps its double space, but the plain-text body has its tags stripped
            // and its whitespace collapsed to single spaces.
            Assert.Equal("<p>See you  there</p>", data.HTMLBody);
            Assert.Equal("See you there", data.PlainTextBody);
            Assert.Contains("Quarterly planning", File.ReadAllText(data.MSGFileName));
            Assert.Equal(mail.ReceivedTime, data.ReceivedTime);

            var sent = new MailItemData(_api.Outlook, Mail(true, Me));
            Assert.Equal(MailItemRootFolder.Sent, sent.MailItemRootFolder);
            // Passing SentOn through GetDateValue gives back the same value, so an already-read
            // date survives a second conversion unchanged.
            Assert.Equal(sent.SentOn, MailItemData.GetDateValue(sent.SentOn));

            var other = Mail(false, Me);
            ((Folder)other.Parent).EntryID = "archive";
            Assert.Equal(MailItemRootFolder.Unknown, new MailItemData(_api.Outlook, other).MailItemRootFolder);
        }

        [Fact]
        public void SendersResolveFromSmtpExchangeAndTheAddressBook()
        {
            // With an "EX" sender type and an Exchange user attached, the originator becomes the
            // user's primary SMTP address in lower case, not the raw Exchange address.
            var exchange = Mail(false, "/o=corp/cn=dana");
            exchange.SenderEmailType = "EX";
            exchange.Sender = new AddressEntry
                              {
                                  AddressEntryUserType = OlAddressEntryUserType.olExchangeUserAddressEntry,
                                  ExchangeUser = new ExchangeUser { Name = "Dana", PrimarySmtpAddress = "Dana@Corp.com" }
                              };
            Assert.Equal("dana@corp.com", new MailItemData(_api.Outlook, exchange).Originator.EmailAddress);

            // With "EX" set but no Sender entry, resolution falls back to the raw sender address.
            var unresolved = Mail(false, "eve@corp.com");
            unresolved.SenderEmailType = "EX";
            Assert.Equal("eve@corp.com", new MailItemData(_api.Outlook, unresolved).Originator.EmailAddress);

            // A distribution-list recipient expands to its member addresses in member order, not
            // to the list's own name.
            var list = new AddressEntry { Name = "Team", AddressEntryUserType = OlAddressEntryUserType.olOutlookDistributionListAddressEntry, Members = new AddressEntries() };
            list.Members.Entries.Add(Smtp("fay@corp.com"));
            list.Members.Entries.Add(Smtp("gus@corp.com"));
            var toList = Mail(false, Me, new Recipient { Type = (int)OlMailRecipientType.olTo, AddressEntry = list });
            Assert.Equal(new[] { "fay@corp.com", "gus@corp.com" }, Addresses(new MailItemData(_api.Outlook, toList).To));

            var exchangeUser = new AddressEntry
                               {
                                   AddressEntryUserType = OlAddressEntryUserType.olExchangeRemoteUserAddressEntry,
                                   ExchangeUser = new ExchangeUser { Name = "Hal", PrimarySmtpAddress = "hal@corp.com" }
                               };
            var recipients = new Recipients();
            recipients.Items.Add(new Recipient { Type = (int)OlMailRecipientType.olTo, AddressEntry = exchangeUser });
            recipients.Items.Add(new Recipient { Type = (int)OlMailRecipientType.olCC, AddressEntry = Smtp("ivy@corp.com") });
            // In the four-argument call the Exchange remote user is left out and only the SMTP
            // entry is kept.
            Assert.Equal(new[] { "ivy@corp.com" }, Addresses(OutlookSupportMethods.DeconstructRecipients(recipients, ServiceContainer.Logger, null, true)));
            var untyped = new AddressEntry { ExchangeUser = new ExchangeUser { Name = "Joe", PrimarySmtpAddress = "joe@corp.com" } };
            recipients.Items.Add(new Recipient { Type = (int)OlMailRecipientType.olTo, AddressEntry = untyped });
            // The default call keeps both Exchange-backed entries, including one with no user
            // type, and adds them in recipient order.
            Assert.Equal(new[] { "hal@corp.com", "ivy@corp.com", "joe@corp.com" }, Addresses(OutlookSupportMethods.DeconstructRecipients(recipients, ServiceContainer.Logger)));
        }

        [Fact]
        public void ContactItemsSelectionsAndAppointmentsAreRead()
        {
            var contactItem = new ContactItem
                              {
                                  FullName = "Kim Lane", Email1Address = "kim@lane.com", CompanyName = "Lane", JobTitle = "CEO",
                                  BusinessAddressCity = "Leeds", BusinessTelephoneNumber = "123", MobileTelephoneNumber = "456"
                              };
            // Contact fields map directly from the ContactItem properties, such as Email1Address
            // to EmailAddress and BusinessAddressCity to BusinessAddress.City.
            var contact = new MailItemData(_api.Outlook, contactItem).CreateContactFromData();
            Assert.Equal("kim@lane.com", contact.EmailAddress);
            Assert.Equal("Lane", contact.Company);
            Assert.Equal("Leeds", contact.BusinessAddress.City);
            Assert.Equal("456", contact.MobilePhone);

            // From a mail item, the contact's address comes from the sender.
            var fromMail = new MailItemData(_api.Outlook, Mail(false, "lou@corp.com")).CreateContactFromData();
            Assert.Equal("lou@corp.com", fromMail.EmailAddress);

            var selection = new Selection();
            selection.Items.Add(Mail(false, "max@corp.com"));
            selection.Items.Add(contactItem);
            selection.Items.Add(Mail(false, "ned@corp.com"));
            // The enumerator skips the contact in the middle and yields only the two mail items,
            // each flagged manualAttach.
            var selected = new EmailSelectionEnumerator(selection).ToList();
            Assert.Equal(new[] { "max@corp.com", "ned@corp.com" }, selected.Select(m => m.Originator.EmailAddress));
            Assert.All(selected, m => Assert.True(m.manualAttach));
            // A single non-mail item fails the check, and so does an empty selection.
            Assert.False(selection.EnsureMailItemsSelected());
            selection.Items.RemoveAt(1);
            Assert.True(selection.EnsureMailItemsSelected());
            Assert.False(new Selection().EnsureMailItemsSelected());

            var appointment = new AppointmentItem();
            appointment.Recipients.Items.Add(To("Oz@corp.com"));
            appointment.Recipients.Items.Add(To("oz@corp.com", OlMailRecipientType.olCC));
            appointment.Recipients.Items.Add(To("pam@corp.com"));
            // Recipients are de-duplicated without regard to case or recipient type, keeping the
            // first one seen, so three entries become two.
            Assert.Equal(new[] { "oz@corp.com", "pam@corp.com" }, Addresses(new AppointmentData(appointment).Recipients));
        }

        [Fact]
        public void ExtensionsResolveAddressesAndShortenText()
        {
            var smtp = Smtp("Raw@Corp.com");
            // With no SMTP property set, the raw address is returned in its original case.
            Assert.Equal("Raw@Corp.com", smtp.GetEmailAddress(true));
            smtp.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E", "smtp@corp.com");
            Assert.Equal("smtp@corp.com", smtp.GetEmailAddress(true));
            var exchange = new AddressEntry { AddressEntryUserType = OlAddressEntryUserType.olExchangeUserAddressEntry, ExchangeUser = new ExchangeUser { PrimarySmtpAddress = "ex@corp.com" } };
            Assert.Equal("ex@corp.com", exchange.GetEmailAddress(true));
            // The same Exchange entry gives an empty string when the flag is false, and a null
            // entry also gives an empty string rather than throwing.
            Assert.Equal(string.Empty, exchange.GetEmailAddress(false));
            Assert.Equal(string.Empty, ((AddressEntry)null).GetEmailAddress(true));

            // Fifteen characters are kept and "..." is appended, while a short string is returned
            // as it is.
            Assert.Equal("Quarterly plann...", "Quarterly planning review".TruncateString());
            Assert.Equal("Short", "Short".TruncateString());
            var items = Enumerable.Range(1, 12).Select(i => i.ToString()).ToList();
            // With twelve items and a limit of two, the first two are kept and the other ten
            // become "<10 more>". The default limit leaves "<2 more>", which means ten items are
            // kept.
            Assert.Equal(new[] { "1", "2", "<10 more>" }, items.TruncateList(2));
            Assert.Equal("<2 more>", items.TruncateList().Last());
        }

        [Fact]
        public void AddEmailTargetsPicksRecipientsByOption()
        {
            // The CC list repeats the To address in capitals, which tests de-duplication across
            // options.
            var mail = new MailItemData(_api.Outlook, Mail(false, "quinn@corp.com", To("rae@corp.com"), To("sol@corp.com", OlMailRecipientType.olCC), To("RAE@corp.com", OlMailRecipientType.olCC)));

            Assert.Equal(new[] { "quinn@corp.com" }, Addresses(Targets(mail, HistoryContactsOption.From, true)));
            Assert.Equal(new[] { "rae@corp.com" }, Addresses(Targets(mail, HistoryContactsOption.To, false)));
            // CarbonCopy returns both CC entries, the repeated address among them in lower case,
            // because de-duplication runs only within the target list.
            Assert.Equal(new[] { "sol@corp.com", "rae@corp.com" }, Addresses(Targets(mail, HistoryContactsOption.CarbonCopy, false)));
            var all = Targets(mail, HistoryContactsOption.All, true);
            // All adds To, then CC, then From, and drops the second copy of the repeated address.
            Assert.Equal(new[] { "rae@corp.com", "sol@corp.com", "quinn@corp.com" }, Addresses(all));

            // Removal matches without regard to case.
            all.RemoveTarget("SOL@corp.com");
            Assert.Equal(new[] { "rae@corp.com", "quinn@corp.com" }, Addresses(all));
            // Adding an address already present in different case is ignored, so the count stays
            // at two.
            all.AddEmail(new RecipientInfo { EmailAddress = "Quinn@Corp.com" });
            Assert.Equal(2, all.Count());
            Assert.True(all.HasContacts);
        }

        [Fact]
        public void ExcludeMeOnASentItemShowsANoticeInsteadOfTheSender()
        {
            var sent = new MailItemData(_api.Outlook, Mail(true, Me, To("tom@corp.com")));
            // The notice count is taken as a baseline because the shared fixture may already hold
            // notices from earlier tests.
            var shown = _api.Notices.Shown.Count;

            // Excluding the current user from a sent item's From target leaves no contacts and
            // raises exactly one notice.
            Assert.False(Targets(sent, HistoryContactsOption.From, true).HasContacts);
            Assert.Equal(shown + 1, _api.Notices.Shown.Count);
            Assert.StartsWith("The sender has been removed", _api.Notices.Shown.Last());

            // Without the exclusion, the current user's own address is the single From target.
            Assert.Equal(new[] { Me }, Addresses(Targets(sent, HistoryContactsOption.From, false)));
        }

        /// <summary>
        /// Builds a fresh list for each call so that results from different options do not build
        /// up.
        /// </summary>
        private static RecipientInfoList Targets(MailItemData mail, HistoryContactsOption option, bool excludeMe)
        {
            var targets = new RecipientInfoList();
            targets.AddEmailTargets(mail, option, excludeMe);
            return targets;
        }

        [Fact]
        public async Task ContactMatchListsFindsCreatesOrListsUnmatchedContacts()
        {
            var targets = new RecipientInfoList();
            targets.AddEmail(new RecipientInfo(Known, "Pat"));
            targets.AddEmail(new RecipientInfo("uma@new.com", "Uma New"));

            var lists = new ContactMatchLists(targets, false);
            await lists.DoSearch();
            // The known address matches the existing Sales contact, and the new address stays
            // unmatched with its display name and a null Id.
            Assert.Equal("c1", Assert.Single(lists.Matched).Id);
            var unmatched = Assert.Single(lists.UnMatched);
            Assert.Equal("Uma New", unmatched.FullName);
            Assert.Null(unmatched.Id);
            // When creation is off, the search must not add anything to the Sales store.
            Assert.DoesNotContain(_api.Sales.Contacts, c => c.EmailAddress == "uma@new.com");

            var creating = new ContactMatchLists(targets, true);
            await creating.DoSearch();
            Assert.False(creating.HasUnmatched);
            Assert.Equal(2, creating.Matched.Count);
            var created = _api.Sales.Contacts.Single(c => c.EmailAddress == "uma@new.com");
            // With creation on, the new contact is added to the store and its Id fills the second
            // matched entry, so target order is kept.
            Assert.Equal(created.Id, creating.Matched[1].Id);

            var activityContacts = creating.Matched.ToActivityContacts().ToList();
            // The first display name comes from the stored contact rather than from the name
            // passed in with the target.
            Assert.Equal(new[] { "Pat Client", "Uma New" }, activityContacts.Select(c => c.DisplayName));
            Assert.Equal(created.Id, activityContacts[1].Id);
        }
    }
}
