/*
 * Scrolls the genre list to its last item when saving becomes possible while the user is near the
 * end of the list. List visibility events keep a flag recording that position, and the view
 * model's save-state event reads it.
 */
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views
{
	public partial class FavoriteGenresPage : ContentPage
	{
		private bool _needScrollToLastItem;

		public FavoriteGenresPage()
		{
			InitializeComponent();
		}

		public FavoriteGenresViewModel ViewModel => (FavoriteGenresViewModel)BindingContext;

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Subscribed here and removed in OnDisappearing, so a page that is not showing gets
			// none of these events.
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

		private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			// With 10 items, index 8 or 9 appearing sets the flag.
			if (ViewModel.Items.IndexOf((FavoriteGenresItemViewModel)e.Item) >= ViewModel.Items.Count - 2)
			{
				_needScrollToLastItem = true;
			}
		}

		private void OnItemDisappearing(object sender, ItemVisibilityEventArgs e)
		{
			// With 10 items, only index 7 scrolling away clears it.
			if (ViewModel.Items.IndexOf((FavoriteGenresItemViewModel)e.Item) == ViewModel.Items.Count - 3)
			{
				_needScrollToLastItem = false;
			}
		}

		private async void OnCanSaveChanged(object sender, bool canSave)
		{
			if (canSave && _needScrollToLastItem)
			{
				await Task.Delay(100);
				listView.ScrollTo(ViewModel.Items.Last(), ScrollToPosition.Center, true);
			}
		}
	}
}
