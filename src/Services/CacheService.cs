/*
 * Caches values by key both in memory and as XML files named "<key>_cached.xml" under
 * PathProvider.RootFolder(), so key "users" maps to "users_cached.xml". Set writes the file and
 * then the memory entry. Get checks memory first, then reads the file and stores what it read in
 * memory. One lock object keeps the file work of Get, Set and Remove from overlapping within an
 * instance. On failure Get returns null, Set discards the error and Remove lets it propagate.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Act.WebAPI;

namespace Act.Outlook.API.Services
{
    public class CacheService : ICacheService
    {
        private readonly ILogSupport _log;
        private readonly object locker = new object();
        private ConcurrentDictionary<string, ICachedItem> _memoryCache;

        public CacheService(ILogSupport log)
        {
            _log          = log;
            _memoryCache = new ConcurrentDictionary<string, ICachedItem>();
        }

        public CachedFile<TItem> Get<TItem>(string cacheKey)
        {
            // check memoryCache first
            if (_memoryCache.TryGetValue(cacheKey, out var lastCachedItem))
            {
                // Only an entry stored as CachedItem<CachedFile<TItem>> passes this cast. Any
                // other entry in memory falls through to the file read below.
                var item = lastCachedItem as CachedItem<CachedFile<TItem>>;
                if (item != null)
                {
                    return item.Item;
                }
            }

            var filename = GetFullPath(string.Format("{0}_cached.xml", cacheKey));
            if (!File.Exists(filename))
            {
                // A missing file gives a non-null result with Exists false, so callers can tell
                // "not cached" apart from a failed read, which returns null.
                return new CachedFile<TItem>() { Exists = false };
            }

            try
            {
                CachedFile<TItem> result = null;

                lock (locker)
                {
                    var fInfo = new FileInfo(filename);

                    // CachedDateTime is the file's last write time rather than the time of this
                    // read, so CachedFile.IsExpired measures age since the value was written.
                    var cachedFile = new CachedFile<TItem>()
                               {
                                   CacheKey       = cacheKey,
                                   CachedDateTime = fInfo.LastWriteTime,
                                   Exists         = true
                               };

                    var cached = XmlSerializerUtil.Deserialize<CachedItem<TItem>>(filename);
                    cachedFile.Item = cached.Item;

                    _memoryCache[cacheKey] = cachedFile;
                    result                 = cachedFile;
                }

                return result;
            }
            catch (Exception)
            {

                return null;
            }
        }

        public void Set<TItem>(string cacheKey, TItem value)
        {
            var filename = GetFullPath(string.Format("{0}_cached.xml", cacheKey));

            try
            {
                lock (locker)
                {
                    var cachedItem = new CachedItem<TItem>() { Item = value };
                    XmlSerializerUtil.Serialize(filename, cachedItem);
                    _memoryCache[cacheKey] = cachedItem;
                }
            }
            catch (Exception)
            {
               
            }
        }

        public void Remove(string cacheKey)
        {
            var filename = GetFullPath(string.Format("{0}_cached.xml", cacheKey));

            // The lock keeps the delete from racing Get's and Set's access to the same file.
            lock (locker)
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                _memoryCache.TryRemove(cacheKey, out var obj);
            }
        }

        private string GetFullPath(string filename)
        {
            return Path.Combine(PathProvider.RootFolder(), filename);
        }
    }
}
