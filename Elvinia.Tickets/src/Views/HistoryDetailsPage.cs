/*
 * Builds a history-details page entirely in code: a navigation bar above a scrollable stack of
 * title and value rows. Value labels and most row visibilities bind by property name to the
 * binding context, so those names must match its properties. Fonts, colours and converters come
 * from application resources, and texts from string resources.
 */
using BaseTools.XamarinForms.UI.Extensions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StringResourceExtension = Elvinia.Tickets.Extensions.Xaml.StringResourceExtension;

namespace Elvinia.Tickets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryDetailsPage : ContentPage
    {
        public HistoryDetailsPage()
        {
            // Builds the layout in code, below.
            InitializeComponent();
        }

        /// <summary>
        /// Points rows use a signed format, so 5 shows "+5", -5 shows "-5" and 0 shows "0". The
        /// item-name title has no fixed text, and its triggers set it from Type.
        /// </summary>
        private void InitializeComponent()
        {
            var rows = new RowsExtension { Source = "auto/*" };
            var grid = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)((IMarkupExtension)rows).ProvideValue(null)
            };

            var navigationBar = new NavigationBar { Title = Translate("HistoryDetails") };
            navigationBar.SetBinding(NavigationBar.GoBackCommandProperty, "GoBackCommand");
            Grid.SetRow(navigationBar, 0);
            grid.Children.Add(navigationBar);

            var header = new GroupListItem();
            header.SetBinding(GroupListItem.TextProperty,
                new Binding("TypeName", converter: GetResource<IValueConverter>("TextCapitalizationConverter")));

            var itemNameTitle = new Label { FontSize = GetResource<double>("HugeFontSize") };
            itemNameTitle.Triggers.Add(CreateTypeTrigger(HistoryItemType.Item, "HistoryDetails_ItemName"));
            itemNameTitle.Triggers.Add(CreateTypeTrigger(HistoryItemType.Transaction, "HistoryDetails_TransactionName"));
            itemNameTitle.Triggers.Add(CreateTypeTrigger(HistoryItemType.Concession, "HistoryDetails_ConcessionItemName"));
            itemNameTitle.Triggers.Add(CreateTypeTrigger(HistoryItemType.Points, "HistoryDetails_MovioPointsItemName"));

            var details = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 8, 0, 0),
                Children =
                {
                    header,
                    new SeparatorView(),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_TransactionDate"),
                        new Binding("TransactionDate", converter: GetResource<IValueConverter>("DateConverter")), null),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_Cinema"),
                        new Binding("Cinema"), "IsCinemaVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_Movie"),
                        new Binding("Movie"), "IsMovieVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_SessionDate"),
                        new Binding("SessionDate", converter: GetResource<IValueConverter>("DateConverter")), "IsSessionDateVisible"),
                    CreateDetailRow(itemNameTitle,
                        new Binding("ItemName"), "IsItemNameVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_TicketsCount"),
                        new Binding("TicketsCount"), "IsTicketsCountVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_Price"),
                        new Binding("Price"), "IsPriceVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_Credit"),
                        new Binding("Credit", converter: GetResource<IValueConverter>("PriceConverter")), "IsCreditVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_Points"),
                        new Binding("Points", stringFormat: "{0:+#;-#;0}"), "IsPointsVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_StatusPoints"),
                        new Binding("StatusPoints", stringFormat: "{0:+#;-#;0}"), "IsStatusPointsVisible"),
                    CreateDetailRow(CreateTitleLabel("HistoryDetails_PaymentMethods"),
                        new Binding("PaymentMethods"), "IsPaymentMethodsVisible")
                }
            };

            var scrollView = new ScrollView
            {
                HorizontalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.Center : LayoutOptions.Fill,
                WidthRequest = GetResource<OnIdiom<double>>("AdaptivePageWidth"),
                Content = details
            };
            Grid.SetRow(scrollView, 1);
            grid.Children.Add(scrollView);

            Content = grid;
        }

        private static Label CreateTitleLabel(string resourceKey)
        {
            return new Label
            {
                Text = Translate(resourceKey),
                FontSize = GetResource<double>("HugeFontSize")
            };
        }

        private static StackLayout CreateDetailRow(Label titleLabel, BindingBase valueBinding, string visibilityPath)
        {
            var valueLabel = new Label
            {
                TextColor = GetResource<Color>("LabelGrayColor"),
                FontSize = GetResource<double>("LargerFontSize")
            };
            valueLabel.SetBinding(Label.TextProperty, valueBinding);

            var row = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(16, 4),
                Children = { titleLabel, valueLabel }
            };
            // Without a path the row is always shown, as for the transaction date.
            if (visibilityPath != null)
            {
                row.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            }
            return row;
        }

        private static DataTrigger CreateTypeTrigger(HistoryItemType type, string resourceKey)
        {
            // Fires when the bound Type equals the given value; if no trigger matches, the title
            // keeps no text.
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Type"),
                Value = type
            };
            trigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate(resourceKey) });
            return trigger;
        }

        private static string Translate(string resourceKey)
        {
            var extension = new StringResourceExtension { ResourceKey = resourceKey };
            return (string)extension.ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A missing key leaves value null, which returns null for reference types, but
            // unboxing null to double or Color throws.
            Application.Current.Resources.TryGetValue(key, out var value);
            return (T)value;
        }
    }
}
