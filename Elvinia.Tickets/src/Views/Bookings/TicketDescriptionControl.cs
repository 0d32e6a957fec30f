/*
 * Builds a ticket description from bindings to BindingContext paths, so the control shows nothing
 * until a view model is set. The movie and cinema labels stack above a wrapping FlexLayout of
 * caption/value pairs, with technologies last. UpdateLayout decides from IsTabletCompatible and
 * the device idiom whether those pairs get their natural width in one row or half the width each.
 * It reruns whenever IsTabletCompatible changes.
 */
using BaseTools.XamarinForms.UI.Converters;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Bookings
{
    /// <summary>
    /// A ticket's description (TicketDescriptionViewModel): movie, cinema, date and time, hall, row,
    /// seats and technologies. On a tablet the captioned values stand in one row while
    /// IsTabletCompatible is set (the default), otherwise they wrap two to a row.
    /// </summary>
    public class TicketDescriptionControl : StackLayout
    {
        /// <summary>
        /// Defaults to true, so tablets get the one-row layout unless a page turns it off.
        /// </summary>
        public static readonly BindableProperty IsTabletCompatibleProperty = BindableProperty.Create(nameof(IsTabletCompatible), typeof(bool), typeof(TicketDescriptionControl), true,
            propertyChanged: (bindable, oldValue, newValue) => ((TicketDescriptionControl)bindable).UpdateLayout());

        /// <summary>
        /// Wrapping is what lets pairs with a 50% basis fall into two columns.
        /// </summary>
        private readonly FlexLayout _values = new FlexLayout { Wrap = FlexWrap.Wrap };

        public TicketDescriptionControl()
        {
            Padding = new Thickness(16, 0);
            Spacing = 4;

            var movie = CreateLabel("Booking.MovieName", "HeaderFontSize", "MainFontBold");
            // Overrides the tail truncation CreateLabel sets, so long titles wrap instead of being
            // cut.
            movie.LineBreakMode = LineBreakMode.WordWrap;
            var cinema = CreateLabel("Booking.CinemaName", "HugeFontSize", "MainFont");
            cinema.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            var technologies = CreateLabel("Technologies", "SmallerFontSize", "MainFont");
            technologies.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");

            // The caption falls back to the fixed hall text both when the path cannot be resolved
            // and when HallDescription is null.
            var hallCaption = new Binding("HallName.HallDescription") { FallbackValue = StringResources.TicketDetails_HallLabel, TargetNullValue = StringResources.TicketDetails_HallLabel };
            var hall = CreateValue(hallCaption, "HallName.HallName");
            // Visibility of the whole hall pair follows HallName.HallName through
            // HasValueConverter.
            hall.SetBinding(IsVisibleProperty, "HallName.HallName", converter: new HasValueConverter());

            // A binding with a Source and no path yields the source itself, so these captions are
            // fixed strings. Date and time both read SessionStartDate, split by the short date and
            // short time formats.
            _values.Children.Add(CreateValue(new Binding { Source = StringResources.TicketSharingTemplate_Date }, "Booking.SessionStartDate", "{0:d}"));
            _values.Children.Add(CreateValue(new Binding { Source = StringResources.TicketSharingTemplate_Time }, "Booking.SessionStartDate", "{0:t}"));
            _values.Children.Add(hall);
            _values.Children.Add(CreateValue(new Binding { Source = StringResources.SeatsRange_Row }, "SeatRow"));
            // Unlike the other fixed captions, the seats caption comes from the view model.
            _values.Children.Add(CreateValue(new Binding("SeatsRangeCaption"), "SeatsRange"));

            Children.Add(movie);
            Children.Add(cinema);
            Children.Add(_values);
            Children.Add(technologies);
            // Needed because the default true does not raise propertyChanged, so the basis and
            // margins are otherwise never applied.
            UpdateLayout();
        }

        public bool IsTabletCompatible
        {
            get => (bool)GetValue(IsTabletCompatibleProperty);
            set => SetValue(IsTabletCompatibleProperty, value);
        }

        private void UpdateLayout()
        {
            // Both conditions are needed: on a phone the flag has no effect.
            var isWide = IsTabletCompatible && Device.Idiom == TargetIdiom.Tablet;
            foreach (var value in _values.Children)
            {
                // FlexBasis(0.5f, true) is a relative basis of half the line, giving two pairs per
                // row; Auto lets pairs take their natural width and the 24 right margin separates
                // them in one row.
                FlexLayout.SetBasis(value, isWide ? FlexBasis.Auto : new FlexBasis(0.5f, true));
                value.Margin = new Thickness(0, 4, isWide ? 24 : 0, 4);
            }
        }

        /// <summary>
        /// Returns a caption stacked over its value, with no spacing between them.
        /// </summary>
        private static View CreateValue(BindingBase caption, string path, string stringFormat = null)
        {
            var captionLabel = new Label();
            captionLabel.SetBinding(Label.TextProperty, caption);
            captionLabel.SetDynamicResource(Label.FontSizeProperty, "SmallerFontSize");
            captionLabel.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            return new StackLayout { Spacing = 0, Children = { captionLabel, CreateLabel(path, "LargeFontSize", "MainFontBold", stringFormat) } };
        }

        /// <summary>
        /// Binds Text to a path of the BindingContext; stringFormat is applied by the binding, as
        /// with the "{0:d}" date.
        /// </summary>
        private static Label CreateLabel(string path, string fontSizeKey, string fontFamilyKey, string stringFormat = null)
        {
            var label = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            label.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);
            label.SetDynamicResource(Label.FontSizeProperty, fontSizeKey);
            label.SetDynamicResource(Label.FontFamilyProperty, fontFamilyKey);
            return label;
        }
    }
}
