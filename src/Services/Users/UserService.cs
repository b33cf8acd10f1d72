/*
 * Loads the user list and the current currency from the API, then finds the signed-in user among
 * the loaded users by a user name read from the registry. This state lives in the properties and
 * is replaced only by LoadUserInfos. Until a currency has been loaded, CurrentCurrency returns a
 * new default object on every read, with a dollar symbol and two decimal digits.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Users
{
    public class UserService : IUserService
    {
        #region private members
        private ILogSupport        _logSupport;
        private IApiClient         _apiClient;
        private Act.WebAPI.Contracts.Currency _currentCurrency;
        #endregion

        #region public properties
        public List<UserInfo> UserInfos { get; private set; } = new List<UserInfo>();
        public UserInfo CurrentUserInfo { get; private set; } = new UserInfo();

        public Act.WebAPI.Contracts.Currency CurrentCurrency => _currentCurrency ?? new Act.WebAPI.Contracts.Currency()
                                              {
                                                  Country = "USD",
                                                  Symbol = "$",
                                                  DecimalDigits = 2,
                                                  DecimalSeparator = ".",
                                                  PercentSymbol = "%"
                                              };
        #endregion
        #region ctor
        public UserService(IApiClient apiClient, ILogSupport log)
        {
            _apiClient  = apiClient;
            _logSupport = log;
        }
        #endregion

        #region private properties
        private string TypeName => GetType().Name;
        #endregion
        
        #region public methods 

        public async Task<bool> LoadUserInfos(string primary)
        {
            bool success = false;
            _logSupport.BeginMethod(TypeName, "LoadUserInfos");
            try
            {
                // ConfigureAwait(false) lets the rest of the method, including the property
                // updates, run on a thread-pool thread rather than in the caller's context.
                var users = await _apiClient.UsersGetAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
                UserInfos = new List<UserInfo>(users.Result); // convert to a list of UserInfos
                
                // Get the Current Currency
                var currency = await _apiClient.GetCurrentCurrency(System.Threading.CancellationToken.None).ConfigureAwait(false);
                // A null currency result keeps whatever currency was loaded before.
                if (currency.Result != null)
                {
                    _currentCurrency = currency.Result;
                }
                
                success = true;
            }
            catch (System.Exception ex)
            {
                // If the user request throws, the currency request never runs and UserInfos keeps
                // its previous list, yet the current-user lookup below still runs.
                _logSupport.LogError(ex);
            }
            
            var currentUserName = Utilities.HKCUSOFTWARE_KeyValue($@"ACT\APFWOutlookAddressBooks\{primary}", 
                                                                  "user");
            // Matching ignores case under the current culture. With no match, Find returns null,
            // so CurrentUserInfo becomes null rather than the empty UserInfo it starts with.
            CurrentUserInfo = UserInfos.Find(ui => 
                string.Equals(ui.Username, currentUserName, System.StringComparison.CurrentCultureIgnoreCase));
            
            _logSupport.EndMethod(TypeName, "LoadUserInfos");

            return success;
        }
        #endregion
    }
}
