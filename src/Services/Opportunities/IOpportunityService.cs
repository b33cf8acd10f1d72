/*
 * Reads a contact's opportunities and an opportunity's products.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Opportunities
{
    public interface IOpportunityService
    {
        Task<List<Opportunity>> GetContactOpportunities(string contactId, CancellationToken token);
        Task<List<OpportunityProduct>> GetOpportunityProducts(string opportunityId, CancellationToken token);
    }
}
