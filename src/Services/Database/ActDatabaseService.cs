/*
 * Keeps the configured databases and tracks which one is active. Initalize reads the configured
 * book ids and the default database under the product key, creates one ActDatabase per id and
 * marks the default as primary. ActivateDatabase selects a database by name, connects it if needed
 * through the stored Scheduler and Dispatcher, and then raises ActiveDatabaseChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System;

using Act.WebAPI;

namespace Act.Outlook.API.Services.Database
{
	public class ActDatabaseService : IActDatabaseService
	{
		private readonly List<ActDatabase> _servers;
		public event EventHandler<EventArgs> ActiveDatabaseChanged;

		public Dispatcher Dispatcher { get; set; }
		public TaskScheduler Scheduler { get; set; }

		private ActDatabase _active;
		/// <summary>
		/// Falls back to the primary database until a database is activated, or when activation
		/// matched no name.
		/// </summary>
		public ActDatabase ActiveDatabase { get { return _active ?? PrimaryDatabase; } }

		public ActDatabaseService()
		{
			_servers = new List<ActDatabase>();
		}

		public ActDatabase PrimaryDatabase
		{
			get { return _servers.FirstOrDefault(s => s.IsPrimary); }
		}

		public IList<ActDatabase> Databases
		{
			// Returns a copy, so callers cannot change the internal list.
			get { return _servers.ToList(); }
		}

		public void Add(ActDatabase actDatabase)
		{
			_servers.Add(actDatabase);
		}

		public async Task<bool> ActivateDatabase(string databaseName)
		{
			_active = _servers.FirstOrDefault(d => d.Name == databaseName);
			// A name with no match sets _active to null, so ActiveDatabase reverts to the primary
			// and the method still returns true.
			if (_active != null && !_active.Connected)
			{
				bool connected = await _active.RefreshTokenAsync(Scheduler, Dispatcher);
				_active.Connected = connected;
			}

			ActiveDatabaseChanged?.Invoke(this, EventArgs.Empty);
			return true;
			
		}

		public void Initalize()
		{
			string productKey = @"ACT\\APFWOutlookAddressBooks";
			string[] bookIds = ActDatabaseConfiguration.GetConfiguredDatabases(productKey);
			string defaultDb = ActDatabaseConfiguration.GetDefaultDb(productKey);

			foreach (string bookId in bookIds)
			{
				// int.Parse throws on a book id that is not a number.
				var actDb = new ActDatabase(new ActDatabaseConfiguration(productKey, int.Parse(bookId)));
				if (defaultDb == bookId)
				{
					actDb.IsPrimary = true;
				}
				Add(actDb);

			}

			// if there's just one, its primary
			if (_servers.Count == 1 && _servers[0].IsPrimary == false)
			{
				_servers[0].IsPrimary = true;
			}

		}
	}
}
