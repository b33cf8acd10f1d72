/*
 * Holds an Outlook AppointmentItem COM reference and releases it on Dispose. It also exposes the
 * appointment's recipients, converted into a RecipientInfoList.
 */
using System;
using System.Runtime.InteropServices;


using ActOutlookAddIn;

using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services.Integration
{
    public class AppointmentData : IDisposable
    {
        private AppointmentItem _item;
        public AppointmentItem Appointment => _item;

        public RecipientInfoList Recipients
        {
            get
            {
                // Each read of the property reads the COM recipients again and builds a new list.
                // It therefore reflects the appointment's current recipients, but it needs _item
                // to be non-null, so it cannot be used after Dispose.
                var deconstructed = OutlookSupportMethods.DeconstructRecipients(_item.Recipients, ServiceContainer.Logger);
                var infoList = new RecipientInfoList();
                infoList.AddEmails(deconstructed);
                return infoList;
            }
        }

        public AppointmentData(AppointmentItem item)
        {
            _item = item;
        }

        public void Dispose()
        {
            if (_item != null)
            {
                // The reference is released once and then nulled, so a second Dispose does
                // nothing, and Appointment returns null afterwards.
                Marshal.ReleaseComObject(_item);
                _item = null;
            }
        }
    }
}
