/*
 * Holds one cinema's favorite flag for binding. It combines a confirmed value with a temporary
 * override that is set while a save request runs. Update pushes confirmed values in, either from
 * the tracker or from loaded cinema data. The command flips the displayed value at once, sends it
 * to the cinemas service, and then drops the override so the confirmed value shows again. A login
 * change resets availability and drops any pending override.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Helpers;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class CinemaFavoriteStatus : BaseTools.Core.Common.ObservableObject
    {
        #region Services

        private readonly IAccountService AccountService;
        private readonly ICinemasService CinemasService;
        private readonly IElviniaAnalyticsService AnalyticsService;

        #endregion

        #region Fields

        private readonly string _id;
        private readonly ViewModels.Common.ParallelRequestManager _requestDispatcher;
        private bool _isFavoriteAvailable;
        private string _name;
        public string _addressLine;
        private bool? _customIsFavorite;
        private bool _actualIsFavorite;

        #endregion

        /// <summary>
        /// Without services the instance cannot save anything, so its command's can-execute check
        /// always returns false.
        /// </summary>
        public CinemaFavoriteStatus()
        {
            FavoriteCommand = new ActionCommand(ChangeFavoriteStatus, () => false);
        }

        public CinemaFavoriteStatus(
            IAccountService accountService,
            ICinemasService cinemasService,
            IElviniaAnalyticsService analyticsService,
            string cinemaId)
        {
            _id = cinemaId;

            AccountService = accountService;
            CinemasService = cinemasService;
            AnalyticsService = analyticsService;

            // Only a logged-in user can toggle favorites, and OnAuthStatusChanged keeps this
            // starting value in step with the login state.
            IsFavoriteAvailable = AccountService.IsLoggedIn;

            AccountService.AuthenticatedStatusChanged += OnAuthStatusChanged;

            FavoriteCommand = new ActionCommand(ChangeFavoriteStatus) { ShouldLockWhileExecuting = false };

            // Each save takes a token from this dispatcher, and only a token that still reports
            // IsRequestActual may clear the override afterwards.
            _requestDispatcher = new ViewModels.Common.ParallelRequestManager();
        }

        #region Properties

        public ICommand FavoriteCommand { get; private set; }

        public bool IsFavoriteAvailable
        {
            get { return _isFavoriteAvailable; }
            private set { SetProperty(ref _isFavoriteAvailable, value); }
        }

        private void OnAuthStatusChanged(object sender, EventArgs e)
        {
            IsFavoriteAvailable = AccountService.IsLoggedIn;
            // Dropping the override makes IsFavorite fall back to the confirmed value, so a flip
            // made under the previous login state stops showing.
            CustomIsFavorite = null;
        }

        public string Name
        {
            get { return _name; }
            private set { SetProperty(ref _name, value); }
        }

        public string AddressLine
        {
            get { return _addressLine; }
            set { SetProperty(ref _addressLine, value, nameof(AddressLine)); }
        }

        /// <summary>
        /// This is the override shown while a save is pending, and null means no override. Both
        /// this setter and ActualIsFavorite's raise IsFavorite only when their own value actually
        /// changed.
        /// </summary>
        private bool? CustomIsFavorite
        {
            get { return _customIsFavorite; }
            set
            {
                if (SetProperty(ref _customIsFavorite, value))
                {
                    OnPropertyChanged(nameof(IsFavorite));
                }
            }
        }

        private bool ActualIsFavorite
        {
            get { return _actualIsFavorite; }
            set
            {
                if (SetProperty(ref _actualIsFavorite, value))
                {
                    OnPropertyChanged(nameof(IsFavorite));
                }
            }
        }

        /// <summary>
        /// Example: with the confirmed value false and the override null, this returns false. After
        /// a tap the override is true, so it reads true until the override is cleared.
        /// </summary>
        public bool IsFavorite
        {
            get
            {
                if (_customIsFavorite.HasValue)
                {
                    return _customIsFavorite.Value;
                }
                else
                {
                    return _actualIsFavorite;
                }
            }
            set
            {
            }
        }

        #endregion

        #region Methods
        
        public void Update(bool isFavorite)
        {
            ActualIsFavorite = isFavorite;
        }

        /// <summary>
        /// A null cinema is ignored, leaving the name, address and flag unchanged.
        /// </summary>
        public void Update(FavoriteCinema cinema)
        {
            if (cinema == null)
            {
                return;
            }

            ActualIsFavorite = cinema.IsFavorite;
            Name = cinema.Name;
            AddressLine = Functions.ToCommaString(cinema.Address1, cinema.Address2);
        }

        private async Task ChangeFavoriteStatus()
        {
            // The event is logged with the value from before the flip.
            AnalyticsService.FirebaseAnalytics.LogCinemaFavoriteStatusChangedEvent(Name, IsFavorite);
            // This flip is optimistic: the display changes before the service answers, and
            // IsFavorite now returns the new value.
            CustomIsFavorite = !IsFavorite;

            var requestToken = _requestDispatcher.StartRequest();
            try
            {
                // IsFavorite here is the override just set, so the service receives the requested
                // state.
                await CinemasService.SaveFavoriteCinema(_id, IsFavorite);

                // Filters are reloaded only after a successful save, because a failure jumps past
                // this into the empty catch.
                AccountService.ForceFiltersReload();
            }
            catch
            {
            }

            // The override is cleared after success and failure alike. A failed save therefore
            // reverts the display to the confirmed value, unless Update changed that value in the
            // meantime.
            if (requestToken.IsRequestActual)
            {
                CustomIsFavorite = null;
            }
        }

        #endregion
    }
}
