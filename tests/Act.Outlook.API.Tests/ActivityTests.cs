/*
 * Tests the activity service against the in-memory CRM server. Each test records mail histories or
 * calendar activities through the fixture's signed-in database, then checks the outcome by reading
 * the server's Sales records directly. The Offline property builds a service that never signed in,
 * so the server refuses its calls. That shows what each method returns on failure and how the
 * lookup caches fall back to their files. Every test here works on the same fixture, so tests that
 * alter shared state (a server list, a preference, the cache file) put it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Integration;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Xunit;
using static Act.Outlook.API.Tests.ApiFixture;

namespace Act.Outlook.API.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel with each other. This matters because
    /// these tests change the server's lists, a preference and a cache file that others read.
    /// </summary>
    [Collection("api")]
    public class ActivityTests
    {
        private readonly ApiFixture _api;
        /// <summary>
        /// The history tests expect these full names back, in this order, as the display names of
        /// the stored history's contacts.
        /// </summary>
        private readonly Contact[] _contacts = { new Contact { Id = "c1", FullName = "Pat Client" }, new Contact { Id = "c2", FullName = "Jo Buyer" } };

        public ActivityTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Unlike Offline, this is the fixture's own database, whose calls the server accepts.
        /// </summary>
        private IActivityService Activities => _api.Database.Activities;

        /// <summary>An ActivityService of the primary database that has not signed in, so the server refuses it.</summary>
        private static IActivityService Offline => new ActDatabase(new ActDatabaseConfiguration(ProductKey, 1)).Activities;

        /// <summary>
        /// Single throws unless exactly one stored history has the id. So this also asserts that
        /// the id a call returned names one real record.
        /// </summary>
        private History Stored(string id) => _api.Sales.Histories.Single(h => h.Id == id);

        /// <summary>
        /// Records the mail as received. The fifth and seventh arguments are the caller's
        /// attachment permission and autoAttach, which the tests vary; the sixth is always true
        /// here.
        /// </summary>
        private Task<string> Record(MailItemData mail, HistoryEmailRecordingOption option, bool allowAttachments = false, bool autoAttach = false)
        {
            return Activities.AddHistory(EmailOrigination.Recieved, _contacts, mail, option, allowAttachments, true, autoAttach);
        }

        [Fact]
        public async Task AddHistoryRecordsAReceivedMailForItsContacts()
        {
            // The fixture builds a received mail from a known sender in the fixture's default
            // folder.
            var mail = new MailItemData(_api.Outlook, Mail(false, Known));
            var history = Stored(await Record(mail, HistoryEmailRecordingOption.DateTimeSubjectMessage));

            // A received mail recorded with attachments off and autoAttach off gets type 102. The
            // start time is the received time, not the sent time.
            Assert.Equal(102, history.HistoryTypeID);
            Assert.Equal(new DateTimeOffset(mail.ReceivedTime), history.StartTime);
            Assert.Equal("Quarterly planning", history.Regarding);
            Assert.Equal(mail.HTMLBody, history.Details);
            Assert.True(history.IsPrivate);
            Assert.Equal(new[] { "Pat Client", "Jo Buyer" }, history.Contacts.Select(c => c.DisplayName));
        }

        [Fact]
        public async Task HistoryTypeAndDateFollowTheFolder()
        {
            var inbox = new MailItemData(_api.Outlook, Mail(false, Known));
            // The same kind of mail with autoAttach on gets type 104 while it stays in its fixture
            // folder.
            Assert.Equal(104, Stored(await Record(inbox, HistoryEmailRecordingOption.Date, autoAttach: true)).HistoryTypeID);

            var sent = new MailItemData(_api.Outlook, Mail(true, Me));
            // A sent mail gets type 16 and starts at SentOn instead of ReceivedTime.
            var sentHistory = Stored(await Activities.AddHistory(EmailOrigination.Sent, _contacts, sent, HistoryEmailRecordingOption.Date, false, false, false));
            Assert.Equal(16, sentHistory.HistoryTypeID);
            Assert.Equal(new DateTimeOffset(sent.SentOn), sentHistory.StartTime);

            var other = Mail(false, Known);
            ((Microsoft.Office.Interop.Outlook.Folder)other.Parent).EntryID = "archive";
            var otherData = new MailItemData(_api.Outlook, other);
            var otherHistory = Stored(await Record(otherData, HistoryEmailRecordingOption.Date, autoAttach: true));
            Assert.Equal(102, otherHistory.HistoryTypeID);
            Assert.Equal(new DateTimeOffset(otherData.ReceivedTime), otherHistory.StartTime);
        }

        [Fact]
        public async Task TheOptionDecidesRegardingAndDetailsAndNoneRecordsNothing()
        {
            var mail = new MailItemData(_api.Outlook, Mail(false, Known));
            // Date records no Regarding. DateTimeSubject records the subject but no Details; only
            // DateTimeSubjectMessage, above, also stores the body.
            var dated = Stored(await Record(mail, HistoryEmailRecordingOption.Date));
            Assert.Null(dated.Regarding);
            var subject = Stored(await Record(mail, HistoryEmailRecordingOption.DateTimeSubject));
            Assert.Equal("Quarterly planning", subject.Regarding);
            Assert.Null(subject.Details);

            // The count is taken first, to prove that the next two calls store nothing. Both the
            // None option and an empty contact list give the empty string.
            var count = _api.Sales.Histories.Count;
            Assert.Equal(string.Empty, await Record(mail, HistoryEmailRecordingOption.None));
            Assert.Equal(string.Empty, await Activities.AddHistory(EmailOrigination.Recieved, new Contact[0], mail, HistoryEmailRecordingOption.Date, false, false, false));
            Assert.Equal(count, _api.Sales.Histories.Count);
            // A refused call gives null. That is not the empty string, which means there was
            // nothing to record.
            Assert.Null(await Offline.AddHistory(EmailOrigination.Recieved, _contacts, mail, HistoryEmailRecordingOption.Date, false, false, false));
        }

        [Fact]
        public async Task TheMessageIsAttachedOnlyWhenCallerAndPreferenceAllowIt()
        {
            var mail = new MailItemData(_api.Outlook, Mail(false, Known));
            // Attaching needs both the caller's permission, passed as true here, and the
            // EmailAsAttachment option. The attachment is keyed by the new history's id.
            var attached = await Record(mail, HistoryEmailRecordingOption.EmailAsAttachment, allowAttachments: true);
            var attachment = Assert.Single(_api.Sales.Attachments[attached]);
            // The stored name is the file name only, with the folder part of MSGFileName dropped.
            Assert.Equal(Path.GetFileName(mail.MSGFileName), attachment.FileName);
            Assert.Contains("Quarterly planning", System.Text.Encoding.UTF8.GetString(attachment.Content));
            Assert.Equal("Quarterly planning", Stored(attached).Regarding);

            // Without the caller's permission, the history is still stored but gets no attachment.
            var notAllowed = await Record(mail, HistoryEmailRecordingOption.EmailAsAttachment);
            Assert.False(_api.Sales.Attachments.ContainsKey(notAllowed));

            // The preference is changed in place in the service's own cache. So the next call sees
            // "false" without reading the server again.
            var preference = _api.Database.Preferences.Preferences["ALLOW_EMAIL_ATTACHMENTS"];
            preference.Value = "false";
            try
            {
                var refused = await Record(mail, HistoryEmailRecordingOption.EmailAsAttachment, allowAttachments: true);
                // A refused attachment still leaves a stored history with an id.
                Assert.NotEmpty(refused);
                Assert.False(_api.Sales.Attachments.ContainsKey(refused));
            }
            finally
            {
                // Restored because every later test shares this preferences cache.
                preference.Value = "True";
            }
        }

        [Fact]
        public async Task AddHistoryForOneContactReplacesTheHistorysContacts()
        {
            var history = new History { Regarding = "Call back", Contacts = _contacts.Select(c => new EmbeddedContact { Id = c.Id }).ToList() };
            // The history came in with both contacts, c1 and c2. After the call it holds only c2,
            // named "Jo Buyer" from that contact's FullName.
            var stored = Stored(await Activities.AddHistory(history, _contacts[1]));
            Assert.Equal("Call back", stored.Regarding);
            Assert.Equal("Jo Buyer", Assert.Single(stored.Contacts).DisplayName);
            // This overload reports a refused call with the empty string, where the mail overload
            // gives null.
            Assert.Equal(string.Empty, await Offline.AddHistory(history, _contacts[1]));
        }

        [Fact]
        public async Task CalendarActivitiesAreAddedUpdatedFoundAndDeleted()
        {
            var activity = new ActivityOccurrence { GlobalId = "appt-1", Subject = "Review", ActivityTypeName = "Meeting", Location = "Room 1", StartTime = DateTimeOffset.Now, EndTime = DateTimeOffset.Now.AddHours(1) };
            var id = await Activities.AddActivityOccurrence(activity);
            Assert.NotNull(id);

            // An update needs the id the add returned, since the server finds the record to
            // replace by id.
            activity.Id = id;
            activity.Location = "Room 2";
            Assert.Equal(id, await Activities.UpdateActivityOccurrence(activity));
            // The lookup is synchronous and finds the activity by its GlobalId, "appt-1", not by
            // its server id.
            var found = Activities.GetActivityByExternalId("appt-1");
            Assert.Equal(id, found.Id);
            Assert.Equal("Room 2", found.Location);

            Assert.True(await Activities.DeleteActivtyFromActCalendar(id));
            // Deleting the same id again still returns true, although the server now answers
            // NotFound.
            Assert.True(await Activities.DeleteActivtyFromActCalendar(id));
            Assert.Null(Activities.GetActivityByExternalId("appt-1"));
            // Once the record is gone, the server answers NotFound for the id, and the update
            // gives null.
            Assert.Null(await Activities.UpdateActivityOccurrence(activity));
            Assert.Null(await Offline.AddActivityOccurrence(activity));
        }

        [Fact]
        public async Task LookupTypesComeFromTheServerAndItsFileCache()
        {
            // The history type cache is already filled before this test builds anything. Its keys
            // are the type names, in server order.
            Assert.Equal(new[] { "E-MAIL SENT", "E-MAIL ATTACHED" }, Activities.HistoryTypeCache.Keys);
            Assert.True(await Activities.BuildPriorityTypeCache());
            Assert.Equal(new[] { "Low", "High" }, Activities.PriorityTypeCache.Select(p => p.Name));

            var offline = Offline;
            // The offline service cannot reach the server, yet each build returns true with two
            // entries. They come from the file cache that earlier builds of the signed-in service
            // left.
            Assert.True(await offline.BuildHistoryTypeCache());
            Assert.Equal(2, offline.HistoryTypeCache.Count);
            Assert.True(await offline.BuildPriorityTypeCache());
            Assert.Equal(2, offline.PriorityTypeCache.Count);
        }

        [Fact]
        public async Task AnExpiredCacheIsReloadedOrUsedWhenTheServerFails()
        {
            var file = Path.Combine(PathProvider.RootFolder(), "Sales_Activities_cached.xml");
            // The server now holds three activity types, while the cache file still lists two.
            _api.Sales.ActivityTypes.Add(new ActivityType { Id = 3, Name = "To-do" });
            try
            {
                // The file is still fresh, so the build uses it without asking the server and
                // returns only 2.
                Assert.True(await Activities.BuildActivityTypeCache());
                Assert.Equal(2, Activities.ActivityTypeCache.Count);

                // Backdating the file by 61 minutes makes it expired. The offline service's server
                // call fails, so it falls back to the stale file and still returns true with the
                // old 2.
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-61));
                var offline = Offline;
                Assert.True(await offline.BuildActivityTypeCache());
                Assert.Equal(2, offline.ActivityTypeCache.Count);

                // The signed-in service replaces the expired file from the server and now sees all
                // 3 types.
                Assert.True(await Activities.BuildActivityTypeCache());
                Assert.Equal(3, Activities.ActivityTypeCache.Count);

                File.Delete(file);
                // With no server and no file, the build fails, even though this instance loaded
                // two types a moment ago.
                Assert.False(await offline.BuildActivityTypeCache());
            }
            finally
            {
                // The added type is at index 2, after the two types the server started with.
                _api.Sales.ActivityTypes.RemoveAt(2);
                // The file was deleted, so this build fetches from the server again. It leaves the
                // two types that later tests expect, both in memory and on disk.
                await Activities.BuildActivityTypeCache();
            }
        }
    }
}
