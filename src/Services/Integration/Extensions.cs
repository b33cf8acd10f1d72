/*
 * Extension helpers for Outlook and for display: getting an SMTP address from an AddressEntry,
 * shortening a string or a list for display, and checking that a Selection holds only mail items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services.Integration
{
    public static class Extensions
    {
        // http://stackoverflow.com/questions/15044601/outlook-sender-email-address-always-return-uppercase?lq=1
        private const string SmtpProperty = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        /// <summary>
        /// A null sender gives an empty string. Exchange users are resolved only through
        /// GetExchangeUser. Any other entry tries the MAPI property in SmtpProperty first and falls
        /// back to Address when that property is missing or empty.
        /// </summary>
        public static string GetEmailAddress(this AddressEntry sender, bool resolveExchangeAddresses)
        {
            if (sender == null)
            {
                return string.Empty;
            }

            //Now we have an AddressEntry representing the Sender
            var senderEmailAddress = "";

            // is this a SMTP? are we resolving the exchange addresses if any?
            if (sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                // When resolution is off, or GetExchangeUser throws or returns null, Exchange
                // entries yield an empty string and never fall through to the property lookup
                // below.
                if (resolveExchangeAddresses)
                {
                    try
                    {
                        // try and resolve Exchange first from cached information
                        var exchangeUser = sender.GetExchangeUser();
                        if (exchangeUser != null)
                        {
                            return exchangeUser.PrimarySmtpAddress;
                        }
                    }
                    catch
                    {
                    }
                }

                return string.Empty;
            }

            if (string.IsNullOrEmpty(senderEmailAddress))
            {
                try
                {
                    // Errors are swallowed here, so an entry that lacks the property moves on to
                    // the Address fallback instead of throwing.
                    senderEmailAddress = sender.PropertyAccessor.GetProperty(SmtpProperty) as string;
                }
                catch
                {
                }

                if (string.IsNullOrEmpty(senderEmailAddress))
                {
                    // Depending on the configuration the above properties may not always have a value.. resort to using the given address
                    senderEmailAddress = sender.Address;
                }
            }

            return senderEmailAddress;
        }

        public static string TruncateString(this string s, int length = 15)
        {
            // Text whose length is at most length is returned as it is; otherwise it is cut and
            // ellipsed, so "Quarterly planning notes" with the default 15 becomes "Quarterly
            // plann...".
            if (length >= s.Length)
            {
                return s;
            }

            return $"{s.Substring(0, length).TrimEnd()}...";
        }

        public static List<string> TruncateList(this List<string> l, int length = 10)
        {
            var originalCount = l.Count;
            // The flag is taken before Take shortens the list. For example, 13 items with the
            // default 10 give 10 items plus "<3 more>". The caller's list is not modified, because
            // the result is a new list.
            var truncated = (length < l.Count);
            l = l.Take(length).ToList();
            if (truncated)
            {
                l.Add($"<{originalCount - length} more>");
            }

            return l;
        }

        public static bool EnsureMailItemsSelected(this Selection selection)
        {
            // An empty selection counts as invalid, not as vacuously all mail.
            if (selection.Count == 0)
            {
                return false;
            }

            var isValidSelection = true;
            // N.B. Selection is a 1-based collection
            for (int i = 1; i < selection.Count + 1; i++)
            {
                // A single non-MailItem, such as a meeting or a contact, makes the whole selection
                // invalid.
                if (!(selection[i] is MailItem))
                {
                    isValidSelection = false;
                }
            }

            return isValidSelection;
        }
    }
}
