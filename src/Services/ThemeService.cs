/*
 * Tracks the Office UI theme by reading it from the registry at construction and then every 5
 * seconds on a Windows Forms timer, raising ThemeChanged when the stored theme id changes. Theme
 * ids become names through Themes.GetThemeName together with the Windows light-mode setting, which
 * is read again each time a name is needed. Only the theme id is compared, so a change in Windows
 * light mode alone raises no event. RefreshTheme lets callers push the current name out anyway.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Act.Outlook.API.Services
{
    public class ThemeService : IThemeService, IDisposable
    {
        private Timer _timer;
        private int _currentTheme;

        private const int POLL_INTERVAL = 5000;
        private const string PersonalizeRegKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string UIThemeRegKey = @"SOFTWARE\\Microsoft\\Office\\{0}.0\\Common";
        private const string OfficeAppRegKey = "Outlook.Application";
        private const string AppUseLightValue = "AppsUseLightTheme";
        private const string OfficeVerKey = "CurVer";
        private const string OutLookThemeValue = "UI Theme";

        public string CurrentTheme => GetThemeName(_currentTheme);

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public void RefreshTheme()
        {
            // Prior and current are the same name, so handlers can tell a refresh from a real
            // change by comparing them.
            ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(CurrentTheme, CurrentTheme));
        }

        public ThemeService()
        {
            _timer          = new Timer { Interval = POLL_INTERVAL };
            _timer.Tick += _timer_Tick;
            _timer.Start();
            // This first read runs inside the constructor, before anyone can subscribe, so a
            // change from the initial id 0 is recorded without notifying anyone.
            GetActiveTheme();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            GetActiveTheme();
        }

        private bool IsLightMode()
        {
            using RegistryKey explorerKey = Registry.CurrentUser.OpenSubKey(PersonalizeRegKey);
            // A missing Personalize key means light mode and a key without the value means dark
            // mode. Otherwise the value must be a DWORD, where 1 means light.
            if (explorerKey == null)
            {
                return true;
            }

            object themeValue = explorerKey.GetValue(AppUseLightValue);
            if (themeValue == null)
            {
                return false;
            }

            return (int)themeValue == 1;
        }

        private static string GetOutlookVersion()
        {
            try
            {
                using (var outLookAppRegKey = Registry.ClassesRoot.OpenSubKey(OfficeAppRegKey))
                {
                    if (outLookAppRegKey != null)
                    {
                        using (RegistryKey curVerkey = outLookAppRegKey.OpenSubKey(OfficeVerKey))
                        {
                            if (curVerkey == null) return "16"; // Office 2016
                            object regCurValue = curVerkey.GetValue("");
                            if (regCurValue != null)
                            {
                                var version = regCurValue.ToString();
                                // The text after the last dot is the version, so
                                // "Outlook.Application.16" gives "16". Any exception or missing
                                // value falls back to "16".
                                return version.Substring(version.LastIndexOf(".", StringComparison.Ordinal) + 1);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return "16"; // office 2016 as a default
        }

        private void GetActiveTheme()
        {
            var version = GetOutlookVersion();
            using RegistryKey themeKey = Registry.CurrentUser.OpenSubKey(
                string.Format(UIThemeRegKey, version));

            if (themeKey == null)
            {
                return;
            }

            object regValue = themeKey.GetValue(OutLookThemeValue);
            if (regValue == null)
            {
                return;
            }

            // The UI Theme value is unboxed as an int, so it must be stored as a DWORD.
            int theme = (int)regValue;

            if (theme == _currentTheme)
            {
                return;
            }

            int oldTheme = _currentTheme;
            _currentTheme = theme;
            ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(GetThemeName(oldTheme), GetThemeName(_currentTheme)));
        }

        private string GetThemeName(int themeId)
        {
            return Themes.GetThemeName(themeId, IsLightMode());
        }

        public void Dispose()
        {
            if (_timer == null) return;

            _timer.Tick -= _timer_Tick;
            _timer?.Dispose();
            _timer = null;
        }
    }
}
