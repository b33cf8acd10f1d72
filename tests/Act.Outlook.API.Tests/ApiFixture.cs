/*
 * Builds the shared state that every test in the "api" collection runs against. It clears the
 * add-in's registry key and the files in the root folder, then seeds four server databases with
 * the same users, preferences, types, groups, contacts and opportunities. It writes one numbered
 * address book per database: two hold the password the seeded user accepts and two hold one it
 * rejects. It registers a notification recorder and an Outlook account object in the service
 * container, then creates the helper and blocks on PrepareApi. The static Mail, To and Smtp
 * builders make Outlook items for tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Integration;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Act.Outlook.API.Tests
{
    /// <summary>
    /// Binds the "api" name used by [Collection("api")] to one ApiFixture, which xUnit creates once
    /// and passes to every test class in that collection.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }

    /// <summary>
    /// Plays the add-in's part once per run: fills the stand-in server, writes the address books,
    /// registers what the add-in hands the library, then connects the primary database.
    /// </summary>
    public class ApiFixture
    {
        /// <summary>
        /// Registry path under HKCU\Software where the address books live; each book is a numbered
        /// subkey, and the DefaultDb value names the primary one.
        /// </summary>
        public const string ProductKey = @"ACT\APFWOutlookAddressBooks";
        public const string Me = "chris@example.com";
        /// <summary>
        /// The e-mail address of contact c1 in every seeded database, stored with its mixed case as
        /// written.
        /// </summary>
        public const string Known = "Pat@Client.com";

        /// <summary>
        /// Server-side data of the primary database, kept so tests can check what a save wrote
        /// through the API.
        /// </summary>
        public ServerDatabase Sales { get; }
        public AddinAPIHelper Helper { get; }
        /// <summary>
        /// Result of PrepareApi, captured once when the fixture is built.
        /// </summary>
        public bool Connected { get; }
        public Notifications Notices { get; } = new Notifications();
        public OutlookApplication Outlook { get; } = new OutlookApplication();

        public ApiFixture()
        {
            // Starts from an empty book list and an empty cache folder, so leftovers from a
            // previous run cannot change which databases load; passing false keeps a missing key
            // from throwing.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + ProductKey, false);
            foreach (var file in Directory.GetFiles(PathProvider.RootFolder()))
                File.Delete(file);

            // All four databases get identical seed data; only Archive gains history type 110 and
            // activity type 9, which lets ConnectTests tell it apart after switching.
            Sales = FillDatabase("Sales");
            var archive = FillDatabase("Archive");
            archive.HistoryTypes.Add(new HistoryType2 { Id = 110, Name = "Archived" });
            archive.ActivityTypes.Add(new ActivityType { Id = 9, Name = "Review" });
            FillDatabase("Branch");
            FillDatabase("Login");
            // Books 1 and 2 store the password the seeded user accepts, and books 3 and 4 store
            // one that fails, so those two cannot connect until a login rewrites them.
            WriteBook(1, "Sales", "secret");
            WriteBook(2, "Archive", "secret");
            WriteBook(3, "Branch", "wrong");
            WriteBook(4, "Login", "wrong");
            // DefaultDb "1" makes book 1, Sales, the primary database.
            using (var books = Registry.CurrentUser.CreateSubKey(@"Software\" + ProductKey))
                books.SetValue("DefaultDb", "1");

            // Both instances must be in the container before the helper is created and prepared.
            ServiceContainer.Current.RegisterInstance<INotificationService>(Notices);
            ServiceContainer.Current.RegisterInstance<IOutlookApplication>(Outlook);
            Helper = new AddinAPIHelper();
            // .Result blocks the constructor until preparation finishes; the current dispatcher
            // belongs to the thread that builds the fixture.
            Connected = Helper.PrepareApi(TaskScheduler.Default, Dispatcher.CurrentDispatcher).Result;
        }

        public ActDatabase Database => Helper.PrimaryContainer;

        /// <summary>
        /// History type 103 repeats 102's name with different case and padding; ConnectTests
        /// expects the history cache to hold two entries for these three types, so those names
        /// collapse to one key. Group g1 holds three contacts so paging can be tested with a page
        /// size of 2. Only contact c1 is linked to opportunity o1. Priority 2 is seeded as
        /// inactive.
        /// </summary>
        private static ServerDatabase FillDatabase(string name)
        {
            var db = ActServer.AddDatabase(name);
            db.AddUser(new UserInfo { Id = "u1", Username = "chris" }, "secret");
            db.AddUser(new UserInfo { Id = "u2", Username = "sam" }, "other");
            db.Currency = new Currency { Country = "EUR", Symbol = "€", DecimalDigits = 2, DecimalSeparator = ",", PercentSymbol = "%" };
            db.Preferences.Add(new Preference { Id = "p1", Name = "ALLOW_EMAIL_ATTACHMENTS", Value = "True" });
            db.Preferences.Add(new Preference { Id = "p2", Name = "U1_EMAIL/ACTEMAIL/HISTORYOPTION", Value = "DateTimeSubject" });
            db.HistoryTypes.Add(new HistoryType2 { Id = 16, Name = "E-mail Sent" });
            db.HistoryTypes.Add(new HistoryType2 { Id = 102, Name = "E-mail Attached" });
            db.HistoryTypes.Add(new HistoryType2 { Id = 103, Name = " e-mail attached " });
            db.ActivityTypes.Add(new ActivityType { Id = 1, Name = "Call" });
            db.ActivityTypes.Add(new ActivityType { Id = 2, Name = "Meeting" });
            db.Priorities.Add(new PriorityType { Id = 3, Name = "High", IsActive = true });
            db.Priorities.Add(new PriorityType { Id = 1, Name = "Low", IsActive = true });
            db.Priorities.Add(new PriorityType { Id = 2, Name = "Retired", IsActive = false });
            db.Groups.Add(new Group { Id = "g1", Name = "Customers" });
            db.GroupMembers["g1"] = new List<string> { "c1", "c2", "c3" };
            db.ContactFields.Add(new Field { name = "FullName", displayName = "Contact", type = "Character", isNullable = false });
            db.ContactFields.Add(new Field { name = "EmailAddress", displayName = "E-mail", type = "Email", isNullable = true });
            // idstatus is the only field with a picklist, which is why EditableFieldFactory turns
            // it into a PicklistField.
            db.ContactFields.Add(new Field { name = "idstatus", displayName = "ID/Status", type = "Character", isNullable = true, Picklst = new Picklist { Id = "pl1", Description = "Status" } });
            db.Contacts.Add(new Contact { Id = "c1", FullName = "Pat Client", EmailAddress = Known });
            db.Contacts.Add(new Contact { Id = "c2", FullName = "Jo Buyer", EmailAddress = "jo@client.com" });
            db.Contacts.Add(new Contact { Id = "c3", FullName = "Lee Seller", EmailAddress = "lee@client.com" });
            db.Opportunities.Add(new Opportunity { Id = "o1", Name = "Renewal", Contacts = new List<EmbeddedContact> { new EmbeddedContact { Id = "c1" } } });
            db.OpportunityProducts.Add(new OpportunityProduct { Id = "op1", OpportunityId = "o1", Name = "Licence" });
            return db;
        }

        /// <summary>
        /// Each book's password passes through the debug session's Encrypt, and ConnectTests reads
        /// the values back in plain form through the configuration's Password.
        /// </summary>
        public static void WriteBook(int bookId, string database, string password)
        {
            using (var book = Registry.CurrentUser.CreateSubKey($@"Software\{ProductKey}\{bookId}"))
            {
                Act.Security.Cryptography.DebugHelper.InitDebugSession(out var security);
                book.SetValue("user", "chris");
                book.SetValue("password", security.Encrypt(password));
                book.SetValue("host", "localhost");
                book.SetValue("database", database);
                book.SetValue("WebAPIURL", "http://127.0.0.1/act.web.api");
            }
        }

        /// <summary>A received mail in the inbox, or a sent one in the sent folder.</summary>
        public static MailItem Mail(bool sent, string from, params Recipient[] recipients)
        {
            // Both kinds of mail get SentOn two hours and ReceivedTime one hour before now. The
            // parent's StoreID and EntryID match "store1" and the inbox or sent ids that the
            // single OutlookApplication account lists.
            var mail = new MailItem
                       {
                           Parent = new Folder { StoreID = "store1", EntryID = sent ? "sent" : "inbox", Name = sent ? "Sent Items" : "Inbox" },
                           EntryID = Guid.NewGuid().ToString(),
                           Sent = true,
                           SentOn = DateTime.Now.AddHours(-2),
                           ReceivedTime = DateTime.Now.AddHours(-1),
                           Subject = "Quarterly planning",
                           Body = "See you there",
                           HTMLBody = "<p>See you <img src=\"cid:logo\"> there</p>",
                           SenderName = from,
                           SenderEmailAddress = from,
                           SenderEmailType = "SMTP"
                       };
            // Recipients are appended in the order they are passed; passing none leaves the list
            // empty.
            mail.Recipients.Items.AddRange(recipients);
            return mail;
        }

        public static Recipient To(string address, OlMailRecipientType type = OlMailRecipientType.olTo)
        {
            // The recipient type is stored as the int value of the enum and defaults to olTo.
            return new Recipient { Type = (int)type, AddressEntry = Smtp(address) };
        }

        public static AddressEntry Smtp(string address)
        {
            // The display name is the text before the first '@'; an address without '@' becomes
            // its own name.
            return new AddressEntry { Address = address, Name = address.Split('@')[0], AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry };
        }
    }

    /// <summary>
    /// Records only the message text of each notification; the title, corner and toast type are
    /// dropped.
    /// </summary>
    public class Notifications : INotificationService
    {
        public List<string> Shown { get; } = new List<string>();

        public void ShowNotification(string title, string message, Corner corner, ToastType toastType) => Shown.Add(message);

        public void ShowUnableToConnectNotification() => Shown.Add("unable to connect");
    }

    /// <summary>One e-mail account whose inbox and sent folders are "inbox" and "sent".</summary>
    public class OutlookApplication : IOutlookApplication
    {
        /// <summary>
        /// A single account, so any store or folder id other than store1, inbox or sent belongs to
        /// no account.
        /// </summary>
        public List<EmailAccount> EmailAccounts { get; } = new List<EmailAccount>
        {
            new EmailAccount { StoreId = "store1", ActiveEmail = ApiFixture.Me, InboxFolderTreeIds = new List<string> { "inbox" }, SentFolderTreeIds = new List<string> { "sent" } }
        };

        /// <summary>
        /// Treats the given name as an SMTP address when building the recipient.
        /// </summary>
        public Recipient CreateRecipient(string name) => new Recipient { AddressEntry = ApiFixture.Smtp(name) };
    }
}
