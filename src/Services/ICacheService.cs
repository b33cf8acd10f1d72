/*
 * Stores values by key, and Get returns them wrapped in CachedFile.
 */
namespace Act.Outlook.API.Services
{
    public interface ICacheService
    {
        CachedFile<TItem> Get<TItem>(string cacheKey);
        void Set<TItem>(string cacheKey, TItem value);
        void Remove(string cacheKey);
    }
}
