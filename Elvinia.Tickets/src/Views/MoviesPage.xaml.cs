/*
 * Code-behind for the movies page. When a MoviesViewModel becomes the binding context, it assigns
 * the view model's filter commands to four pickers. It also makes each of three picker popups
 * scroll to the last item of its collection whenever that collection changes. On Android tablets
 * it also re-measures the layout of a newly selected tab.
 */
using System.Linq;
using System.Windows.Input;
using Elvinia.Tickets.Extensions;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Views.ViewCells;
using FFImageLoading.Forms;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoviesPage : ContentPage
	{
		public MoviesPage()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A null binding context casts to null and skips the subscriptions.
			var viewModel = (MoviesViewModel) BindingContext;

			if (viewModel != null)
			{
				viewModel.Filters.Dates.DateItems.CollectionChanged += (sender, args) =>
				{
					// Taking the last item keeps the newest entry visible. A cleared collection
					// yields null, so no scroll is attempted.
					var lastItem = viewModel.Filters.Dates.DateItems.LastOrDefault();

					if (lastItem != null)
					{
						DatePicker.PopupListView.ScrollTo(lastItem, ScrollToPosition.MakeVisible, true);
					}
				};
				
				viewModel.Filters.TopMovieDates.DateItems.CollectionChanged += (sender, args) =>
				{
					var lastItem = viewModel.Filters.TopMovieDates.DateItems.LastOrDefault();

					if (lastItem != null)
					{
						TopMoviesDatePicker.PopupListView.ScrollTo(lastItem, ScrollToPosition.MakeVisible, true);
					}
				};

				viewModel.Filters.MovieMonthItems.CollectionChanged += (sender, args) =>
				{
					var lastItem = viewModel.Filters.MovieMonthItems.LastOrDefault();

					if (lastItem != null)
					{
						MonthPicker.PopupListView.ScrollTo(lastItem, ScrollToPosition.MakeVisible, true);
					}
				};

				// This handler is subscribed only on Android tablets.
				if (Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Tablet)
				{
					viewModel.SelectedTabChanged += OnSelectedTabChanged;
				}
			}

			// With no view model, the null-conditional access sets each picker's command to null.
			LocationPicker.Command = viewModel?.LocationFilterChangedCommand;
			DatePicker.Command = viewModel?.DateFilterChangedCommand;
			TopMoviesDatePicker.Command = viewModel?.TopDateFilterChangedCommand;
			MonthPicker.Command = viewModel?.MonthFilterChangedCommand;
		}

		private void OnSelectedTabChanged(object sender, int index)
		{
			var children = TabsRepeater?.ItemsLayout?.Children;

			// Returns before indexing when the repeater has no tab children laid out yet.
			if (children == null || children.Count == 0)
			{
				return;
			}

			(children[index] as Layout)?.InvalidateMeasureNonVirtual(InvalidationTrigger.RendererReady);
		}
	}
}
