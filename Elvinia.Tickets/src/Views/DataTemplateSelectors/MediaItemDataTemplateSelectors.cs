/*
 * Selectors that pick the view for each item of a media carousel. The base builds a tappable image
 * bound to the item's Url, and each subclass picks its own template for one special item type and
 * falls back to that image otherwise. Tapping any of these views runs the item's Command with the
 * item itself as the parameter.
 */
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.DataTemplateSelectors
{
    /// <summary>
    /// Media carousel items: an image item shows its Url filling the view and runs its Command,
    /// with the item, on tap.
    /// </summary>
    public abstract class MediaItemDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The factory runs for every realized item, so each item gets its own image and tap
        /// recognizer.
        /// </summary>
        public DataTemplate ImageTemplate { get; } = new DataTemplate(() => WithTap(CreateImage()));

        /// <summary>
        /// The cinema selector inherits this unchanged, so all its items use the plain image.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => ImageTemplate;

        protected static ExtendedCachedImage CreateImage()
        {
            var image = new ExtendedCachedImage { Aspect = Aspect.AspectFill };
            image.SetBinding(ExtendedCachedImage.ImageSourceProperty, nameof(IMediaItemViewModel.Url));
            return image;
        }

        /// <summary>
        /// Adds the recognizer to the given view and returns that same view, so it can wrap a
        /// composed layout as well as a single image.
        /// </summary>
        protected static View WithTap(View view)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(IMediaItemViewModel.Command));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            view.GestureRecognizers.Add(tap);
            return view;
        }
    }

    /// <summary>
    /// Cinema pictures.
    /// </summary>
    public class CinemaMediaItemDataTemplateSelector : MediaItemDataTemplateSelector
    {
    }

    /// <summary>
    /// Trailers (the keyframe with a play mark, MovieTrailerItemViewCell) and movie pictures.
    /// </summary>
    public class MovieMediaItemDataTemplateSelector : MediaItemDataTemplateSelector
    {
        public DataTemplate TrailerTemplate { get; } = new DataTemplate(typeof(MovieTrailerItemViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Trailer items use the cell type directly; every other item, including null, gets the
            // plain image.
            return item is MovieTrailerItemViewModel ? TrailerTemplate : ImageTemplate;
        }
    }

    /// <summary>
    /// The event's main picture with its title and dates over it, and further event pictures.
    /// </summary>
    public class EventMediaItemDataTemplateSelector : MediaItemDataTemplateSelector
    {
        public DataTemplate MainImageTemplate { get; } = new DataTemplate(CreateMainImage);

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is EventMainImageItemViewModel ? MainImageTemplate : ImageTemplate;
        }

        /// <summary>
        /// Returns object because the DataTemplate constructor takes a parameterless factory of
        /// object. Later Grid children draw over earlier ones, so the caption, aligned to the
        /// bottom, overlays the image, and the tap covers both.
        /// </summary>
        private static object CreateMainImage()
        {
            var title = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, nameof(EventMainImageItemViewModel.EventTitle));
            title.SetDynamicResource(Label.FontFamilyProperty, "MainFontBold");
            title.SetDynamicResource(Label.FontSizeProperty, "VeryHugeFontSize");

            var dates = new Label();
            dates.SetBinding(Label.TextProperty, nameof(EventMainImageItemViewModel.Dates));
            dates.SetDynamicResource(Label.FontSizeProperty, "SmallerFontSize");

            var caption = new StackLayout { Padding = new Thickness(16, 8), Spacing = 2, VerticalOptions = LayoutOptions.End, Children = { title, dates } };
            caption.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkOverlayColor");

            return WithTap(new Grid { Children = { CreateImage(), caption } });
        }
    }
}
