/*
 * Checks how databases connect using the fixture's books. It covers the primary database after
 * PrepareApi, a book whose stored password fails, the login dialog that rewrites a book's
 * password, and switching the active database through the database service. The switching test
 * restores Sales as the active database, so the other classes in the collection still work against
 * the primary one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Act.Outlook.API.Forms;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Database;
using Act.WebAPI;
using Xunit;

namespace Act.Outlook.API.Tests
{
    [Collection("api")]
    public class ConnectTests
    {
        private readonly ApiFixture _api;

        public ConnectTests(ApiFixture api)
        {
            _api = api;
        }

        [Fact]
        public void PrepareApiConnectsThePrimaryDatabaseAndLoadsItsCaches()
        {
            var db = _api.Database;
            Assert.True(_api.Connected);
            Assert.True(_api.Helper.IsConfigurationSetup());
            Assert.Equal("Sales", db.Name);
            Assert.True(db.Connected);
            Assert.True(db.Api.Connected);
            Assert.False(string.IsNullOrEmpty(db.Configuration.BearerToken));
            // Both seeded users are loaded, and the current user is u1, the one whose name the
            // books store.
            Assert.Equal(2, db.Users.UserInfos.Count);
            Assert.Equal("u1", db.Users.CurrentUserInfo.Id);
            // The preference is seeded in upper case, so this lower-case lookup shows the
            // preference dictionary ignores case.
            Assert.Equal("True", db.Preferences.Preferences["allow_email_attachments"].Value);
            // Three history types are seeded but two are expected, because types 102 and 103
            // differ only in case and padding.
            Assert.Equal(2, db.Activities.HistoryTypeCache.Count);
            Assert.Equal(2, db.Activities.ActivityTypeCache.Count);
            Assert.Single(db.Groups.Groups);
        }

        [Fact]
        public async Task AWrongPasswordLeavesTheDatabaseNotConnected()
        {
            // Book 3 holds the failing password; once the token request fails, later API calls
            // return null or false instead of throwing.
            var db = new ActDatabase(new ActDatabaseConfiguration(ApiFixture.ProductKey, 3));
            Assert.False(await db.RefreshTokenAsync(TaskScheduler.Default, Dispatcher.CurrentDispatcher));
            Assert.False(db.Api.Connected);
            Assert.Null(await db.GetContactFields());
            Assert.False(await db.RefreshServerCache());
        }

        [Fact]
        public async Task ActLoginSavesNewCredentialsThatTheConfigurationReadsAndCancelSavesNone()
        {
            var db = new ActDatabase(new ActDatabaseConfiguration(ApiFixture.ProductKey, 4));
            Assert.False(await db.RefreshTokenAsync(TaskScheduler.Default, Dispatcher.CurrentDispatcher));

            // Cancel must leave the stored password alone; reloading the configuration still reads
            // "wrong".
            Assert.Equal(DialogResult.Cancel, Login("Login", "secret", "cancelButton"));
            db.Configuration.LoadConfiguration();
            Assert.Equal("wrong", db.Configuration.Password);

            // After OK, the new password is stored and a token can be obtained. A fresh
            // configuration for book 4 reads "secret" while book 3 still reads "wrong", so the
            // dialog writes only its own book.
            Assert.Equal(DialogResult.OK, Login("Login", "secret", "okButton"));
            db.Configuration.LoadConfiguration();
            Assert.Equal("secret", db.Configuration.Password);
            Assert.True(await db.RefreshTokenAsync(TaskScheduler.Default, Dispatcher.CurrentDispatcher));
            Assert.Equal("secret", new ActDatabaseConfiguration(ApiFixture.ProductKey, 4).Password);
            Assert.Equal("wrong", new ActDatabaseConfiguration(ApiFixture.ProductKey, 3).Password);
        }

        /// <summary>
        /// The password and the click happen in the Shown handler because ShowDialog blocks until
        /// the form closes. Find searches child controls recursively, and the [0] index throws if
        /// no control has that name.
        /// </summary>
        private static DialogResult Login(string database, string password, string button)
        {
            using (var form = new ActLogin(database, "chris"))
            {
                form.Shown += (s, e) =>
                {
                    form.Controls.Find("passwordTextBox", true)[0].Text = password;
                    ((Button)form.Controls.Find(button, true)[0]).PerformClick();
                };
                return form.ShowDialog();
            }
        }

        [Fact]
        public async Task ActivateDatabaseSwitchesBetweenTheConfiguredDatabases()
        {
            var service = ServiceContainer.Current.Get<IActDatabaseService>();
            var changes = 0;
            EventHandler<EventArgs> changed = (s, e) => changes++;
            service.ActiveDatabaseChanged += changed;
            try
            {
                // The names are sorted before comparing because the service's enumeration order is
                // not part of what is checked.
                Assert.Equal(new[] { "Archive", "Branch", "Login", "Sales" }, Names(service));
                Assert.True(await service.ActivateDatabase("Archive"));
                Assert.Equal("Archive", service.ActiveDatabase.Name);
                Assert.True(service.ActiveDatabase.Connected);
                // History type keys are upper-cased, so the seeded "Archived" appears as
                // "ARCHIVED".
                Assert.Contains("ARCHIVED", service.ActiveDatabase.Activities.HistoryTypeCache.Keys);
                Assert.Contains(service.ActiveDatabase.Activities.ActivityTypeCache, t => t.Name == "Review");
                Assert.Equal("Sales", service.PrimaryDatabase.Name);

                // An unknown name still returns true and falls back to the primary database; the
                // two activations raise ActiveDatabaseChanged twice.
                Assert.True(await service.ActivateDatabase("Unknown"));
                Assert.Same(service.PrimaryDatabase, service.ActiveDatabase);
                Assert.Equal(2, changes);
            }
            finally
            {
                // Unsubscribes and reactivates Sales even if an assertion failed, so later tests
                // see the primary database as active.
                service.ActiveDatabaseChanged -= changed;
                await service.ActivateDatabase("Sales");
            }
        }

        private static string[] Names(IActDatabaseService service)
        {
            var names = new System.Collections.Generic.List<string>();
            foreach (var db in service.Databases)
                names.Add(db.Name);
            names.Sort();
            return names.ToArray();
        }
    }
}
