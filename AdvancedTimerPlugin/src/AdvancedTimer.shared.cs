/*
 * Exposes one shared, lazily built timer manager: Current creates the platform instance on first
 * access through CreateAdvancedTimerManager and throws if that yields null.
 */
using System;
using System.Linq;

namespace AdvancedTimerPlugin
{
    /// <summary>
    /// Cross platform AdvancedTimerManager implementations
    /// </summary>
    public static class AdvancedTimerManager
    {
        /// <summary>
        /// PublicationOnly lets concurrent first readers each run the factory, but only one result
        /// is stored and returned to every caller.
        /// </summary>
        private static readonly Lazy<Abstractions.IAdvancedTimerManager> Implementation = new Lazy<Abstractions.IAdvancedTimerManager>(() => CreateAdvancedTimerManager(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Current implementation to use
        /// </summary>
        public static Abstractions.IAdvancedTimerManager Current
        {
            get
            {
                var ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        static Abstractions.IAdvancedTimerManager CreateAdvancedTimerManager()
        {
            // Each call builds a new instance; the Lazy field keeps Current handing out just one.
            return new AdvancedTimerManagerPlatform();
        }

        private static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
