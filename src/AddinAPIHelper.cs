/*
 * Registers the database and localization services in the shared service container, then activates
 * the primary database when asked. The constructor must run first, because PrimaryContainer and
 * PrepareApi both look up the database service it registers. PrepareApi stores the UI scheduler
 * and dispatcher on that service, then activates the database named by its primary entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Localization;
using Act.WebAPI;

namespace Act.Outlook.API {
    public class AddinAPIHelper {

        [DllImport("Kernel32", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        public static extern int GetCurrentWin32ThreadId();

        public static ActDatabaseConfiguration ApiConfiguration;
        private static TaskScheduler _uiScheduler;

        #region Properties...
        public ActDatabase PrimaryContainer => ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
        private string TypeName => GetType().Name;
        #endregion

        private DateTimeOffset _mostRecentContactCreated = DateTimeOffset.MinValue;

        public AddinAPIHelper() { 
            var dbService = new ActDatabaseService();
            // This is registered before the localization service is built from it and before
            // Initalize runs. RegisterInstance adds to a dictionary, so building a second helper
            // in the same process throws on the duplicate type.
            ServiceContainer.Current.RegisterInstance<IActDatabaseService>(dbService);
            var localizationService = new LocalizationService(dbService);
            ServiceContainer.Current.RegisterInstance<ILocalizationService>(localizationService);
            dbService.Initalize();
            ServiceContainer.Startup();
        }

        #region Configuration...
        public bool IsConfigurationSetup() => PrimaryContainer.Configuration.IsInitialized();

        #endregion

        #region API Related...
        public async Task<bool> PrepareApi(TaskScheduler scheduler, Dispatcher dispatcher) {
            ServiceContainer.Logger.BeginMethod(TypeName, nameof(PrepareApi));
            // This is a static field, so every instance shares it and each call replaces it.
            _uiScheduler = scheduler;
            ServiceContainer.Logger.LogDebug("PrepareApi @ Get BearerToken");
            var dbs = ServiceContainer.Current.Get<IActDatabaseService>();
            dbs.Scheduler = scheduler;
            dbs.Dispatcher = dispatcher;
            return await dbs.ActivateDatabase(dbs.PrimaryDatabase.Name);
        }

        #endregion

        public void Shutdown() {
            ServiceContainer.Logger.LogDebug($"Shutdown");
        }
    }
}
