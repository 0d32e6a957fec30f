/*
 * Builds the filter screen in code as a two-row grid: a scrolling stack of filter rows on top and
 * the apply button below. Every row binds relative to the inherited BindingContext through a
 * filter path such as "Locations". The location and date rows open hidden pickers that are bound
 * to the same path. The technology and version rows send their path to
 * ExtendedFilters.EditFilterCommand. The four bindable properties reach into the already built
 * children (the button and the first row definition), so the constructor must create those before
 * any property can be set.
 */
using System;
using System.Windows.Input;
using BaseTools.XamarinForms.UI.Effects;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Search
{
    /// <summary>
    /// The advanced search filters (SearchFiltersViewModel): location and date rows open their
    /// pickers, technology and version rows open the multiselect filter page, each row showing the
    /// current choice; the apply button below runs ApplyFiltersCommand. MainContentRowHeight sizes
    /// the filter rows (the rest of the height by default), ButtonWidth and
    /// ButtonHorizontalOptions place the button.
    /// </summary>
    public class SearchFiltersView : Grid
    {
        /// <summary>
        /// Has no change handler; the button reads it through the binding that the constructor sets
        /// up with this view as its source.
        /// </summary>
        public static readonly BindableProperty ApplyFiltersCommandProperty = BindableProperty.Create(nameof(ApplyFiltersCommand), typeof(ICommand), typeof(SearchFiltersView));

        /// <summary>
        /// The -1 default matches the WidthRequest default of Xamarin.Forms views (no requested
        /// width). Because the handler runs only on a change, the default is never pushed, and
        /// nothing needs to be pushed.
        /// </summary>
        public static readonly BindableProperty ButtonWidthProperty = BindableProperty.Create(nameof(ButtonWidth), typeof(double), typeof(SearchFiltersView), -1d,
            propertyChanged: (bindable, oldValue, newValue) => ((SearchFiltersView)bindable)._applyButton.WidthRequest = (double)newValue);

        /// <summary>
        /// The handler copies each new value onto the apply button; the Fill default matches the
        /// default HorizontalOptions of a view.
        /// </summary>
        public static readonly BindableProperty ButtonHorizontalOptionsProperty = BindableProperty.Create(nameof(ButtonHorizontalOptions), typeof(LayoutOptions), typeof(SearchFiltersView), LayoutOptions.Fill,
            propertyChanged: (bindable, oldValue, newValue) => ((SearchFiltersView)bindable)._applyButton.HorizontalOptions = (LayoutOptions)newValue);

        /// <summary>
        /// Index 0 is always present because the constructor adds both row definitions first. For
        /// example, setting GridLength.Auto shrinks the filter row to its content, so the button
        /// sits right below the last filter instead of at the bottom.
        /// </summary>
        public static readonly BindableProperty MainContentRowHeightProperty = BindableProperty.Create(nameof(MainContentRowHeight), typeof(GridLength), typeof(SearchFiltersView), GridLength.Star,
            propertyChanged: (bindable, oldValue, newValue) => ((SearchFiltersView)bindable).RowDefinitions[0].Height = (GridLength)newValue);

        /// <summary>
        /// Field initializers run before the constructor body, so the button exists before the
        /// constructor adds it to row 1. The caption is upper-cased with the current culture.
        /// </summary>
        private readonly RippleButton _applyButton = new RippleButton { Margin = new Thickness(16), Text = StringResources.Settings_Favorite_Apply.ToUpper() };

        public SearchFiltersView()
        {
            RowSpacing = 0;
            // Row 0 (star) holds the scrolling filters and row 1 (auto) holds the button;
            // MainContentRowHeight depends on this order.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The pickers stay invisible and only provide their popups. Both are bound through the
            // same BindPicker paths, which works for the date picker because Controls.DatePicker
            // is passed as a Controls.Picker.
            var locationPicker = CreatePicker("Locations");
            var datePicker = new Controls.DatePicker { IsVisible = false };
            BindPicker(datePicker, "Dates");

            var filters = new StackLayout { Spacing = 0 };
            // The hidden pickers are added to the stack so that they inherit the BindingContext
            // their relative bindings need; being invisible, they take no space.
            filters.Children.Add(locationPicker);
            filters.Children.Add(datePicker);
            filters.Children.Add(CreateRow("Locations", () => locationPicker.OpenPopup()));
            filters.Children.Add(CreateRow("Dates", () => datePicker.OpenPopup()));
            // A null open action switches the row to the command path (see CreateRow), so this row
            // and the next one need no picker.
            filters.Children.Add(CreateRow("ExtendedFilters.Technologies", null));
            filters.Children.Add(CreateRow("ExtendedFilters.Versions", null));
            Children.Add(new ScrollView { Content = filters }, 0, 0);

            // source: this makes the button follow this view's ApplyFiltersCommand property rather
            // than a property of the BindingContext.
            _applyButton.SetBinding(Button.CommandProperty, new Binding(nameof(ApplyFiltersCommand), source: this));
            Children.Add(_applyButton, 0, 1);
        }

        public ICommand ApplyFiltersCommand
        {
            get => (ICommand)GetValue(ApplyFiltersCommandProperty);
            set => SetValue(ApplyFiltersCommandProperty, value);
        }

        public double ButtonWidth
        {
            get => (double)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public LayoutOptions ButtonHorizontalOptions
        {
            get => (LayoutOptions)GetValue(ButtonHorizontalOptionsProperty);
            set => SetValue(ButtonHorizontalOptionsProperty, value);
        }

        public GridLength MainContentRowHeight
        {
            get => (GridLength)GetValue(MainContentRowHeightProperty);
            set => SetValue(MainContentRowHeightProperty, value);
        }

        private static Controls.Picker CreatePicker(string filterPath)
        {
            var picker = new Controls.Picker { IsVisible = false };
            BindPicker(picker, filterPath);
            return picker;
        }

        private static void BindPicker(Controls.Picker picker, string filterPath)
        {
            // For example, filterPath "Dates" gives "Dates.FilterName", "Dates.Items",
            // "Dates.DefaultItem" and "Dates.SelectedItem". Only SelectedItem is two-way, so it is
            // the only binding that writes a choice back to the filter.
            picker.SetBinding(Controls.Picker.TitleProperty, filterPath + ".FilterName");
            picker.SetBinding(Controls.Picker.ItemsProperty, filterPath + ".Items");
            picker.SetBinding(Controls.Picker.DefaultItemProperty, filterPath + ".DefaultItem");
            picker.SetBinding(Controls.Picker.SelectedItemProperty, filterPath + ".SelectedItem", BindingMode.TwoWay);
        }

        /// <summary>
        /// A filter row; a null open action makes it open the multiselect page for the filter.
        /// </summary>
        private static View CreateRow(string filterPath, Action open)
        {
            var name = new Label { VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, filterPath + ".FilterName");
            name.SetDynamicResource(Label.FontSizeProperty, "HugeFontSize");

            // The value sits in the star column and is cut at the end, so a long list of choices
            // cannot push the chevron out of the row.
            var value = new Label { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
            value.SetBinding(Label.TextProperty, filterPath + ".FilterValue");
            value.SetDynamicResource(Label.FontSizeProperty, "LargerFontSize");
            value.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");

            var separator = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End };
            separator.SetDynamicResource(BoxView.ColorProperty, "ListSeparatorColor");

            var row = new Grid { Padding = new Thickness(16, 0), ColumnSpacing = 10, HeightRequest = 52 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(name, 0, 0);
            row.Children.Add(value, 1, 0);
            row.Children.Add(new Image { Source = "ic_chevron.png", WidthRequest = 8, HeightRequest = 14, VerticalOptions = LayoutOptions.Center }, 2, 0);
            // The separator spans columns 0 to 2, and its -16 side margin cancels the row's 16
            // horizontal padding so the line runs edge to edge; End keeps it at the bottom of the
            // 52-high row.
            row.Children.Add(new ContentView { Content = separator, Margin = new Thickness(-16, 0) }, 0, 3, 0, 1);
            RippleBackground.SetHasRippleBackground(row, true);

            var tap = new TapGestureRecognizer();
            if (open == null)
            {
                // The command comes from the BindingContext, and the parameter binding resolves
                // the filterPath itself. For example, "ExtendedFilters.Versions" passes the
                // Versions filter object to EditFilterCommand.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "ExtendedFilters.EditFilterCommand");
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, filterPath);
            }
            else
            {
                // The lambda captures open, so a tap on the Locations row calls OpenPopup on that
                // row's own hidden picker.
                tap.Tapped += (sender, args) => open();
            }
            row.GestureRecognizers.Add(tap);
            return row;
        }
    }
}
