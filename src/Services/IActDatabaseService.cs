/*
 * Keeps the configured databases, which one is active and which is primary, with the dispatcher
 * and scheduler used for work.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Act.Outlook.API.Services.Database;

namespace Act.Outlook.API.Services
{
    public interface IActDatabaseService
    {
        event EventHandler<EventArgs> ActiveDatabaseChanged;
        Dispatcher Dispatcher { get; set; }
        TaskScheduler Scheduler { get; set; }
        ActDatabase ActiveDatabase { get; }
        ActDatabase PrimaryDatabase { get; }
        IList<ActDatabase> Databases { get; }
        void Add(ActDatabase actDatabase);
        /// <summary>
        /// The bool result reports whether the named database became active.
        /// </summary>
        Task<bool> ActivateDatabase(string databaseName);
    }
}
