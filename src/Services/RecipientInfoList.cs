/*
 * Collects recipients for attaching mail to contacts, keeping at most one entry per email address,
 * compared without regard to case. AddEmailTargets picks the sender, To, CC or all addresses from
 * a MailItemData by option and feeds them through AddEmail, which drops repeats. RemoveTarget
 * strips an address afterwards. Enumeration yields entries in the order they were first added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Act.Outlook.API.Properties;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using ActOutlookAddIn;

namespace Act.Outlook.API.Services
{
    public class RecipientInfoList:IEnumerable<RecipientInfo>
    {
        #region construction
        public RecipientInfoList()
        {
            _recipientInfos = new List<RecipientInfo>();
        }
        #endregion

        #region properties/fields

        private readonly List<RecipientInfo> _recipientInfos;

        // provide a way to strip a target that shouldn't be attached
        public void AddEmailTargets(MailItemData mailItemData, HistoryContactsOption contactsToBeAttachedType,
            bool excludeMe)
        {
            // Option values not listed here add nothing.
            switch (contactsToBeAttachedType)
            {
                case HistoryContactsOption.From:

                    // With excludeMe set and the mail in the Sent folder, the sender is not added
                    // and a notification says so instead; in every other case the sender is added.
                    if (excludeMe &&
                        mailItemData.MailItemRootFolder == MailItemRootFolder.Sent)
                    {
                        ServiceContainer
                           .Notifications
                           .ShowNotification("Attach to Contact",
                                             Resources.ActRibbon_SenderExcluded,
                                             Corner.BottomRight,
                                             ToastType.Info);
                    }
                    else
                    {
                        AddEmail(mailItemData.Originator);
                    }
                    break;
                case HistoryContactsOption.To:
                    AddEmails(mailItemData.To);
                    break;
                case HistoryContactsOption.CarbonCopy:
                    AddEmails(mailItemData.CC);
                    break;
                case HistoryContactsOption.All:
                    AddEmails(mailItemData.All);
                    // The originator goes in after everyone in All; if it is already listed,
                    // AddEmail skips it.
                    AddEmail(mailItemData.Originator);
                    break;
            }

        }

        public void RemoveTarget(string emailAddress)
        {
            // Removes every entry with this address, using an ordinal comparison that ignores
            // case.
            _recipientInfos.RemoveAll(ri => string.Compare(ri.EmailAddress, emailAddress, StringComparison.OrdinalIgnoreCase) == 0);
        }
        
        public bool HasContacts => _recipientInfos.Count > 0;
        #endregion

        #region methods
        public void AddEmails(IEnumerable<RecipientInfo> recipients)
        {
            foreach (var recipientInfo in recipients)
            {
                AddEmail(recipientInfo);
            }
        }
        public void AddEmail(RecipientInfo recipient)
        {
            // Each add scans the whole list, so building n recipients costs about n squared
            // comparisons. The first entry for an address wins and keeps its display name.
            if (this.Any(ri => String.Compare(ri.EmailAddress, recipient.EmailAddress, StringComparison.InvariantCultureIgnoreCase) == 0) )
            {
                return;
            }

            _recipientInfos.Add(recipient);
        }

        #endregion
        #region IEnumerable<RecipientInfo> implementation
        public IEnumerator<RecipientInfo> GetEnumerator()
        {
            return _recipientInfos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _recipientInfos.GetEnumerator();
        }

        #endregion
    }
}
