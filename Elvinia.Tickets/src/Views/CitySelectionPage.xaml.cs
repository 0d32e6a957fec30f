/*
 * Keeps track of whether the city list's last item is on screen and, when the view model reports
 * that saving became possible, scrolls that last item into view. Visibility handlers set or clear
 * a shared flag, and the save-state handler reads it. All three handlers are attached when the
 * page appears and detached when it disappears.
 */
using System;
using System.Linq;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CitySelectionPage
    {
        /// <summary>
        /// Direct cast of the binding context, so a context of another type throws rather than
        /// giving null.
        /// </summary>
        public CitySelectionViewModel ViewModel
        {
            get { return (CitySelectionViewModel)BindingContext; }
        }

        /// <summary>
        /// True while the last item of Items is visible in the list.
        /// </summary>
        bool _needScrollToLastItem;

        public CitySelectionPage ()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removals in OnDisappearing, so repeated appearances never attach
            // duplicate handlers.
            cityListView.ItemAppearing += OnItemAppearing;
            cityListView.ItemDisappearing += OnItemDisappearing;
            Console.WriteLine($"{ViewModel.Items.Count}");
            ViewModel.CanSaveChanged += OnCanSaveChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            cityListView.ItemAppearing -= OnItemAppearing;
            cityListView.ItemDisappearing -= OnItemDisappearing;
            ViewModel.CanSaveChanged -= OnCanSaveChanged;
        }

        private void OnItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            var index = ViewModel.Items.IndexOf((CityItemViewModel)e.Item);
            var count = ViewModel.Items.Count;
            Console.WriteLine($"{count}");
            // With five items, only index 4 sets the flag. An item missing from Items gives -1 and
            // leaves it unchanged.
            if (index >= ViewModel.Items.Count - 1)
            {
                _needScrollToLastItem = true;
            }
        }

        private void OnItemDisappearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            if (ViewModel.Items.IndexOf((CityItemViewModel)e.Item) ==
                ViewModel.Items.Count - 1)
            {
                _needScrollToLastItem = false;
            }
        }

        private async void OnCanSaveChanged(object sender, bool canSave)
        {
            if (canSave && _needScrollToLastItem)
            {
                await System.Threading.Tasks.Task.Delay(100);
                // Last throws if Items is empty.
                cityListView.ScrollTo(ViewModel.Items.Last(), ScrollToPosition.MakeVisible, animated: true);
            }
        }
    }
}
