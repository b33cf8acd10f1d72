/*
 * Builds the fixed list of history-contact choices: each entry pairs a HistoryContactsOption
 * member name as its key with a localized Resources caption as its display text.
 */
using System.Collections.Generic;

using Act.Outlook.API.Properties;
using Act.Outlook.API.Services.Preferences;

namespace Act.Outlook.API.Services.Activities
{
    public class HistoryContactOptions : List<LookupOption>
    {
        public HistoryContactOptions()
        {
            // Entries are added in the order From, To, CarbonCopy, All, and that is the order a
            // caller enumerating the list sees them.
            Add(new LookupOption(HistoryContactsOption.From.ToString(), Resources.Preferences_From));
            Add(new LookupOption(HistoryContactsOption.To.ToString(), Resources.Preferences_To));
            Add(new LookupOption(HistoryContactsOption.CarbonCopy.ToString(), Resources.Preferences_CC));
            Add(new LookupOption(HistoryContactsOption.All.ToString(), Resources.Preferences_All));
        }
    }
}
