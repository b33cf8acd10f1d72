/*
 * Wraps a cached value with its creation time and an expiry 60 minutes later, both set by the
 * constructor; IsExpired reports false when ExpiryDate is null.
 */
using System;

namespace Act.Outlook.API.Services
{
    public class CachedItem<TItem> : ICachedItem
    {
        public TItem Item { get; set; }

        public DateTime CachedDateTime { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public CachedItem()
        {
            CachedDateTime = DateTime.Now;
            ExpiryDate     = CachedDateTime.AddMinutes(60);
        }

        public bool IsExpired()
        {
            if (ExpiryDate != null)
            {
                return DateTime.Now > ExpiryDate;
            }

            return false;
        }
    }
}
