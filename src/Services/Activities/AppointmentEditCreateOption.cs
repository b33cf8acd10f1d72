namespace Act.Outlook.API.Services.Activities
{
    /// <summary>
    /// The stored default "1" reads as EditAndCreate.
    /// </summary>
    public enum AppointmentEditCreateOption
    {
        AutoCreate,
        EditAndCreate
    }
}
