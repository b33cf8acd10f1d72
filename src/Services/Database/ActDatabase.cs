/*
 * Represents one configured database connection and the services that use it. The constructor
 * builds an ApiClient and the specialised clients from the same configuration and logger, then
 * wires the contact, activity, opportunity and other services over them. RefreshTokenAsync
 * requests a new bearer token; on success it marks the API connected and reloads the user,
 * preference, type and group caches. An unauthorized reply opens a login dialog and retries after
 * a successful login. Contact fields are fetched once while connected and then reused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Forms;

using Act.WebAPI;
using Act.WebAPI.Repository;
using System;
using Act.Outlook.API.Services.Contacts;
using System.IO;
using System.Net;
using Act.Outlook.API.Services.Opportunities;
using Act.Outlook.API.Services.Preferences;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Companies;
using Act.Outlook.API.Services.Users;
using Act.Outlook.API.Services.Groups;

namespace Act.Outlook.API.Services.Database
{
	///<Summary>
	/// Resposible for establishing and maintaining a database connection
	///</Summary>
	public class ActDatabase
	{
		#region Private Fields

		/// <summary>
		/// Filled by EnsureContactFields and then reused; it stays null while the API is
		/// disconnected.
		/// </summary>
		private List<Field> _contactFields;
		
		#endregion

		#region Variables

		/// <summary>
		/// Set by ActDatabaseService from RefreshTokenAsync's result, and separate from
		/// Api.Connected, which RefreshTokenAsync maintains.
		/// </summary>
		public bool Connected { get; set; }

		#endregion

		#region Constructors
		public ActDatabase(ActDatabaseConfiguration configuration)
		{
			Configuration = configuration;
			IsPrimary = configuration.IsPrimary;

			var svcLogger = ServiceContainer.Current.Get<ILogSupport>();
			var cache = ServiceContainer.Current.Get<ICacheService>();
			// Starts as a token that cannot be cancelled, and is later passed to the group and
			// contact cache loads.
			CancellationToken = new CancellationToken(false);
			Api = new ApiClient(configuration, svcLogger);

			var companyClient = new CompaniesClient(configuration, svcLogger);
			var groupsClient = new GroupsClient(configuration, svcLogger);
			var docsClient = new AttachmentsClient(configuration, svcLogger);
			var oppsClient = new OpportunitiesClient(configuration, svcLogger);
			Metadata = new MetadataClient(configuration, svcLogger);
			var contactClient = new ContactsClient(configuration, svcLogger);
			
			// Order matters: Activities takes Preferences and Contacts, so both are built before
			// it.
			Opportunities = new OpportunityService(Api, contactClient, oppsClient, svcLogger);
			Preferences = new PreferenceService(Api, svcLogger, cache);
			Contacts = new ContactService(Api, companyClient, groupsClient, Metadata, svcLogger, contactClient);
			Activities = new ActivityService(Api, docsClient, Preferences, Contacts, svcLogger, cache);
			Companies = new CompanyService(Api, svcLogger);
			Users = new UserService(Api, svcLogger);
			Groups = new GroupService(Api, groupsClient, svcLogger);
		}
		#endregion

		#region Public Members

		public async Task<bool> RefreshTokenAsync(TaskScheduler scheduler, Dispatcher dispatcher)
		{
			var svcLogger = ServiceContainer.Current.Get<ILogSupport>();
			var tokenResponse = await Api.RefreshAuthenticationTokenAsync();

			svcLogger.LogDebug($"Token_Response_Status_Code_{tokenResponse.StatusCode}");
			bool success = false;
			switch (tokenResponse.StatusCode)
			{
				// Only this case returns true. Connected is set and the token stored before
				// RefreshCaches, which returns at once when disconnected.
				case HttpStatusCode.OK:
					Api.Connected = true;
					Api.Configuration.BearerToken = tokenResponse.Result;
					await RefreshCaches();
					success = true;
					break;
				case HttpStatusCode.Unauthorized:
					Api.Connected = false;
					// A successful login reloads the configuration, and the refresh runs again.
					// Each further Unauthorized reply opens the dialog again until the user
					// cancels.
					bool bChanged = await LaunchPasswordChangeDialog(dispatcher);
					if (bChanged)
					{
						return await RefreshTokenAsync(scheduler, dispatcher);
					}
					break;
				case HttpStatusCode.Forbidden:
				case HttpStatusCode.NotFound:
				case HttpStatusCode.InternalServerError:
					Api.Connected = false;
					// Dispatcher.Invoke runs the notification synchronously on the dispatcher's
					// thread.
					dispatcher.Invoke(() =>
					{
						ServiceContainer.Notifications.ShowUnableToConnectNotification();
					});
					break;
				case HttpStatusCode.PaymentRequired:
				default:
					// If the conversion fails, int.MinValue stays and the check below shows
					// nothing. For example, 402 converts to 402, so the API is marked disconnected
					// and the notification shown. A 2xx other than 200 leaves Connected unchanged
					// and the method returns false.
					int statusCode = int.MinValue;
					try
					{
						statusCode = Convert.ToInt32(tokenResponse.StatusCode);
					}
					catch (Exception ex)
					{
						svcLogger.LogDebug(ex.Message);
					}

					if (statusCode >= 400)
					{
						Api.Connected = false;
						dispatcher.Invoke(() =>
						{
							ServiceContainer.Notifications.ShowUnableToConnectNotification();
						});
					}
					break;
			}
			svcLogger.EndMethod(TypeName);
			return success;
		}
		
		private async Task RefreshCaches()
		{
			// Nothing is loaded without a connection.
			if (!Api.Connected)
				return;

			var container = ServiceContainer.Current;

			var logger = container.Get<ILogSupport>();
			logger.BeginMethod(TypeName);

			logger.LogDebug(Directory.GetCurrentDirectory());
			// We should load everything that Connect() does here so that the 
			// connection works from the very beginning. (That way we don't go from 
			// offline to online without retaining the cache.
			await Users.LoadUserInfos(Configuration.KeyId).ConfigureAwait(false);

			await Preferences.LoadPreferences().ConfigureAwait(false);

			await Activities.BuildHistoryTypeCache().ConfigureAwait(false);
			await Activities.BuildActivityTypeCache().ConfigureAwait(false);

			await Groups.LoadGroups(CancellationToken).ConfigureAwait(false);

			logger.EndMethod(TypeName);
		}

		/// <summary>
		/// The dialog runs inside Dispatcher.Invoke, which blocks until it closes, so the returned
		/// task is already complete.
		/// </summary>
		private Task<bool> LaunchPasswordChangeDialog(Dispatcher dispatcher)
		{
			var svcLogger = ServiceContainer.Current.Get<ILogSupport>();

			bool bResult = false;
			try
			{
				dispatcher.Invoke(() =>
				{
					// user doesn't exist on the server
					// give them a chance to login and create the account
					int bookId = Configuration.BookId;
					string productKey = @"ACT\\APFWOutlookAddressBooks";
					// The book id is appended to the product key to reach this database's registry
					// values.
					string registryKey = $@"{productKey}\{bookId}";

					string databaseName = Utilities.HKCUSOFTWARE_KeyValue(registryKey, "database");
					string user = Utilities.HKCUSOFTWARE_KeyValue(registryKey, "user");
					var actLogin = new Act.Outlook.API.Forms.ActLogin(databaseName, user);
					// Only OK reloads the configuration and reports success. Cancelling keeps the
					// old configuration and returns false.
					if (actLogin.ShowDialog() == DialogResult.OK)
					{
						Configuration.LoadConfiguration();
						bResult = true;
					}
				});
			}
			catch (Exception ex)
			{
				// Any exception in the dialog is logged and gives false, so the caller does not
				// retry.
				svcLogger.LogError(ex);
			}
			return Task.FromResult(bResult);
		}

		/// <summary>
		/// Returns false when disconnected. Otherwise it refreshes the contact cache first, then
		/// loads contact fields only if they are not yet cached.
		/// </summary>
		public async Task<bool> RefreshServerCache()
		{
			if (!Api.Connected)
				return false;
				
			await Contacts.RefreshServerCache(CancellationToken);
			await EnsureContactFields();
			return true;
		}

		public override string ToString()
		{
			return Configuration?.ActDatabaseName ?? "No Database";
		}

		public async Task<Field> GetContactFieldByName(string fieldName)
		{
			if (!Api.Connected)
				return null;

			await EnsureContactFields();
			// Names match case-insensitively. The result is null when no field matches or the list
			// could not be loaded.
			var field = _contactFields?.FirstOrDefault(f => string.Compare(f.name, fieldName, StringComparison.OrdinalIgnoreCase) == 0);
			return field;

		}

		/// <summary>
		/// Returns the cached list itself, so changes a caller makes are seen by later calls.
		/// </summary>
		public async Task<List<Field>> GetContactFields()
		{
			if (!Api.Connected)
				return null;

			await EnsureContactFields();
			return _contactFields;
		}

		private async Task EnsureContactFields()
		{
			if (!Api.Connected)
				return;

			if (_contactFields == null)
			{
				// Uses CancellationToken.None rather than the database token. If the fetch returns
				// null, the next call fetches again.
				_contactFields = await Contacts.GetContactFields(CancellationToken.None);
			}
		}
		#endregion


		#region Properties
		private string TypeName { get { return this.GetType().Name; } }
		/// <summary>
		/// Determine if this is the primary database (the index has been removed that would uniquely identify this)
		/// </summary>
		public bool IsPrimary { get; set; }

		/// <summary>
		/// Null without a configuration, whereas ToString falls back to "No Database".
		/// </summary>
		public string Name { get { return Configuration?.ActDatabaseName; } }

		/// <summary>
		/// All communications with the ACT! server for querying various properties
		/// </summary>
		public IApiClient Api { get; private set; }

		public IPreferenceService Preferences { get; private set; }
		public IActivityService Activities { get; private set; }
		public ICompanyService Companies { get; private set; }
		public IContactService Contacts { get; private set; }
		public IUserService Users { get; private set; }
		public IGroupService Groups { get; private set; }

		public IOpportunityService Opportunities { get; private set; }
		
		public IMetadataClient Metadata { get; set; }

		public ActDatabaseConfiguration Configuration { get; private set; }
		/// <summary>
		/// A public field rather than a property; RefreshCaches and RefreshServerCache pass it to
		/// their loads.
		/// </summary>
		public CancellationToken CancellationToken;
		#endregion
	}
}
