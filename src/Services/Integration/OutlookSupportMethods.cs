/*
 * Turns Outlook senders, recipients, address entries and distribution lists into RecipientInfo
 * values that carry SMTP addresses. GetSenderEmail and DeconstructRecipients both feed
 * DeconstructAddressEntry, which picks a branch by entry type and recurses through
 * DeconstructAddressEntries to expand list members. Each resolved address goes through one static
 * AddressEntryCache. The enumerating methods are lazy iterators, so their COM calls happen only as
 * results are consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ActOutlookAddIn;
using Act.WebAPI;
using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services.Integration
{
    public static class OutlookSupportMethods
    {
        /// <summary>
        /// Static, so entries live for the life of the process and are shared by every caller.
        /// </summary>
        private static readonly AddressEntryCache
            AddressEntryCache =
                new AddressEntryCache();

        public static RecipientInfo GetSenderEmail(IOutlookApplication outlookApplication, MailItem m,
            ILogSupport log)
        {
            RecipientInfo returnValue;

            try
            {
                log.LogDebug("m.SenderEmailAddress: " + m.SenderEmailAddress);
                var emailAddress = m.SenderEmailAddress;


                // A cache hit on the raw sender address returns early, skipping the name and type
                // lookups.
                var item = AddressEntryCache.Get(emailAddress, log);
                if (item != null) //retrieve from cache
                    return item;

                log.LogDebug("m.SenderName: " + m.SenderName);
                var displayName = m.SenderName;
                log.LogDebug("m.SenderEmailType: " + m.SenderEmailType);
                // SMTP senders are cached with the address as both key and email. Other types,
                // such as Exchange senders, are resolved through the sender's address entry.
                if (m.SenderEmailType == "SMTP")
                {
                    returnValue = AddressEntryCache.Add(emailAddress, emailAddress, displayName, log);
                }
                else
                {
                    log.LogDebug("m.Sender: " + m.Sender);
                    var addressEntry = m.Sender;
                    if (addressEntry == null)
                    {
                        log.LogDebug("addressEntry == null ");
                        // Fallback when Sender is null: resolve a recipient built from the sender
                        // address.
                        addressEntry = outlookApplication.CreateRecipient(emailAddress).AddressEntry;
                    }

                    // excludeExchangeUsers is false here, so an Exchange sender still resolves. If
                    // the entry yields nothing, First throws and the catch returns an empty
                    // RecipientInfo.
                    returnValue = DeconstructAddressEntry(addressEntry, log, false).First();
                }
            }
            catch (System.Exception exc)
            {
                log.LogDebug("GetSenderEmail Fail:" + exc.Message + exc.StackTrace);
                returnValue = new RecipientInfo();
            }

            return returnValue;
        }


        public static IEnumerable<RecipientInfo> DeconstructRecipients(Recipients recipients, ILogSupport log,
            HashSet<OlMailRecipientType> recipientTypes = null, bool excludeExchangeUsers = false)
        {
            // Null recipientTypes keeps every type. A kept recipient can yield several results
            // when it is a distribution list.
            foreach (Recipient recipient in recipients)
                if (recipientTypes == null || recipientTypes.Contains((OlMailRecipientType)recipient.Type))
                    foreach (var recipientInfo in DeconstructAddressEntry(recipient.AddressEntry, log,
                                 excludeExchangeUsers))
                        yield return recipientInfo;
        }

        public static IEnumerable<RecipientInfo> DeconstructAddressEntries(AddressEntries addressEntries,
            ILogSupport log, bool excludeExchangeUsers, int processCount = 100)
        {
            var currentCount = 0;
            foreach (AddressEntry entry in addressEntries)
            {
                foreach (var addressEntryEmail in DeconstructAddressEntry(entry, log, excludeExchangeUsers,
                             processCount)) yield return addressEntryEmail;

                // Counts entries, not results, and checks after yielding them. With the default
                // limit, a 250-member list stops after its 100th member, and each nested list has
                // its own cap.
                if (++currentCount >= processCount) break;
            }
        }

        public static IEnumerable<RecipientInfo> DeconstructAddressEntry(AddressEntry addressEntry, ILogSupport log,
            bool excludeExchangeUsers, int pageCount = 100)
        {
            if (addressEntry == null) yield break;

            log.LogDebug("DeconstructAddressEntry: ");
            OlAddressEntryUserType entryType;
            // An entry whose type cannot be read is treated as an Exchange user.
            try
            {
                entryType = addressEntry.AddressEntryUserType;
                log.LogDebug("AddressEntryUserType: " + entryType);
            }
            catch (System.Exception exc)
            {
                entryType = OlAddressEntryUserType.olExchangeUserAddressEntry;
                log.LogDebug("DeconstructAddressEntry: error" + exc.Message + exc.StackTrace);
            }


            if (IsSmtpAddressEntry(entryType))
            {
                log.LogDebug(string.Format("Found SMTP address {0}", addressEntry.Address));
                // Outlook contact and SMTP entries use Address directly as key and email.
                yield return AddressEntryCache.Add(addressEntry.Address, addressEntry.Address, addressEntry.Name, log);
            }
            else if (!excludeExchangeUsers)
            {
                // With excludeExchangeUsers true, lists and Exchange users are skipped and nothing
                // is yielded. Types outside these branches also yield nothing.
                if (IsDistributionList(entryType))
                {
                    AddressEntries members;
                    if (IsDistributionListEntry(entryType))
                    {
                        log.LogDebug(string.Format("Processing Distribution List {0}", addressEntry.Name));
                        var exchangeDistributionList = addressEntry.GetExchangeDistributionList();
                        members = exchangeDistributionList.Members;
                        // The Exchange list object is released once its Members collection has
                        // been taken.
                        _ReleaseComObject(exchangeDistributionList);
                    }
                    else
                    {
                        members = addressEntry.Members;
                    }

                    // A list with no Members collection ends the sequence.
                    if (members == null) yield break;
                    var memberCount = members.Count;
                    log.LogDebug(string.Format("Processing Distribution List {0} - Number of Members {1}",
                        addressEntry.Name, memberCount));
                    // Members are expanded with excludeExchangeUsers false and the default cap of
                    // 100 entries; nested lists recurse through this path again.
                    foreach (var addressEntryEmail in DeconstructAddressEntries(members, log, false))
                        yield return addressEntryEmail;
                }
                else if (IsExchangeUser(entryType))
                {
                    // Exchange users are cached and returned under their primary SMTP address.
                    var exchangeUser = addressEntry.GetExchangeUser();
                    log.LogDebug(string.Format("Found Exchange User {0}", exchangeUser.PrimarySmtpAddress));
                    yield return AddressEntryCache.Add(exchangeUser.PrimarySmtpAddress,
                        exchangeUser.PrimarySmtpAddress, exchangeUser.Name, log);
                }
            }
        }

        private static bool IsDistributionListEntry(OlAddressEntryUserType addressEntryUserType)
        {
            return addressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry;
        }

        private static bool IsDistributionList(OlAddressEntryUserType addressEntryUserType)
        {
            return addressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry ||
                   addressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry;
        }

        private static bool IsExchangeUser(OlAddressEntryUserType addressEntryUserType)
        {
            return addressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                   addressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry;
        }

        private static bool IsSmtpAddressEntry(OlAddressEntryUserType addressEntryUserType)
        {
            // Outlook contact entries count as SMTP here, so their Address is used as it is.
            return addressEntryUserType == OlAddressEntryUserType.olOutlookContactAddressEntry ||
                   addressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry;
        }

        public static void _ReleaseComObject(object o)
        {
            if (o != null)
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
        }
    }
}
