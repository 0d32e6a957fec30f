/*
 * Registers the data layer with Autofac, each as one shared instance per container: the API
 * service, the data, bookings, notification, cinemas and user settings services, and the caches.
 * The persistent cache is registered under the key "PersistentCache" and exposed again under its
 * concrete type. CacheServices pairs that cache with the in-memory SimpleCacheService instance.
 * Akavache's BlobCache.LocalMachine is also made resolvable.
 */
using Akavache;
using Autofac;
using BaseTools.Core.Services.Data;
using Elvinia.Tickets.Data.Services;

namespace Elvinia.Tickets.Data.Bootstrapping
{
    public class DataBootstrappingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<ElviniaApiService>().As<IElviniaApiService>().SingleInstance();

            builder.RegisterType<ElviniaDataService>().As<IElviniaDataService>().SingleInstance();
            builder.RegisterType<BookingsService>().As<IBookingsService>().SingleInstance();
            builder.RegisterType<NotificationService>().As<INotificationService>().SingleInstance();
            builder.RegisterType<CinemasService>().As<ICinemasService>().SingleInstance();
            builder.RegisterType<UserSettingsService>().As<IUserSettingsService>().SingleInstance();

            builder.RegisterType<PersistentDataCache>()
                .Keyed<IDataCacheService>("PersistentCache").SingleInstance();

            // The concrete type is resolved through the keyed registration, so both names yield
            // the same single PersistentDataCache rather than two caches.
            builder.Register(context => (PersistentDataCache)context.ResolveKeyed<IDataCacheService>("PersistentCache"))
                .SingleInstance();

            // The services that cache take both caches: the in-memory one and the persistent one.
            builder.Register(context => new CacheServices(SimpleCacheService.Instance, context.ResolveKeyed<IDataCacheService>("PersistentCache")))
                .SingleInstance();

            // BlobCache.LocalMachine is read on first resolution, and that instance is then kept.
            builder.Register(context => BlobCache.LocalMachine).SingleInstance();
        }
    }
}
