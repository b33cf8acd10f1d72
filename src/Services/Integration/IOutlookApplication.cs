using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services.Integration
{
    /// <summary>
    /// The add-in's view of Outlook's Application. The add-in implements it and registers it in the
    /// ServiceContainer.
    /// </summary>
    public interface IOutlookApplication
    {
        List<EmailAccount> EmailAccounts { get; }
        Recipient CreateRecipient(string name);
    }
}
