using System;

namespace Act.Outlook.API.Services
{
    /// <summary>
    ///     class to encapsulate the information returned from the CacheService Get methods
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CachedFile<T> : ICachedItem
    {
        /// <summary>
        ///     in some instances people use the same value for the cache key and disk file name;
        ///     if the file has expired or does not exist this can provide information about what's
        ///     happening
        /// </summary>
        public string CacheKey { get; set; }

        /// <summary>
        ///     if a file was cached and then deleted Exists will be false
        /// </summary>
        public bool Exists { get; set; }

        /// <summary>
        ///     when the file was last cached
        /// </summary>
        public DateTime CachedDateTime { get; set; }

        /// <summary>
        ///     the cached value
        /// </summary>
        public T Item { get; set; }

        /// <summary>
        /// allow for boundary conditions
        /// </summary>
        /// <param name="timeOutMins">a time interval in minutes </param>
        /// <returns></returns>
        public bool IsExpired(int timeOutMins = 60)
        {
            // Strictly greater than, so an item exactly timeOutMins old still counts as fresh. For
            // example, an item cached at 10:00 and checked at 11:00 with the default 60 gives 60 >
            // 60, which is false. Local time is used, matching the file's LastWriteTime.
            return (DateTime.Now - CachedDateTime).TotalMinutes > timeOutMins;
        }

    }
}
