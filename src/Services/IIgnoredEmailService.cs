/*
 * Tracks e-mail addresses marked as ignored.
 */
namespace Act.Outlook.API.Services
{
    public interface IIgnoredEmailService
    {
        bool IsIgnored(string emailAddress);
        void Ignore(string emailAddress);
        void Unignore(string emailAddress);
    }
}
