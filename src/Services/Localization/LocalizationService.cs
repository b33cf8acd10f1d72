/*
 * Maps contact property names to display captions taken from the active database's contact field
 * list. The list is loaded the first time a caption is requested, and the result is cached for
 * every later call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Localization
{
    public class LocalizationService : ILocalizationService
    {
        private readonly IActDatabaseService _databaseService;
        private List<Field> _fields;
        private Dictionary<string, string> _lookup;

        /// <summary>
        /// Built this way, the service has no database service, so Assure is always false and every
        /// lookup returns the caller's default.
        /// </summary>
        public LocalizationService()
        {
            _lookup = new Dictionary<string, string>();
        }

        public LocalizationService(IActDatabaseService databaseService) : this()
        {
            _databaseService = databaseService;
        }

        public string GetLocalizedCaptionText(string propertyName, string defaultValue)
        {
            if (!Assure())
            {
                return defaultValue;
            }

            if (_lookup.ContainsKey(propertyName))
            {
                return _lookup[propertyName];
            }

            return defaultValue;
        }

        private bool Assure()
        {
            // With no database service, or when the active database is disconnected, the caller's
            // default is used and nothing is loaded.
            if (_databaseService == null || !_databaseService.ActiveDatabase.Connected)
            {
                return false;
            }

            if (_fields == null)
            {
                // The async field fetch runs on a thread-pool thread, and the caller blocks until
                // it finishes. A failure surfaces from Wait as an AggregateException and leaves
                // _fields null, so the next call retries.
                var t = Task.Run(async () => await _databaseService.ActiveDatabase.Contacts.GetContactFields(CancellationToken.None));
                t.Wait();

                _fields = t.Result;
                foreach (var field in _fields)
                {
                    _lookup.Add(field.name, field.displayName);
                }
            }


            // Once fields are loaded they are never fetched again, even if the list was empty. An
            // empty list makes this false for good, so defaults are returned.
            return _lookup.Count > 0;
        }
    }
}
