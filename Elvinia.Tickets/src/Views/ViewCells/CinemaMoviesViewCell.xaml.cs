/*
 * Builds a horizontal strip of movie posters for one cinema item and holds back poster loading
 * until it is needed. Each change of the scroll view's binding context rebuilds the grid: a
 * padding column, one column per movie, and another padding column, with a PostponedImage in each
 * movie column. Only the posters that fit the current width are then released, and the first
 * scroll releases the rest.
 */
using System;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CinemaMoviesViewCell : Frame
	{
		public const double ItemWithMoviesHeight = 210;
		public const double EmptyItemHeight = 87;

		public CinemaMoviesViewCell()
		{
			InitializeComponent();

			MoviesScrollView.BindingContextChanged += OnBindingContextChanged;
			MoviesScrollView.Scrolled += OnMoviesScrollViewDisplayed;
			SizeChanged += OnSizeChanged;
		}

		void OnSizeChanged(object sender, EventArgs e)
		{
			// Before layout the width is zero, so no visible count could be worked out yet.
			if (Width <= 0)
			{
				return;
			}

			LoadVisibleImages();
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			var bindingContext = (CinemasItemViewModel)MoviesScrollView.BindingContext;
			if (bindingContext != null)
			{
				FillMovies(bindingContext);
			}
		}

		void FillMovies(CinemasItemViewModel viewModel)
		{
			MoviesList.Children.Clear();
			MoviesList.ColumnDefinitions.Clear();
			// Removing before adding leaves exactly one subscription and re-arms the handler after
			// an earlier scroll removed it, so a rebuilt strip waits for its own first scroll.
			MoviesScrollView.Scrolled -= OnMoviesScrollViewDisplayed;
			MoviesScrollView.Scrolled += OnMoviesScrollViewDisplayed;

			var movies = viewModel?.Model.Movies;
			var hasMovies = movies != null && movies.Count > 0;
			MoviesScrollView.IsVisible = hasMovies;

			if (hasMovies)
			{
				// Poster width comes from the row height and the aspect ratio; for example, a
				// 150-high row with a ratio of 1.5 gives 100-wide columns.
				var height = MoviesList.RowDefinitions[0].Height.Value;
				var startPadding = Device.Idiom == TargetIdiom.Tablet ? 9 : 0;
				var width = height / App.PosterAspectRatio;

				MoviesList.ColumnDefinitions.Add(new ColumnDefinition { Width = startPadding });

				for (int i = 0; i < movies.Count; i++)
				{
					MoviesList.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
				}

				MoviesList.ColumnDefinitions.Add(new ColumnDefinition { Width = startPadding });

				var blackColor = (Color)Application.Current.Resources["BlackLightColor"];

				for (int i = 0; i < movies.Count; i++)
				{
					var parameters = new MovieDetailsParameters
					{
						Movie = movies[i],
						TopCinemaId = viewModel.Model.Cinema.Id
					};

					// PosterImages is read by the same index as Movies, so it needs at least as
					// many entries.
					var posterUrl = viewModel.PosterImages[i];
					var postponedImage = new PostponedImage
					{
						BackgroundColor = blackColor,
						HeightRequest = height,
						WidthRequest = width,
						PostponedImageSource = string.IsNullOrEmpty(posterUrl) ? null : (ImageSource)posterUrl,
						Command = viewModel.OpenMovieCommand,
						CommandParameter = parameters
					};

					// Column i + 1 skips the leading padding column, which holds no child.
					MoviesList.Children.Add(postponedImage, i + 1, 0);
				}

				LoadVisibleImages();
			}
		}

		void LoadVisibleImages()
		{
			if (Width <= 0)
			{
				return;
			}

			var width = MoviesList.RowDefinitions[0].Height.Value / App.PosterAspectRatio;
			// Each poster is counted with 16 units of spacing, and one spare is added. For
			// example, a width of 360 with 100-wide posters gives Ceiling(360 / 116) + 1 = 5.
			var maxVisibleItems = Math.Ceiling(Width / (width + 16)) + 1;

			for (int i = 0; i < MoviesList.Children.Count && i < maxVisibleItems; i++)
			{
				// Children are only the posters added in FillMovies, so child index i is movie i.
				var item = (PostponedImage)MoviesList.Children[i];
				item.IsLoadingPostponed = false;
			}
		}

		void OnMoviesScrollViewDisplayed(object sender, ScrolledEventArgs e)
		{
			// Unsubscribes so the first scroll loads every remaining poster once; later scrolls of
			// the same strip do nothing.
			MoviesScrollView.Scrolled -= OnMoviesScrollViewDisplayed;

			foreach (var child in MoviesList.Children)
			{
				var item = child as PostponedImage;
				if (item != null)
				{
					item.IsLoadingPostponed = false;
				}
			}
		}
	}
}
