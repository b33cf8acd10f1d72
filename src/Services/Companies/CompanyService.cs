using Act.WebAPI;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Companies
{
    public class CompanyService : ICompanyService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;

        public CompanyService(IApiClient client, ILogSupport logSupport)
        {
            _apiClient = client;
            _logSupport = logSupport;
        }
    }
}
