/*
 * An id paired with display text; ToString returns only the display text, so anything that shows
 * objects through ToString shows that text.
 */
namespace Act.Outlook.API.Services.Preferences
{
    public class LookupOption
    {
        public string Id          { get; set; }
        public string DisplayText { get; set; }
        
        public LookupOption(string id, string displayText)
        {
            Id          = id;
            DisplayText = displayText;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
