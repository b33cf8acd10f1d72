/*
 * Returns localized caption text, given a default value.
 */
namespace Act.Outlook.API.Services.Localization
{
    public interface ILocalizationService
    {
        string GetLocalizedCaptionText(string propertyName, string defaultValue);
    }
}
