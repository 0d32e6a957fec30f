/*
 * Xamarin.Forms application root: the constructor publishes layout resources from the device
 * metrics, wires the account service, and shows either a language selector or the main tabbed
 * shell. The shell has four content tabs plus an account tab at UserAccountTabIndex, which is
 * either a my-account tab or a modal login tab depending on login state. ResetMainTabbedPage swaps
 * that tab and flags pages for reload when login state changes. DeviceWidth, DeviceHeight,
 * StatusBarHeight and SafeAreaPadding are read once in the constructor, so they need values before
 * it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Autofac;
using BaseTools.Core.DI;
using Elvinia.Tickets.Bootstrapping;
using Elvinia.Tickets.Data;
using Elvinia.Tickets.Data.SharedPreferences;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Login;
using Elvinia.Tickets.ViewModels.Search;
using Elvinia.Tickets.Views.Navigation;
using FreshMvvm;
using Plugin.PushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets
{
	public partial class App : Application
	{
		private const string TabletContainerWidthKey = "TabletContainerWidth";
		private const string AdaptivePageWidthKey = "AdaptivePageWidth";
		private const string TabletNegativeContainerPaddingKey = "TabletNegativeContainerPadding";

		/// <summary>
		/// Attached bool, false by default, set on the tab container's RootPage through
		/// ShowMyAccountIndicator.
		/// </summary>
		public static readonly BindableProperty MyAccountIndicatorProperty =
			BindableProperty.CreateAttached("MyAccountIndicator", typeof(bool), typeof(App), false, BindingMode.OneWay);

		/// <summary>
		/// The account tab is the fifth tab added by InitMainTabbedPage, and ResetMainTabbedPage
		/// removes it by this index, so the tab order and this value must match.
		/// </summary>
		public const int UserAccountTabIndex = 4;

		/// <summary>
		/// Fraction of DeviceWidth that AddResources uses as the tablet container width.
		/// </summary>
		private const double TabletContainerMaxWidthMultipier = 0.833;
		public const double PosterAspectRatio = 1.4527027027027026;

		public static double StatusBarHeight { get; set; }
		public static Thickness DefaultTopPadding { get; private set; }
		public static Color MainRedColor { get; private set; }
		public static double DeviceHeight;
		public static double DeviceWidth;
		public static Thickness SafeAreaPadding { get; set; }

		public const int PosterPhoneColumnCount = 2;
		public const int PosterPortraitTabletColumnCount = 4;
		public const int PosterTabletColumnCount = 6;

		protected readonly IAccountService AccountService;

		private bool _isInBackgroundMode;


		/// <summary>
		/// Compares DeviceWidth, not a density value, with 320.
		/// </summary>
		public static bool IsMoreThan320Dpi => DeviceWidth > 320;
		/// <summary>
		/// Replaced with a new instance on every InitFilters call and shared statically; it stays
		/// null until ReloadMainTabbedPage runs.
		/// </summary>
		public static SimpleFiltersViewModel SimpleFiltersViewModel { get; private set; }

		public static bool GetMyAccountIndicator(BindableObject view)
		{
			return (bool)view.GetValue(MyAccountIndicatorProperty);
		}

		public static void SetMyAccountIndicator(BindableObject view, bool value)
		{
			view.SetValue(MyAccountIndicatorProperty, value);
		}

		/// <summary>
		/// Acts only when MainPage is the tab container: while another page such as the language
		/// selector is shown, the getter returns false and the setter does nothing.
		/// </summary>
		public bool ShowMyAccountIndicator
		{
			get
			{
				if (MainPage is CustomFreshTabbedFONavigationContainer tabbedNavigation)
				{
					return GetMyAccountIndicator(tabbedNavigation.RootPage);
				}

				return false;
			}
			set
			{
				if (MainPage is CustomFreshTabbedFONavigationContainer tabbedNavigation)
				{
					SetMyAccountIndicator(tabbedNavigation.RootPage, value);
				}
			}
		}

		public App()
		{
			// Makes the Android window resize when the soft keyboard opens; this platform-specific
			// setting has no effect elsewhere.
			Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
			
			// Computed once from StatusBarHeight, so later changes to StatusBarHeight do not
			// update it.
			DefaultTopPadding = new Thickness(0, StatusBarHeight, 0, 0);

			AddResources();

			InitializeComponent();

			DLToolkit.Forms.Controls.FlowListView.Init();

			ElviniaViewModelMapper.Initialize();

			// Read after InitializeComponent because the colour comes from the XAML resources; the
			// indexer throws if the key is absent.
			MainRedColor = (Color)Resources["MainRedColor"];

			AccountService = ServiceFactory.Instance.Resolve<IAccountService>();

			AccountService.SessionExpired += OnUserSessionExpired;

			var isFirstRun = AccountService.IsFirstRun;

			// On the first run, stored settings are cleared and the flag is flipped so this
			// happens once; on later runs, any order left over from an earlier session is
			// cancelled instead.
			if (isFirstRun)
			{
				AccountService.ClearSettings();
				AccountService.IsFirstRun = false;
			}
			else
			{
				ServiceFactory.Instance.Resolve<IOrderService>().TryCancelCurrentOrder();
			}

			var localizationService = ServiceFactory.Instance.Resolve<ILocalizationService>();

			// The language selector appears only on a first run where a language can be chosen; in
			// that case the tabs and filters are not built here.
			if (isFirstRun && localizationService.CanSelectLanguage)
			{
				MainPage = FreshPageModelResolver.ResolvePageModel<LanguageSelectorViewModel>(true);
			}
			else
			{
				ReloadMainTabbedPage();
			}

			CrossPushNotification.Current.OnNotificationOpened += OnNotificationOpened;
		}

		internal void ForceFiltersReload()
		{
			SimpleFiltersViewModel.EnqueueUpdate();
			SimpleFiltersViewModel.StartReloading();
		}

		/// <summary>
		/// Shows the alert, waits for it to close, then signs out and unwinds navigation. The
		/// sender is cast to IAccountService.
		/// </summary>
		private async void OnUserSessionExpired(object sender, EventArgs e)
		{
			IAccountService service = (IAccountService)sender;
			await UserDialogs.Instance.AlertAsync(StringResources.Common_SessionExpiredMessage, StringResources.Common_ErrorTitle);
			await service.SignOut();

			await ResetNavigationStack();
		}

		protected override void OnAppLinkRequestReceived(Uri uri)
		{
			base.OnAppLinkRequestReceived(uri);

			ServiceFactory.Instance.Resolve<DeepLinkService>().ProcessLink(uri);
		}

		protected override void OnStart()
		{
		}

		/// <summary>
		/// Marks the app as backgrounded for OnResume. On iOS it walks from MainPage through each
		/// nested current page and sends Disappearing to each one, stopping when GetActiveChild
		/// returns null.
		/// </summary>
		protected override void OnSleep()
		{
			_isInBackgroundMode = true;

			if (Device.RuntimePlatform == Device.iOS)
			{
				Page currentPage = MainPage;
				while (currentPage != null)
				{
					currentPage.SendDisappearing();
					currentPage = GetActiveChild(currentPage);
				}
			}
		}

		protected override void OnResume()
		{
			// The user refresh runs only after a preceding OnSleep, not on a resume with no sleep
			// before it.
			if (_isInBackgroundMode)
			{
				_isInBackgroundMode = false;
				AccountService.RefreshUserIfNeeded();
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				Page currentPage = MainPage;
				while (currentPage != null)
				{
					currentPage.SendAppearing();
					currentPage = GetActiveChild(currentPage);
				}
			}
		}

		/// <summary>
		/// Returns the visible child of navigation, tabbed and carousel pages; any other page type
		/// returns null and ends the iOS page walk.
		/// </summary>
		private Page GetActiveChild(Page page)
		{
			if (page is NavigationPage navigationPage)
			{
				return navigationPage.CurrentPage;
			}
			if (page is TabbedPage tabbedPage)
			{
				return tabbedPage.CurrentPage;
			}
			if (page is CarouselPage carouselPage)
			{
				return carouselPage.CurrentPage;
			}
			return null;
		}

		private void InitMainTabbedPage(bool isLoggedIn)
		{
			var tabbedNavigation = new CustomFreshTabbedFONavigationContainer(string.Empty);

			tabbedNavigation.AddTab<MoviesViewModel>(null, "ic_tapbar_movies.png");
			tabbedNavigation.AddTab<CinemasViewModel>(null, "ic_tapbar_cinemas.png");
			tabbedNavigation.AddTab<SearchViewModel>(null, "ic_tapbar_search.png");
			tabbedNavigation.AddTab<EventsViewModel>(null, "ic_tapbar_events.png");

			AddMyAccountTab(tabbedNavigation, isLoggedIn);

			// Appearing and Disappearing of the first tabbed page switch the account view model's
			// auto update on and off.
			tabbedNavigation.FirstTabbedPage.Disappearing += OnMainPageDisappearing;
			tabbedNavigation.FirstTabbedPage.Appearing += OnMainPageAppearing;

			MainPage = tabbedNavigation;

			// Called after MainPage is assigned.
			AccountService.PreloadData();
		}

		private void OnMainPageAppearing(object sender, EventArgs e)
		{
			ConfigureAutoUpdationMyAccount(true);
		}

		private void OnMainPageDisappearing(object sender, EventArgs e)
		{
			ConfigureAutoUpdationMyAccount(false);
		}

		/// <summary>
		/// Navigates from the page model of the visible page, or from the selected child if that
		/// page is itself a TabbedPage. A missing "subject" leaves data null. A missing "type"
		/// stays General, which matches no case, so nothing opens. Nothing happens unless MainPage
		/// is the tab container.
		/// </summary>
		private async void OnNotificationOpened(object source, PushNotificationResponseEventArgs e)
		{
			if (MainPage is CustomFreshTabbedFONavigationContainer tabbedNavigation)
			{
				FreshMvvm.FreshBasePageModel currentPageModel;
				var topPage = tabbedNavigation.CurrentPage;
				if (topPage is TabbedPage tabbed)
				{
					currentPageModel = tabbed.CurrentPage.GetModel();
				}
				else
				{
					currentPageModel = topPage.GetModel();
				}

				PushNotificationDetailsViewModel data = null;
				if (e.Data.TryGetValue("subject", out var subject))
				{
					data = new PushNotificationDetailsViewModel()
					{
						Id = subject.ToString(),
					};
				}

				var type = PushNotificationType.General;
				if (e.Data.TryGetValue("type", out var jsonType))
				{
					type = PushNotificationTypeHelper.ToPushNotificationType((string)jsonType);
				}

				switch (type)
				{
					case PushNotificationType.MovieDetails:
						await currentPageModel.CoreMethods.PushPageModelWithNewNavigation<MovieDetailsViewModel>(data, false);
						break;

					case PushNotificationType.CinemaDetails:
						await currentPageModel.CoreMethods.PushPageModelWithNewNavigation<CinemaDetailsViewModel>(data, false);
						break;

					case PushNotificationType.EventDetails:
						await currentPageModel.CoreMethods.PushPageModelWithNewNavigation<EventDetailsViewModel>(data, false);
						break;
				}
			}
		}

		/// <summary>
		/// Pops modals without animation, then pops the navigation stack down to its root page; it
		/// does nothing unless MainPage is the tab container.
		/// </summary>
		public async System.Threading.Tasks.Task ResetNavigationStack()
		{
			if (MainPage is CustomFreshTabbedFONavigationContainer)
			{
				var service = ServiceFactory.Instance.Resolve<NavigationService>();

				while (MainPage.Navigation.ModalStack.Count > 0)
				{
					// Popping modals stops once the login view model is current, so an open login
					// screen stays visible.
					if (service.CurrentViewModel is LoginViewModel)
						break;

					await MainPage.Navigation.PopModalAsync(false);
				}

				while (MainPage.Navigation.NavigationStack.Count > 1)
				{
					await MainPage.Navigation.PopAsync(false);
				}
			}
		}

		public void ReloadMainTabbedPage()
		{
			InitFilters();
			InitMainTabbedPage(AccountService.IsLoggedIn);
		}

		/// <summary>
		/// Marks every page view model that implements INeedsReloadViewModel for reload, reloads
		/// filters, then rebuilds the account tab for the new login state. If the first tabbed page
		/// is current, auto update is re-enabled for a logged-in user and the Movies tab is
		/// selected.
		/// </summary>
		public async System.Threading.Tasks.Task ResetMainTabbedPage(bool isLoggedIn)
		{
			if (MainPage is CustomFreshTabbedFONavigationContainer tabbedNavigation)
			{
				// Union removes pages that appear in both collections.
				var pages = tabbedNavigation.TabbedPages.Union(tabbedNavigation.Pages);
				SetPagesNeedsReload(pages.Select(i => i.BindingContext).OfType<INeedsReloadViewModel>());
				ForceFiltersReload();

				// Turned off while the old account tab still exists, so its view model is found
				// and stopped before removal.
				ConfigureAutoUpdationMyAccount(false);

				tabbedNavigation.RemoveTabAt(UserAccountTabIndex);
				AddMyAccountTab(tabbedNavigation, isLoggedIn);

				if (tabbedNavigation.CurrentPage == tabbedNavigation.FirstTabbedPage)
				{
					if (isLoggedIn)
					{
						ConfigureAutoUpdationMyAccount(true);
					}

					await tabbedNavigation.SwitchSelectedRootPageModel<MoviesViewModel>();
				}
			}
		}

		/// <summary>
		/// A logged-in user gets the account tab; otherwise the same slot opens login modally, and
		/// the indicator is cleared.
		/// </summary>
		private void AddMyAccountTab(CustomFreshTabbedFONavigationContainer tabbedNavigation, bool isLoggedIn)
		{
			if (isLoggedIn)
			{
				tabbedNavigation.AddTab<MyAccountViewModel>(null, "ic_tapbar_profile.png");
			}
			else
			{
				tabbedNavigation.AddModalTab<LoginViewModel>(null, "ic_tapbar_profile.png");
			}

			if (isLoggedIn == false)
			{
				ShowMyAccountIndicator = false;
			}
		}

		/// <summary>
		/// Returns the first MyAccountViewModel among the tab binding contexts, or null when the
		/// account slot holds the login tab or MainPage is not the container.
		/// </summary>
		private MyAccountViewModel GetActualMyAccountViewModel()
		{
			if (!(MainPage is CustomFreshTabbedFONavigationContainer tabbedNavigation))
			{
				return null;
			}

			return tabbedNavigation.TabbedPages.Select(p => p.BindingContext).OfType<MyAccountViewModel>().FirstOrDefault();
		}

		private void ConfigureAutoUpdationMyAccount(bool isEnabled)
		{
			var myAccountViewModel = GetActualMyAccountViewModel();
			if (myAccountViewModel == null)
			{
				return;
			}

			if (isEnabled)
			{
				myAccountViewModel.TurnAutoUpdateOn();
			}
			else
			{
				myAccountViewModel.TurnAutoUpdateOff();
			}
		}

		/// <summary>
		/// Restores the stored location into a fresh filters instance and persists its Location to
		/// Settings each time SelectedLocation changes.
		/// </summary>
		private void InitFilters()
		{
			SimpleFiltersViewModel = new SimpleFiltersViewModel(AccountService, true, true, true, true, true);

			SimpleFiltersViewModel.SetStoredLocation(Settings.SelectedLocation);

			SimpleFiltersViewModel.PropertyChanged += (sender, args) =>
			{
				if (args.PropertyName == nameof(SimpleFiltersViewModel.SelectedLocation))
				{
					Settings.SelectedLocation = SimpleFiltersViewModel.Location;
				}
			};
		}

		private void AddResources()
		{
			if (Resources == null)
			{
				Resources = new ResourceDictionary();
			}

			// Example: with DeviceWidth 768 and DeviceHeight 1024, the width is 768 × 0.833 =
			// 639.744 and the margin is 639.744 − 1024 = −384.256, applied as horizontal padding.
			var tabletContainerMaxWidth = DeviceWidth * TabletContainerMaxWidthMultipier;
			var tabletNegativeCollectionMargin = tabletContainerMaxWidth - Math.Max(DeviceWidth, DeviceHeight);

			Thickness tabletNegativeContainerPadding = new Thickness(tabletNegativeCollectionMargin, 0);

			Resources.Add(TabletContainerWidthKey, tabletContainerMaxWidth);
			
			// Resolves to −1 on non-tablet idioms and to the tablet container width on tablets.
			OnIdiom<double> value = new OnIdiom<double>() { Default = -1, Tablet = tabletContainerMaxWidth };

			Resources.Add(AdaptivePageWidthKey, value);
			Resources.Add(TabletNegativeContainerPaddingKey, tabletNegativeContainerPadding);

			// Only the bottom inset of SafeAreaPadding is used, captured at construction.
			var safeAreaBottomPadding = new Thickness(0,0,0, SafeAreaPadding.Bottom);

			Resources.Add("SafeAreaBottomPadding", safeAreaBottomPadding);
		}

		/// <summary>
		/// Accepts null and sets NeedsReload on each view model given.
		/// </summary>
		private static void SetPagesNeedsReload(IEnumerable<INeedsReloadViewModel> viewModels)
		{
			viewModels?.ForEach(i => i.NeedsReload = true);
		}
	}
}
