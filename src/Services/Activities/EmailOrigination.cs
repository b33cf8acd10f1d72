/*
 * Tells whether a recorded e-mail was received or sent.
 */
namespace Act.Outlook.API.Services.Activities
{
    public enum EmailOrigination
    {
        Recieved,
        Sent
    }
}
