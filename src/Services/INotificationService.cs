namespace Act.Outlook.API.Services
{
    /// <summary>
    /// Shows notices to the user. The add-in's UI implements it and registers it in the
    /// ServiceContainer.
    /// </summary>
    public interface INotificationService
    {
        void ShowNotification(string title, string message, Corner corner, ToastType toastType);
        void ShowUnableToConnectNotification();
    }

    public enum Corner
    {
        BottomRight
    }

    public enum ToastType
    {
        Info
    }
}
