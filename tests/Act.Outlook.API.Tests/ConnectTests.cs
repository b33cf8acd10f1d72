using System.Threading.Tasks;
using System.Windows.Threading;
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
            Assert.Equal(2, db.Users.UserInfos.Count);
            Assert.Equal("u1", db.Users.CurrentUserInfo.Id);
            Assert.Equal("True", db.Preferences.Preferences["allow_email_attachments"].Value);
            Assert.Equal(2, db.Activities.HistoryTypeCache.Count);
            Assert.Equal(2, db.Activities.ActivityTypeCache.Count);
            Assert.Single(db.Groups.Groups);
        }

        [Fact]
        public async Task AWrongPasswordLeavesTheDatabaseNotConnected()
        {
            var db = new ActDatabase(new ActDatabaseConfiguration(ApiFixture.ProductKey, 3));
            Assert.False(await db.RefreshTokenAsync(TaskScheduler.Default, Dispatcher.CurrentDispatcher));
            Assert.False(db.Api.Connected);
            Assert.Null(await db.GetContactFields());
        }
    }
}
