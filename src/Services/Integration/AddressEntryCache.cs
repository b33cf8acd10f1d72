/*
 * Caches recipient details by key, so an address that is already known is reused rather than
 * rebuilt. Add first checks Get, and it creates and stores a RecipientInfo only when there is no
 * hit. Both methods write to the optional log.
 */
using System;
using System.Collections.Generic;

using Act.WebAPI;

using ActOutlookAddIn;

namespace Act.Outlook.API.Services.Integration
{
    public class AddressEntryCache
    {
        private readonly Dictionary<string, RecipientInfo> _recipients = new Dictionary<string, RecipientInfo>(StringComparer.OrdinalIgnoreCase);

        public RecipientInfo Get(string key, ILogSupport logSupport = null)
        {
            if (!_recipients.TryGetValue(key, out RecipientInfo recipientInfo))
            {
                return null;
            }

            // A debug line is logged only on a cache hit; a miss returns null silently.
            logSupport?.LogDebug($"Fetching email details from cache - {key}");
            return recipientInfo;
        }

        public RecipientInfo Add(string key, string emailAddress, string name, ILogSupport logSupport = null)
        {
            var recipientInfo = Get(key, logSupport);
            if (recipientInfo != null)
            {
                logSupport?.LogDebug($"Email address:{key} found in cache, no need to add");
                return recipientInfo;
            }

            recipientInfo = new RecipientInfo(emailAddress, name);
            _recipients.Add(key, recipientInfo);

            logSupport?.LogDebug($"Email address:{key} added to cache");
            return recipientInfo;
        }
    }
}
