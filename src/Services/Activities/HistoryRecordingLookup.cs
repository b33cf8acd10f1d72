/*
 * Builds the fixed list of e-mail history recording choices, each keyed by a
 * HistoryEmailRecordingOption member name and shown with a localized Resources caption.
 */
using System.Collections.Generic;

using Act.Outlook.API.Properties;
using Act.Outlook.API.Services.Preferences;

namespace Act.Outlook.API.Services.Activities
{
    public class HistoryRecordingLookup : List<LookupOption>
    {
        public HistoryRecordingLookup()
        {
            // Because each key is the enum's ToString() result, a stored key such as
            // "EmailAsAttachment" can be parsed back into HistoryEmailRecordingOption; None is
            // listed first.
            Add(new LookupOption(HistoryEmailRecordingOption.None.ToString(), Resources.Preferences_None));
            Add(new LookupOption(HistoryEmailRecordingOption.DateTimeSubject.ToString(), Resources.Preferences_DateTimeSubject));
            Add(new LookupOption(HistoryEmailRecordingOption.DateTimeSubjectMessage.ToString(), Resources.Preferencs_DateTimeSubjectMessage));
            Add(new LookupOption(HistoryEmailRecordingOption.EmailAsAttachment.ToString(), Resources.Preferences_EmailAsAttachment));
        }
    }
}
