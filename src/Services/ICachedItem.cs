namespace Act.Outlook.API.Services
{
    /// <summary>
    /// Marks the entries the cache service keeps in memory.
    /// </summary>
    public interface ICachedItem
    {
    }
}
