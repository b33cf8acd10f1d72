/*
 * Declares no members.
 */
namespace Act.Outlook.API.Services.Companies
{
    public interface ICompanyService
    {
    }
}
