/*
 * The root folder a mail item sits under.
 */
namespace Act.Outlook.API.Services.Integration
{
    public enum MailItemRootFolder
    {
        Unknown,
        Inbox,
        Sent
    }
}
