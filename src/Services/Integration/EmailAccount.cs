/*
 * Describes one Outlook e-mail account: its address and derived domain, its store and entry IDs,
 * its folder ID lists, and the live Items collections for the inbox, sent folder and calendar.
 * Those three Items collections are COM objects, and Release, or Dispose which calls it, frees
 * them through Marshal.ReleaseComObject. The domain is recomputed whenever ActiveEmail is set, so
 * DoesDomainMatch always compares against the current address.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services.Integration
{
    public class EmailAccount : IDisposable
    {
        private string _activeEmail;
        private string _domain;

        public Items InboxFolderItems { get; set; }
        public Items SentFolderItems { get; set; }
        public Items CalendarItems { get; set; }

        public List<string> InboxFolderTreeIds { get; set; }
        public List<string> SentFolderTreeIds { get; set; }

        public string OutboxFolderId { get; set; }

        public string ActiveEmail
        {
            get => _activeEmail;
            set
            {
                _activeEmail = value;
                // The domain is kept in step with the address here, so the setter is the only
                // place _domain changes.
                _domain = Utility.GetDomainFromEmail(_activeEmail);
            }
        }

        public string EntryId { get; set; }
        public string StoreId { get; set; }

        public bool IsExchange { get; set; }

        /// <summary>
        /// Only the three Items collections are released; the ID strings and lists need no release.
        /// </summary>
        public void Release()
        {
            _ReleaseComObject(InboxFolderItems);
            _ReleaseComObject(SentFolderItems);
            _ReleaseComObject(CalendarItems);
        }

        /// <summary>
        /// Null arguments are skipped, so accounts with unset collections can still be released.
        /// </summary>
        public static void _ReleaseComObject(object o)
        {
            if (o != null)
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
        }

        public void Dispose()
        {
            Release();
        }

        public bool DoesDomainMatch(string domain)
        {
            // The comparison uses the current culture and ignores case; a null argument matches
            // only while _domain is also null, for example before ActiveEmail has ever been set.
            return string.Compare(domain, _domain, StringComparison.CurrentCultureIgnoreCase) == 0;
        }
    }
}
