/*
 * Gives static access to preference options by wrapping either the active or the primary database,
 * both taken from the registered IActDatabaseService, in a new OptionsWrapper.
 */
using Act.Outlook.API.Services.Preferences;

namespace Act.Outlook.API.Services.Activities
{
    public static class HistoryRecordingOptions
    {
        public const string LogSource = "HistoryRecordingOptions";

        public static OptionsWrapper GetActivePreferences()
        {
            // The service is resolved on every call and nothing is cached, so each wrapper
            // reflects whichever database is active at the moment of the call.
            var db = ServiceContainer.Current.Get<IActDatabaseService>().ActiveDatabase;
            return new OptionsWrapper(db);
        }

        public static OptionsWrapper GetPrimaryPreferences()
        {
            var db = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
            return new OptionsWrapper(db);
        }
    }
}
