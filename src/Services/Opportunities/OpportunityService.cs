/*
 * Fetches opportunity data from the web API: the opportunities linked to a contact, and the
 * products on an opportunity. Both methods await one client call and accept its result only when
 * the status is OK and the result is not null. Every other outcome, including any thrown
 * exception, is logged and becomes an empty list, so callers get neither null nor an exception
 * from these methods.
 */
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.Opportunities
{
    public class OpportunityService : IOpportunityService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;
        private readonly IContactsClient _contactsClient;
        private readonly IOpportunitiesClient _opportunitiesClient;
        private string TypeName => GetType().Name;

        public OpportunityService(IApiClient apiClient, IContactsClient contactsClient,
                                  IOpportunitiesClient oppClient, ILogSupport logging)
        {
            _logSupport = logging;
            _apiClient = apiClient;
            _contactsClient = contactsClient;
            _opportunitiesClient = oppClient;
        }

        public async Task<List<Opportunity>> GetContactOpportunities(string contactId, CancellationToken token)
        {
            var items = new List<Opportunity>();

            try
            {
                var response = await _contactsClient.OpportunitiesAsync(contactId, token);
                // A non-OK status or a null result leaves items as the empty list created above.
                if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Result != null)
                {
                    items = response.Result.ToList();
                }
            }
            catch (Exception e)
            {
                // Every exception, including cancellation through the token, is logged and
                // swallowed, so a cancelled call also returns an empty list.
                _logSupport.LogError(e);
            }

            return items;
        }

        public async Task<List<OpportunityProduct>> GetOpportunityProducts(string opportunityId, CancellationToken token)
        {
            try
            {
                // The QueryOptions sent here has no properties set by this method.
                var response = await _opportunitiesClient.OpportunityProductsGetAsync(opportunityId, new QueryOptions(), token);
                if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Result != null)
                {
                    return response.Result.ToList();
                }
            }
            catch(Exception e)
            {
                _logSupport.LogError(e);
            }

            return new List<OpportunityProduct>();
        }
    }
}
