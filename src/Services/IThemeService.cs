/*
 * Exposes the current theme and raises ThemeChanged.
 */
using System;

namespace Act.Outlook.API.Services
{
    public interface IThemeService
    {
        string CurrentTheme { get; }
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;
        void RefreshTheme();
    }
}
