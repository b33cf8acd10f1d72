/*
 * Its constructor ignores both arguments and keeps no state.
 */
using Act.WebAPI;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Companies
{
    public class CompanyService : ICompanyService
    {
        public CompanyService(IApiClient client, ILogSupport logSupport)
        {
        }
    }
}
