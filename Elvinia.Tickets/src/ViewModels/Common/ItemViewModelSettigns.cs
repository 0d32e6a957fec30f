/*
 * Cache options for each loading phase: one set for the first load and one for later updates. Each
 * set preloads from cache by default and does not force real data.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    public class CacheSettigns
    {
        public CacheLoadingSettings InitialLoading { get; set; } = new CacheLoadingSettings();

        public CacheLoadingSettings Updating { get; set; } = new CacheLoadingSettings();
    }

    public class CacheLoadingSettings
    {
        public bool IsPreloadingFromCacheEnabled { get; set; } = true;
        
        public bool IsRealDataRequested { get; set; }
    }
}
