namespace Act.Outlook.API.Services.Activities
{
    /// <summary>
    /// What a recorded e-mail history holds. A missing preference reads as None.
    /// </summary>
    public enum HistoryEmailRecordingOption
    {
        Invalid = -1,
        None,
        Date,
        DateTimeSubject,
        DateTimeSubjectMessage,
        EmailAsAttachment
    }
}
