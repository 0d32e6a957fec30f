/*
 * Code-behind for a notifications page bound to a NotificationsViewModel: the back button runs the
 * view model's GoBackCommand, and a DeletionStarted event scrolls the list to its first item.
 */
using System;
using System.Linq;
using BaseTools.Core.Utility;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ((NotificationsViewModel)BindingContext).GoBackCommand.InvokeSafe();
            // Returning true marks the press handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is NotificationsViewModel vm)
            {
                vm.DeletionStarted += OnDeletionStarted;
            }
        }

        private void OnDeletionStarted(object sender, EventArgs e)
        {
            // Jumps to the first item without animation.
            listView.ScrollTo(listView.ItemsSource.Cast<object>().FirstOrDefault(), ScrollToPosition.MakeVisible,
                false);
        }
    }
}
