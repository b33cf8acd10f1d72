/*
 * Runs the library end to end against the in-memory server. It fills a database named Demo, writes
 * a registry address book for that database and marks it as the default, registers a console
 * notifier and the Outlook class below in ServiceContainer, and then connects through
 * AddinAPIHelper. A received mail is built, and its addresses become targets without the user's
 * own address. ContactMatchLists searches for those targets, and Activities.AddHistory records the
 * mail against the matches. The history is then read straight back from the server database to
 * show what was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Act.Outlook.API;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace Example
{
    /// <summary>
    /// Plays the add-in's part: fills the stand-in server, writes one address book, registers what
    /// the add-in hands the library, connects, and records a received e-mail as history.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The user's own address, also the ActiveEmail of the one Outlook account below; it is
        /// removed from the targets before the contact search.
        /// </summary>
        private const string Me = "chris@example.com";

        public static async Task Main()
        {
            // 1. The CRM server holds one database.
            var server = ActServer.AddDatabase("Demo");
            // The same user and password pair is written into the address book below, where the
            // password is kept only in encrypted form.
            server.AddUser(new UserInfo { Id = "u1", Username = "chris" }, "secret");
            // The HistoryTypeID printed at the end shows which of these two types the recorded
            // history received.
            server.HistoryTypes.Add(new HistoryType2 { Id = 102, Name = "E-mail Attached" });
            server.HistoryTypes.Add(new HistoryType2 { Id = 16, Name = "E-mail Sent" });
            server.ActivityTypes.Add(new ActivityType { Id = 1, Name = "Call" });
            server.ActivityTypes.Add(new ActivityType { Id = 2, Name = "Meeting" });
            server.ContactFields.Add(new Field { name = "FullName", displayName = "Contact", type = "Character" });
            // ContactService.EmailFields keeps fields whose type is "email", ignoring case, so
            // EmailAddress is the only field the e-mail lookup filters on here.
            server.ContactFields.Add(new Field { name = "EmailAddress", displayName = "E-mail", type = "Email", isNullable = true });
            server.Contacts.Add(new Contact { Id = "c1", FullName = "Pat Client", EmailAddress = "pat@client.com" });

            // 2. One address book for it, the default one.
            const string books = @"Software\ACT\APFWOutlookAddressBooks";
            // Passing false means an absent key throws nothing, and removing old books leaves book
            // "1" as the only one.
            Registry.CurrentUser.DeleteSubKeyTree(books, false);
            // The subkey name is the book id, so KeyId becomes "1", which is the value that
            // DefaultDb names below.
            using (var book = Registry.CurrentUser.CreateSubKey(books + @"\1"))
            {
                // LoadConfiguration decrypts the password with a Security object taken from this
                // same helper.
                Act.Security.Cryptography.DebugHelper.InitDebugSession(out var security);
                book.SetValue("user", "chris");
                book.SetValue("password", security.Encrypt("secret"));
                book.SetValue("database", "Demo");
                // ActDatabaseConfiguration.IsInitialized needs database, user and WebAPIURL to be
                // non-empty, and all three are set here.
                book.SetValue("WebAPIURL", "http://127.0.0.1/act.web.api");
            }
            // IsPrimary compares this value with a book's KeyId, so book "1" is the primary one.
            using (var key = Registry.CurrentUser.CreateSubKey(books))
                key.SetValue("DefaultDb", "1");

            // 3. What the add-in hands the library.
            ServiceContainer.Current.RegisterInstance<INotificationService>(new ConsoleNotifications());
            // The same instance is fetched again when MailItemData is built.
            ServiceContainer.Current.RegisterInstance<IOutlookApplication>(new Outlook());

            // 4. Connect.
            var helper = new AddinAPIHelper();
            var connected = await helper.PrepareApi(TaskScheduler.Default, Dispatcher.CurrentDispatcher);
            var db = helper.PrimaryContainer;
            // The null-conditional prints an empty user name when there is no current user,
            // instead of throwing.
            Console.WriteLine($"Connected: {connected && db.Api.Connected}, current user: {db.Users.CurrentUserInfo?.Username}");

            // 5. A received mail from the known contact to me and to an unknown address.
            var mail = new MailItem
                       {
                           Parent = new Folder { StoreID = "store1", EntryID = "inbox", Name = "Inbox" },
                           Sent = true,
                           ReceivedTime = DateTime.Now,
                           SentOn = DateTime.Now,
                           Subject = "Renewal quote",
                           Body = "Please find the quote.",
                           HTMLBody = "<p>Please find the quote.</p>",
                           SenderName = "Pat Client",
                           SenderEmailAddress = "pat@client.com",
                           SenderEmailType = "SMTP"
                       };
            // Both recipients are olTo SMTP entries, and one of them is the user's own address.
            mail.Recipients.Items.Add(Smtp(Me, "Chris"));
            mail.Recipients.Items.Add(Smtp("robin@newco.com", "Robin Newco"));

            var mailItemData = new MailItemData(ServiceContainer.Current.Get<IOutlookApplication>(), mail);
            var targets = new RecipientInfoList();
            // Targets are collected for every role in HistoryContactsOption.All, and RemoveTarget
            // then drops the user's own address.
            targets.AddEmailTargets(mailItemData, HistoryContactsOption.All, false);
            targets.RemoveTarget(Me);

            // The ids are taken before DoSearch, so the output labels any matched id that is
            // missing from this list as Created.
            var known = server.Contacts.Select(c => c.Id).ToList();
            var matches = new ContactMatchLists(targets, true);
            await matches.DoSearch();
            foreach (var contact in matches.Matched)
                Console.WriteLine($"{(known.Contains(contact.Id) ? "Found" : "Created")}: {contact.FullName} <{contact.EmailAddress}> ({contact.Id})");

            // The three false arguments are allowEmailAttachments, isPrivate and isAutoAttach, in
            // that order.
            var historyId = await db.Activities.AddHistory(EmailOrigination.Recieved, matches.Matched, mailItemData,
                HistoryEmailRecordingOption.DateTimeSubjectMessage, false, false, false);
            Console.WriteLine($"History id: {historyId}");

            // 6. The history as the server now holds it.
            var history = server.Histories.Single(h => h.Id == historyId);
            // Single throws unless exactly one stored history has the returned id.
            Console.WriteLine($"Stored history: type {history.HistoryTypeID}, regarding \"{history.Regarding}\", " +
                              $"contacts {string.Join(", ", history.Contacts.Select(c => c.DisplayName))}");
        }

        /// <summary>
        /// Builds an olTo recipient with an SMTP address entry. CreateRecipient passes one string
        /// as both the address and the name.
        /// </summary>
        private static Recipient Smtp(string address, string name)
        {
            return new Recipient
                   {
                       Type = (int)OlMailRecipientType.olTo,
                       AddressEntry = new AddressEntry { Address = address, Name = name, AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry }
                   };
        }

        /// <summary>
        /// Prints each notice to the console and ignores the corner and toastType arguments.
        /// </summary>
        private class ConsoleNotifications : INotificationService
        {
            public void ShowNotification(string title, string message, Corner corner, ToastType toastType) => Console.WriteLine($"Notice: {title}: {message}");

            public void ShowUnableToConnectNotification() => Console.WriteLine("Notice: unable to connect");
        }

        /// <summary>
        /// Its one account has store "store1" and inbox "inbox", the same ids as the Parent folder
        /// of the example mail.
        /// </summary>
        private class Outlook : IOutlookApplication
        {
            public List<EmailAccount> EmailAccounts { get; } = new List<EmailAccount>
            {
                new EmailAccount { StoreId = "store1", ActiveEmail = Me, InboxFolderTreeIds = new List<string> { "inbox" }, SentFolderTreeIds = new List<string> { "sent" } }
            };

            public Recipient CreateRecipient(string name) => Smtp(name, name);
        }
    }
}
