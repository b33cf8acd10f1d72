/*
 * Walks an Outlook Selection and yields each mail item in it as MailItemData flagged for manual
 * attach, skipping other item types. Enumeration is lazy, so the Outlook application service is
 * fetched only when iteration begins. Dispose releases the Selection COM object and clears the
 * field, so enumerating afterwards throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Act.Outlook.API.Services.Integration;
using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API.Services
{
    /// <summary>
    /// Provides an opportunity to embed disposal of the Selection object
    /// in a using statement and exposes MailItems as a collection 
    /// </summary>
    public class EmailSelectionEnumerator : IEnumerable<MailItemData>, IDisposable
    {
        private Selection _selection;

        public EmailSelectionEnumerator(Selection selection)
        {
            _selection = selection;
        }

        public IEnumerator<MailItemData> GetEnumerator()
        {
            var application = ServiceContainer.Current.Get<IOutlookApplication>();

            // Selection is 1 based!
            for (int i = 1; i < _selection.Count + 1; i++)
            {
                if (_selection[i] is MailItem mailItem)
                {
                    var mailItemData = new MailItemData(application, mailItem)
                            {
                                manualAttach = true,
                            };

                    yield return mailItemData;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            if (_selection == null) return;

            Marshal.ReleaseComObject(_selection);
            _selection = null;
        }
    }
}
