namespace DaltaNia.Services.Core
{
    /// <summary>
    /// Marks the logic services that MServiceManager creates and caches.
    /// </summary>
    internal interface IService
    {
    }
}
