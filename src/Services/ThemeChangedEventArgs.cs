/*
 * Event data carrying the theme names before and after a change; both names are the same when
 * RefreshTheme raises the event.
 */
namespace Act.Outlook.API.Services
{
    public class ThemeChangedEventArgs
    {
        public string PriorTheme   { get; set; }
        public string CurrentTheme { get; set; }
        
        public ThemeChangedEventArgs(string priorTheme, string currentTheme)
        {
            PriorTheme   = priorTheme;
            CurrentTheme = currentTheme;
        }
    }
}
