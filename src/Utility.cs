/*
 * Returns the part after '@' in an email address, or an empty string when the input is empty or
 * does not contain exactly one '@'.
 */
using System;
using Microsoft.Win32;

namespace Act.Outlook.API {
    public static class Utility {

        public static string GetDomainFromEmail(string senderEmailAddress) {
            if (string.IsNullOrEmpty(senderEmailAddress))
                return string.Empty;

            var parts = senderEmailAddress.Split('@');
            if (parts.Length != 2)
                return string.Empty;

            return parts[1];
        }
    }

}
