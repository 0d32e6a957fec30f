using Akavache.Sqlite3;

namespace Elvinia.Tickets.Data.Helpers
{
    /// <summary>
    /// This class will be stripped out by the linker because it's never called. Some services use reflection to load
    /// dll dynamically which might lead to a missing type exceptions because the assembly attribute LinkerSafeAttribute
    /// is not applied to all services. This class prevents linker from stripping assembly namespaces
    /// </summary>
    /// <see cref="https://developer.xamarin.com/guides/ios/advanced_topics/linking/" />
    public static class LinkerPreserve
    {
        /// <summary>
        /// Referencing SQLitePersistentBlobCache keeps that type in the linked build. Removing this
        /// line can let the linker strip it, and Akavache's reflective loading then fails at
        /// runtime.
        /// </summary>
        static LinkerPreserve()
        {
            // Akavache
            var StubDummy1 = typeof(SQLitePersistentBlobCache).FullName;
        }
    }
}
