/*
 * Copies an Outlook mail item or contact into plain properties. The mail constructor saves the
 * message to a temporary .msg file. It then classifies the parent folder as Sent or Inbox by
 * matching the account's folder ids, and resolves sender and recipients through
 * OutlookSupportMethods, whose address cache is shared across instances. The contact constructor
 * fills ContactDetails instead and sets IsOutlookContact. CreateContactFromData turns either form
 * into a Web API contact, and disposing the instance deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using ActOutlookAddIn;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI;
using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services.Integration
{
    /// <summary>
    /// Dispose is an explicit interface member, so callers must go through IDisposable (for example
    /// a using block); otherwise the temporary .msg file stays until the finalizer runs.
    /// </summary>
    public class MailItemData : IDisposable
    {
        //8 of item.PropertyAccessor.GetProperty(PR_MESSAGE_FLAGS) flag indicate an unsent email or a resent mail => https://stackoverflow.com/questions/6798115/saving-resending-only-one-question-about-msgs

        private const string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003"; // Signed Int32
        private const string PR_MSGFLAG_UNSENT = "http://schemas.microsoft.com/mapi/proptag/0x10800003"; // Signed Int32
        /// <summary>
        /// Resolved once, when the type is first used, so ILogSupport must already be registered in
        /// ServiceContainer by then.
        /// </summary>
        private static readonly ILogSupport _log = ServiceContainer.Current.Get<ILogSupport>();

        /// <summary>
        /// Single-type filters passed to DeconstructRecipients; they are public, static and
        /// mutable, so adding a type to one changes filtering for every instance.
        /// </summary>
        public static HashSet<OlMailRecipientType> Originatortype = new() {OlMailRecipientType.olOriginator};
        public static HashSet<OlMailRecipientType> Totype = new() {OlMailRecipientType.olTo};
        public static HashSet<OlMailRecipientType> Cctype = new() {OlMailRecipientType.olCC};
        private const string LogSource = "MailItemData";
        public static HashSet<OlMailRecipientType> Bcctype = new() {OlMailRecipientType.olBCC};

        /// <summary>
        /// Contact form: only ContactDetails, IsOutlookContact and EntryID are set. The recipient
        /// lists stay null, All stays empty, and MSGFileName keeps its initializer path, which
        /// nothing writes, though Dispose still tries to delete it.
        /// </summary>
        public MailItemData(IOutlookApplication application, ContactItem c)
        {
            this.ContactDetails = new ContactDetails
            {
                EmailAddress = c.Email1Address,
                FullName = c.FullName,
                Company = c.CompanyName,
                Title = c.JobTitle,
                Website = c.WebPage,
                Address1 = c.BusinessAddressStreet,
                City = c.BusinessAddressCity,
                Country = c.BusinessAddressCountry,
                PostalCode = c.BusinessAddressPostalCode,
                StateProvince = c.BusinessAddressState,
                WorkPhone = c.BusinessTelephoneNumber,
                Mobile = c.MobileTelephoneNumber,
                Fax = c.BusinessFaxNumber
            };
            this.IsOutlookContact = true;
            this.EntryID = c.EntryID;
        }

        public MailItemData(IOutlookApplication application, MailItem m)
        {
            this.All = new();
            // A fresh GUID name in the temp folder replaces the initializer's path, so two
            // instances do not share a file.
            this.MSGFileName = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "msg");
            var prefs = new OptionsWrapper(ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase);
            // Parent must be a Folder; any other parent makes the cast throw and the constructor
            // fail.
            var parentFolder = (Folder)m.Parent;
            this.StoreId = parentFolder.StoreID;


            // Sent items are saved as they are; unsent items need their message flags changed
            // first, as the comment above the constants says.
            if (m.Sent)
            {
                m.SaveAs(this.MSGFileName);
            }
            else //check and change for sent mailitems
            {
                var accessor = m.PropertyAccessor;
                try
                {
                    _log.LogDebug($"MailItemData set PR_MESSAGE_FLAGS");
                    var flags = (int) accessor.GetProperty(PR_MESSAGE_FLAGS); //bitwise enum of flags

                    _log.LogDebug($"MailItemData flags = {flags}");
                    
                    // Subtracting 8 clears that bit when it is set, for example flags 9 become 1.
                    // The original value stays in flags for the restore below.
                    accessor.SetProperty(PR_MESSAGE_FLAGS, flags - 8); //set to resent bit else saving as msg file fails
                    
                    var newFlags = (int) accessor.GetProperty(PR_MESSAGE_FLAGS);


                    _log.LogDebug($"MailItemData flags after = {newFlags}");
                    
                    m.SaveAs(this.MSGFileName); //save as message file, this is just for storage
                   
                    // Puts the original flags back so the Outlook item is left as it was. If
                    // SaveAs throws, this step is skipped and the catch only logs.
                    accessor.SetProperty(PR_MESSAGE_FLAGS, flags); //reset to original flags                
                }
                catch (System.Exception ex)
                {
                    _log.LogDebug($"MailItemData * failed setting PR_UNSENT {ex.Message}");
                }
                finally
                {
                    // The PropertyAccessor is released on both the success and the failure path.
                    _ReleaseComObject(accessor);
                }
            }

            this.EntryID = m.EntryID;


            string parentEntryID = parentFolder.EntryID;

            _log.LogDebug("parentEntryID ID" + parentEntryID);
            _log.LogDebug("m.parent Name" + parentFolder.Name);

            _log.LogDebug($"Root Folder - {this.MailItemRootFolder}");
            
            _log.LogDebug("m.ReceivedTime" + m.ReceivedTime.ToShortTimeString());
            _log.LogDebug("m.SentOn" + m.SentOn.ToShortTimeString());
            // Defaults to Unknown. Only the account whose StoreId matches the parent folder's
            // store can change it, by finding the folder's EntryID in that account's Sent ids
            // (checked first) or Inbox ids.
            this.MailItemRootFolder = MailItemRootFolder.Unknown;
            var emailAccount = application.EmailAccounts.FirstOrDefault(a => a.StoreId == StoreId);
            if (emailAccount != null)
            {
                if (emailAccount.SentFolderTreeIds.Contains(parentEntryID))
                {
                    this.MailItemRootFolder = MailItemRootFolder.Sent;
                    // SentOn is filled only for Sent-folder items; for any other item it keeps
                    // default(DateTime).
                    this.SentOn = GetDateValue(m.SentOn);
                }
                else if (emailAccount.InboxFolderTreeIds.Contains(parentEntryID))
                {
                    this.MailItemRootFolder = MailItemRootFolder.Inbox;
                }
            }


            // Filtered through GetDateValue, so Outlook's empty or far-future date becomes the
            // current time.
            this.ReceivedTime = GetDateValue(m.ReceivedTime);
            _log.LogDebug($"m.Subject" + m.Subject);
            this.Subject = m.Subject;


            _log.LogDebug("m.HTMLBody");
            // Images are stripped only from this stored HTML copy; the .msg file saved above keeps
            // them.
            this.HTMLBody = RemoveAllImageNodes(m.HTMLBody);

            _log.LogDebug("m.PlainTextBody" + m.Body);
            this.PlainTextBody = m.Body;

            _log.LogDebug("Originator:" + OutlookSupportMethods.GetSenderEmail(application, m, _log));
            // On any lookup failure this is an empty RecipientInfo rather than null.
            this.Originator = OutlookSupportMethods.GetSenderEmail(application, m, _log);

            _log.LogDebug("Before desconstruct");

            // Use $Preferences.ExcludeExchangeGroupSearch to flag defnition of ExceptionUsers - if true - "exclude exception users" is set with no exchange user processing
            var excludeExchangeUsers = prefs.ExcludeExchangeGroupSearch;


            // Each call walks every recipient and keeps a single type. ToList runs the lazy
            // iterator now, while the COM item is still available. With excludeExchangeUsers true,
            // Exchange users and distribution lists yield nothing, so only SMTP and contact
            // entries remain.
            this.To = OutlookSupportMethods.DeconstructRecipients(m.Recipients, _log, MailItemData.Totype, excludeExchangeUsers).ToList();
            this.CC = OutlookSupportMethods.DeconstructRecipients(m.Recipients, _log, MailItemData.Cctype, excludeExchangeUsers).ToList();
            this.BCC = OutlookSupportMethods.DeconstructRecipients(m.Recipients, _log, MailItemData.Bcctype, excludeExchangeUsers).ToList();

            // All holds To, then CC, then BCC; an address that appears in several lists appears
            // several times here.
            this.All.AddRange(this.To);
            this.All.AddRange(this.CC);
            this.All.AddRange(this.BCC);

            this.manualAttach = false;
            _log.LogDebug("<<MailItemData");
        }

        /// <summary>
        /// Accepts any date up to the current year; DateTime.MinValue and a later year, such as
        /// Outlook's empty date 4501-01-01, are replaced by the current time.
        /// </summary>
        public static DateTime GetDateValue(DateTime dateValue)
        {
            // Only the year is compared, so a date in December of the current year passes even
            // when checked in January.
            if (dateValue > DateTime.MinValue && dateValue.Year <= DateTime.Now.Year)
            {
                return dateValue;
            }
            else
            {
                return DateTime.Now;
            }
        }

        // REMOVE ALL IMAGES
        public static string RemoveAllImageNodes(string html)
        {
            try
            {
                // Removes each <img ...> tag, ignoring case, along with an optional </img> that
                // follows after whitespace. For example, 'a<img src="x"> b' becomes 'a b'. A null
                // html makes Regex.Replace throw; the catch logs it and null is returned.
                html = Regex.Replace(html, @"<img\s[^>]*>(?:\s*?</img>)?", "", RegexOptions.IgnoreCase);
            }
            catch (System.Exception exc)
            {
                _log.LogDebug("MailItemData.RemoveAllImageNodes error: " + exc.Message);
            }
            return html;
        }

        public MailItemRootFolder MailItemRootFolder { get; }
        public string EntryID { get; }
        public string StoreId { get; set; }
        public DateTime SentOn { get; }
        public DateTime ReceivedTime { get; }
        public string Subject { get; }
        public string HTMLBody { get; }
        public string PlainTextBody { get; }
        public RecipientInfo Originator { get; }
        public List<RecipientInfo> To { get; }
        public List<RecipientInfo> CC { get; }
        public List<RecipientInfo> BCC { get; }
        public List<RecipientInfo> All { get; } = new();
        public bool manualAttach { get; set; }
        public string MSGFileName { get; } = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "msg");

        public ContactDetails ContactDetails { get; set; }

        public bool IsOutlookContact { get; set; }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Deletes the temporary .msg file once, and any error is swallowed. File.Delete does not
        /// throw when the file is missing. The work is the same from Dispose and from the
        /// finalizer, since it touches only a path string.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    File.Delete(MSGFileName);
                }
                catch (System.Exception exc)
                {
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Drops one runtime-callable-wrapper reference on the COM object; null input is ignored.
        /// </summary>
        public static void _ReleaseComObject(object o)
        {
            if (o != null)
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
        }

        ~MailItemData()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The finalizer is suppressed because the file has already been deleted.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// An Outlook contact maps every stored field. A mail item yields only the sender's email
        /// and display name, with an empty address. If the sender lookup failed, both values come
        /// from an empty RecipientInfo.
        /// </summary>
        public Act.WebAPI.Contracts.Contact CreateContactFromData()
        {
            if (IsOutlookContact)
            {
                var contact = this.ContactDetails;

                return new Act.WebAPI.Contracts.Contact()
                {
                    EmailAddress = contact.EmailAddress,
                    FullName = contact.FullName,
                    Company = contact.Company,
                    MobilePhone = contact.Mobile,
                    JobTitle = contact.Title,
                    BusinessPhone = contact.WorkPhone,
                    Website = contact.Website,
                    FaxPhone = contact.Fax,
                    BusinessAddress = new Act.WebAPI.Contracts.Address()
                    {
                        Line1 = contact.Address1,
                        City = contact.City,
                        State = contact.StateProvince,
                        Country = contact.Country,
                        PostalCode = contact.PostalCode
                    }
                };
            }

            return new Act.WebAPI.Contracts.Contact()
            {
                EmailAddress = this.Originator.EmailAddress,
                FullName = this.Originator.DisplayName,
                BusinessAddress = new Act.WebAPI.Contracts.Address(),
            };
        }
    }
}
