/*
 * Registers the app's view model types with an Autofac container builder so they can be resolved
 * by type. Autofac runs Load when the module is added with RegisterModule, and every registration
 * has to happen before the container is built. Most types keep Autofac's default lifetime, so each
 * resolve creates a new instance. Three types are registered with SingleInstance, and every
 * component that resolves one of them shares the same object.
 */
using Autofac;

using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Bookings;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Info;
using Elvinia.Tickets.ViewModels.Login;
using Elvinia.Tickets.ViewModels.Search;

namespace Elvinia.Tickets.Bootstrapping
{
	public class ViewModelsModule : Module
	{
		/// <summary>
		/// Runs once per builder when the module is registered. Each RegisterType call only records
		/// a registration; constructor dependencies are resolved later, when a type is requested.
		/// </summary>
		protected override void Load (ContainerBuilder builder)
		{
			base.Load(builder);

			// A plain RegisterType registers the type as itself only. It must therefore be
			// resolved by its concrete type, and each resolve builds a fresh instance with its own
			// state.
			builder.RegisterType<EventsViewModel>();
			builder.RegisterType<EventDetailsViewModel>();
			builder.RegisterType<MoviesViewModel>();
			builder.RegisterType<CinemasViewModel>();
			builder.RegisterType<SearchViewModel>();
			builder.RegisterType<LoginViewModel>();
			builder.RegisterType<AppleSignInViewModel>();
			builder.RegisterType<MyAccountViewModel>();
			builder.RegisterType<MyTicketsViewModel>();
			builder.RegisterType<TicketDetailsViewModel>();
			builder.RegisterType<CinemaDetailsViewModel>();
			builder.RegisterType<SettingsViewModel>();
			builder.RegisterType<InfoViewModel>();
			builder.RegisterType<InfoHelpViewModel>();
			builder.RegisterType<InfoFeedbackViewModel>();
			builder.RegisterType<InfoLegalInfoViewModel>();
			builder.RegisterType<InfoImpressumViewModel>();
			builder.RegisterType<InfoDeveloperViewModel>();
			builder.RegisterType<InfoBonusCardViewModel>();
			builder.RegisterType<InfoB2BContactViewModel>();
			builder.RegisterType<InfoServicesViewModel>();
			builder.RegisterType<FavoriteCinemasViewModel>();
			builder.RegisterType<LocalitySelectionViewModel>();
			builder.RegisterType<CitySelectionViewModel>();
			builder.RegisterType<SeatPlanViewModel>();
			builder.RegisterType<CheckoutViewModel>();
			builder.RegisterType<ConfirmEmailViewModel>();
			builder.RegisterType<PaymentViewModel>();
			builder.RegisterType<OrderSuccessViewModel>();
			builder.RegisterType<OrderFailedViewModel>();
			builder.RegisterType<MovieDetailsViewModel>();
			builder.RegisterType<SeatsDetailsViewModel>();
			builder.RegisterType<PurchaseTicketsViewModel>();
			builder.RegisterType<CreateAccountMandatoryViewModel>();
			builder.RegisterType<CreateAccountOptionalViewModel>();
			builder.RegisterType<CreateAccountInfoServicesViewModel>();
			builder.RegisterType<CreateAccountConfirmationViewModel>();
			builder.RegisterType<PersonalDataViewModel>();
			builder.RegisterType<PersonalDataEditViewModel>();
			builder.RegisterType<ChangePasswordViewModel>();
			builder.RegisterType<ForgotPasswordViewModel>();
			builder.RegisterType<TicketBarcodeViewModel>();
			builder.RegisterType<WatchlistViewModel>();
			builder.RegisterType<HistoryViewModel>();
			builder.RegisterType<HistoryDetailsViewModel>();
			builder.RegisterType<ImageViewerViewModel>();
			builder.RegisterType<SearchFiltersPageViewModel>();
			builder.RegisterType<MultiselectFilterPageViewModel>();
			// SingleInstance makes the container create this object once and hand that same
			// instance to every consumer, so any state it holds is shared by all of them. Without
			// it, each consumer would get its own separate copy.
			builder.RegisterType<FavoritesStatusTrackerViewModel>().SingleInstance();
			builder.RegisterType<DataSimulatorViewModel>().SingleInstance();
			builder.RegisterType<BonusCardViewModel>();
			builder.RegisterType<BonusCardRechargeViewModel>();
			builder.RegisterType<NotificationsViewModel>();
			builder.RegisterType<NotificationDetailsViewModel>();
			builder.RegisterType<AccountCreatedViewModel>();
			// Also registered as one shared instance, so every resolver sees the same state.
			builder.RegisterType<CinemaFavoriteStatusTracker>().SingleInstance();
			builder.RegisterType<DeleteAccountViewModel>();
			builder.RegisterType<LanguageSelectorViewModel>();
			builder.RegisterType<PricelistViewModel>();
		}
	}
}
