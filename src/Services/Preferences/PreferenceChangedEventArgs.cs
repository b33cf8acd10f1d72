/*
 * Carries a changed preference's key and new value to event handlers.
 */
using System;

namespace Act.Outlook.API.Services.Preferences
{
    public class PreferenceChangedEventArgs : EventArgs
    {
        public string PreferenceKey { get; set; }
        public string Value { get; set; }
    }
}
