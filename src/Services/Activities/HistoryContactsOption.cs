/*
 * Chooses which of an e-mail's address roles supply history targets.
 */
namespace Act.Outlook.API.Services.Activities
{
    public enum HistoryContactsOption
    {
        From,
        To,
        CarbonCopy,
        All
    }
}
