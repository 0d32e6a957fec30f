/*
 * Scrolls the list to its last item when the view model reports that saving became possible, but
 * only if that item was on screen. Item visibility handlers set or clear a flag that the
 * CanSaveChanged handler reads, and all three handlers are attached on appearing and detached on
 * disappearing.
 */
using BaseTools.XamarinForms.UI.Extensions;
using Elvinia.Tickets.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FavoriteCinemasPage : ContentPage
	{
        /// <summary>
        /// Tracks whether the last item is currently shown.
        /// </summary>
        bool _needScrollToLastItem;

        public FavoriteCinemasViewModel ViewModel => (FavoriteCinemasViewModel)BindingContext;

        public FavoriteCinemasPage ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            listView.ItemAppearing += OnItemAppearing;
            listView.ItemDisappearing += OnItemDisappearing;
            ViewModel.CanSaveChanged += OnCanSaveChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            listView.ItemAppearing -= OnItemAppearing;
            listView.ItemDisappearing -= OnItemDisappearing;
            ViewModel.CanSaveChanged -= OnCanSaveChanged;
        }

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // With five items, index 4 meets the bound of 4 and sets the flag.
            if (ViewModel.Items.IndexOf((FavoriteCinemasItemViewModel)e.Item) >= ViewModel.Items.Count - 1)
            {
                _needScrollToLastItem = true;
            }
        }

        void OnItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            // Unlike the appearing check, only an exact match on the last index clears the flag.
            if (ViewModel.Items.IndexOf((FavoriteCinemasItemViewModel)e.Item) == ViewModel.Items.Count - 1)
            {
                _needScrollToLastItem = false;
            }
        }

        async void OnCanSaveChanged(object sender, bool canSave)
        {
            if (canSave && _needScrollToLastItem)
            {
                // Waits 100 ms, then scrolls with animation so the last item ends at the bottom.
                await Task.Delay(100);
                listView.ScrollTo(ViewModel.Items.Last(), ScrollToPosition.End, true);
            }
        }
    }
}
