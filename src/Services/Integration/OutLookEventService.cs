/*
 * Relays add-in UI notifications. Callers raise mail selection, email creation, contact selection,
 * sidebar toggling, view refresh and item-added events through plain methods, and subscribers
 * listen on the matching events. The last selected mail item is kept so it can be read later
 * through ActiveMailItem. Each raise uses a null-conditional invoke, so raising with no
 * subscribers does nothing.
 */
using System;
using ActOutlookAddIn;

namespace Act.Outlook.API.Services.Integration
{
    public class OutLookEventService : IOutLookEventService
    {
        private MailItemData _activeMailItem;

        public MailItemData ActiveMailItem => _activeMailItem;

        /// <summary>
        /// The field is set before the event fires, so handlers that read ActiveMailItem see the
        /// new item. Null is accepted and passed on as it is.
        /// </summary>
        public void SetActiveMailItem(MailItemData mailItemData, bool forceRefresh)
        {
            _activeMailItem = mailItemData;

            OnEmailSelected?.Invoke(this, new OutlookEmailEventArgs(_activeMailItem) {ForceRefresh = forceRefresh});
        }

        public event EventHandler<OutlookEmailEventArgs> OnEmailSelected;
        public event EventHandler<OutlookCreateEmailEventArgs> OnEmailCreate;
        public event EventHandler<OutlookEmailTemplateEventArgs> OnGetEmailTemplateCreate;
        public event EventHandler<ContactSelectedEventArgs> OnContactSelected;
        public event EventHandler<EventArgs> OnToggleSidebar;

        public event EventHandler<ItemAddedEventArgs> OnItemAdded;

        public event EventHandler<EventArgs> RefreshCurrentView;

        public void RaiseRefreshCurrentView()
        {
            RefreshCurrentView?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseSelectedContactChanged(string id, bool clearContext = false)
        {
            OnContactSelected?.Invoke(this, new ContactSelectedEventArgs(new[] { id }) { ClearContext = clearContext });
        }

        public void CreateEmail(string email)
        {
            OnEmailCreate?.Invoke(this, new OutlookCreateEmailEventArgs(email));
        }

        public void ToggleSidebar()
        {
            OnToggleSidebar?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Request and reply through the event: handlers write EmailTemplate into the shared args.
        /// With no subscribers the result is null, and with several the last one to write wins.
        /// </summary>
        public string GetActiveEmailTemplate()
        {
            var args = new OutlookEmailTemplateEventArgs();

            OnGetEmailTemplateCreate?.Invoke(this, args);
            return args.EmailTemplate;
        }

        /// <summary>
        /// Handlers receive the caller's sender, not this service.
        /// </summary>
        public void RaiseItemAdded(object sender, string itemType, string itemId = "")
        {
            var e = new ItemAddedEventArgs(itemType, itemId);

            OnItemAdded?.Invoke(sender, e);
        }
    }
}
