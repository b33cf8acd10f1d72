/*
 * Event payloads for OutLookEventService: a selected mail item with a refresh flag, an address for
 * composing a new email, and an empty carrier that handlers fill with a template.
 */
using System;

namespace Act.Outlook.API.Services.Integration
{
    public class OutlookEmailEventArgs : EventArgs
    {
        public OutlookEmailEventArgs(MailItemData mailItemData)
        {
            this.MailItemData = mailItemData;
        }

        public bool ForceRefresh { get; set; }
        public MailItemData MailItemData { get; set; }
    }

    public class OutlookCreateEmailEventArgs : EventArgs
    {
        private string emailAddress;

        public OutlookCreateEmailEventArgs()
        {
        }

        public OutlookCreateEmailEventArgs(string emailAddress)
        {
            this.EmailAddress = emailAddress;
        }


        public string EmailAddress
        {
            get => emailAddress;
            set => emailAddress = value;
        }
    }

    /// <summary>
    /// The same instance is read back by the raiser after handlers run, so EmailTemplate is its
    /// output.
    /// </summary>
    public class OutlookEmailTemplateEventArgs : EventArgs
    {
        public OutlookEmailTemplateEventArgs()
        {
        }

        public string EmailTemplate { get; set; }
    }
}
