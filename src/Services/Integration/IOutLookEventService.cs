/*
 * Outlook-side events for selection, creation, sidebar toggling and added items, plus the mail
 * item that is currently active.
 */
using System;

namespace Act.Outlook.API.Services.Integration
{
    public interface IOutLookEventService
    {
        MailItemData ActiveMailItem { get; }
        event EventHandler<OutlookEmailEventArgs> OnEmailSelected;
        event EventHandler<OutlookCreateEmailEventArgs> OnEmailCreate;
        event EventHandler<OutlookEmailTemplateEventArgs> OnGetEmailTemplateCreate;
        event EventHandler<ContactSelectedEventArgs> OnContactSelected;
        event EventHandler<EventArgs> OnToggleSidebar;
        event EventHandler<ItemAddedEventArgs> OnItemAdded;
        event EventHandler<EventArgs> RefreshCurrentView;
        /// <summary>
        /// forceRefresh is passed along with the new item.
        /// </summary>
        void SetActiveMailItem(MailItemData mailItemData, bool forceRefresh);
        void RaiseRefreshCurrentView();
        void RaiseSelectedContactChanged(string id, bool clearContext = false);
        void CreateEmail(string email);
        void ToggleSidebar();
        string GetActiveEmailTemplate();
        /// <summary>
        /// itemId defaults to an empty string.
        /// </summary>
        void RaiseItemAdded(object sender, string itemType, string itemId = "");
    }
}
