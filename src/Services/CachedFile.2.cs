using System;

namespace Act.Outlook.API.Services {
    public class CachedFile<T> : ICachedItem {

        public string CacheKey { get; set; }
        public bool Exists { get; set; }
        public DateTime CachedDateTime { get; set; }

        /// <summary>
        /// Compares local time in whole minutes: an entry cached 61 minutes ago has expired under
        /// the default of 60.
        /// </summary>
        public bool IsExpired(int timeOutMins = 60) {
            return ((DateTime.Now - CachedDateTime).TotalMinutes > timeOutMins);
        }

        public T Item { get; set; }
    }
}
