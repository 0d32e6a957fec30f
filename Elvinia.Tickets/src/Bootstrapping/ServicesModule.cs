using Autofac;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;

namespace Elvinia.Tickets.Bootstrapping
{
	/// <summary>
	/// Autofac module that registers the app's own services. The platform module adds the
	/// services each platform implements.
	/// </summary>
	public class ServicesModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// Services that keep state, run timers or subscribe to events live as long as the app.
			builder.RegisterType<AccountService>().As<IAccountService>().SingleInstance();
			builder.RegisterType<OrderService>().As<IOrderService>().SingleInstance();
			builder.RegisterType<LocalizationService>().As<ILocalizationService>().SingleInstance();
			builder.RegisterType<PushNotificationService>().As<IPushNotificationService>().SingleInstance();
			builder.RegisterType<ElviniaAnalyticsService>().As<IElviniaAnalyticsService>().SingleInstance();
			builder.RegisterType<NavigationService>().SingleInstance();
			builder.RegisterType<DeepLinkService>().SingleInstance();

			builder.RegisterType<StoreReviewService>().As<IStoreReviewService>();
			builder.RegisterType<DocumentService>().As<IDocumentService>();
			builder.RegisterType<ImageViewerService>().As<IImageViewerService>();
			builder.RegisterType<ViewScreenshotUtility>();
		}
	}
}
