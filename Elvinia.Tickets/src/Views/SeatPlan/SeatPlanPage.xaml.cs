/*
 * Code-behind for the seat plan page, driving a slide-up bottom menu whose expanded flag lives in
 * the bound SeatPlanViewModel. The flag and the menu's translation, arrow rotation and overlay
 * opacity must change together. Taps animate the menu, and the view model's SeatsReset event snaps
 * it shut. Hardware back and back-swipe go to the view model.
 */
using System;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace Elvinia.Tickets.Views.SeatPlan
{
    public partial class SeatPlanPage : ContentPage, IPageBackswipe
    {
        // Constants
        const int MenuAnimatinLength = 200;

        // Public methods
        public SeatPlanPage()
        {
            InitializeComponent();
        }

        // Protected methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Each new view model is subscribed, so a seat reset can collapse the menu.
            if (this.ViewModel != null)
            {
                this.ViewModel.SeatsReset += this.OnSeatsReset;
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The spacer is resized whenever the insets change, not once in the constructor.
                if (propertyName == Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsetsProperty.PropertyName)
                {
                    this.SetSafeAreaOnBottomMenuContainer();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Redraws the seat plan each time the page is shown.
            this.SeatPlanContainer?.InvalidateSeatPlan();
        }

        protected override bool OnBackButtonPressed()
        {
            this.ViewModel?.GoBack(false);
            // Returning true suppresses the platform's default pop.
            return true;
        }

        // Eventhandlers

        internal void BottomMenuTapped(object sender, EventArgs e)
        {
            // Taps are ignored while busy or when no seats are selected.
            if (
                this.ViewModel != null && this.ViewModel.IsBusy == false && this.ViewModel.IsSeatsSelected == true
            )
            {
                if (this.ViewModel.IsBottomMenuExpanded == true)
                {
                    this.BottomMenu.TranslateTo(0, 0, SeatPlanPage.MenuAnimatinLength, Easing.CubicIn);
                    this.BottomMenuArrow.RotateTo(0, SeatPlanPage.MenuAnimatinLength);
                    this.BackgroundOverlay.FadeTo(0, SeatPlanPage.MenuAnimatinLength);
                }
                else
                {
                    // Negative Y lifts the menu by the ticket list's height, e.g. a 240-unit list
                    // moves it to -240.
                    this.BottomMenu.TranslateTo(0, -this.BottomTicketCollection.Height, SeatPlanPage.MenuAnimatinLength, Easing.CubicOut);
                    this.BottomMenuArrow.RotateTo(-180, SeatPlanPage.MenuAnimatinLength);
                    this.BackgroundOverlay.FadeTo(1, SeatPlanPage.MenuAnimatinLength);
                }
                // The animations aren't awaited, so the flag flips at once to the target state.
                this.ViewModel.IsBottomMenuExpanded = !this.ViewModel.IsBottomMenuExpanded;
            }
        }

        void OnSeatsReset(object sender, EventArgs e)
        {
            // End values are set without animation, and the flip here always yields false.
            if (this.ViewModel?.IsBottomMenuExpanded == true)
            {
                this.BottomMenu.TranslationY = 0;
                this.BottomMenuArrow.Rotation = 0;
                this.BackgroundOverlay.Opacity = 0;
                this.ViewModel.IsBottomMenuExpanded = !this.ViewModel.IsBottomMenuExpanded;
            }
        }

        void SetSafeAreaOnBottomMenuContainer()
        {
            Thickness safeAreaSize = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
            // An inset of 34 gives a 34-unit spacer.
            this.BottomSafeAreaContainer.HeightRequest = safeAreaSize.Bottom;
        }

        SeatPlanViewModel ViewModel
        {
            // A binding context of another type throws InvalidCastException.
            get { return (SeatPlanViewModel)this.BindingContext; }
        }

        public bool GetIsBackswipeEnabled()
        {
            return true;
        }

        public void OnBackswipeFinished()
        {
            this.ViewModel?.HandleBackNavigation();
        }
    }
}
