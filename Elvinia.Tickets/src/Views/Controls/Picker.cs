/*
 * Implements a selector: a tappable icon-and-label row opens a popup page through
 * Rg.Plugins.Popup, and the popup reports choices back through ItemSelectedCommand. SelectedItem
 * and DefaultItem both feed OnSelectionChanged, which refreshes the IsSelected flags on
 * PickerItemViewModel items as well as the label and icon. When Items is an observable collection
 * the picker subscribes to it, so ItemsCount and the flags stay current as items are added or
 * removed. The popup page is created on first use and reused for every later open.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BaseTools.Core.DI;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Shows the selected item (DefaultItem when none, else Title) with an icon (IconActive while
    /// the selection differs from DefaultItem); a tap opens PopupView, bound to this picker, listing
    /// Items. Choosing a picker item there selects it, closes the popup and runs Command; a button
    /// item runs its own command. Items mark IsSelected on the current selection.
    /// </summary>
    public class Picker : ContentView
    {
        /// <summary>
        /// The title shows only when neither SelectedItem nor DefaultItem is set, so a change
        /// refreshes the label.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).UpdateLabel());

        /// <summary>
        /// The callback gets both the old and the new collection, so the change subscription can
        /// move from one to the other.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsChanged((IEnumerable)o, (IEnumerable)n));

        /// <summary>
        /// Two-way, so a choice made in the popup is written back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectionChanged());

        /// <summary>
        /// DefaultItem is both the label fallback and the value that isActive compares against, so
        /// it takes the same refresh path as SelectedItem.
        /// </summary>
        public static readonly BindableProperty DefaultItemProperty = BindableProperty.Create(nameof(DefaultItem), typeof(object), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectionChanged());

        /// <summary>
        /// Read only when a picker item is chosen, so it needs no callback.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Picker), null);

        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).UpdateLabel());

        public static readonly BindableProperty IconActiveProperty = BindableProperty.Create(nameof(IconActive), typeof(ImageSource), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).UpdateLabel());

        private readonly Label _label;
        private readonly Image _icon;
        /// <summary>
        /// Backing field for PopupView; it stays null until PopupView is first read or assigned.
        /// </summary>
        private Page _popupView;

        public Picker()
        {
            _label = new Label { VerticalOptions = LayoutOptions.Center };
            _icon = new Image { VerticalOptions = LayoutOptions.Center, WidthRequest = 24, HeightRequest = 24 };
            // OpenPopup and ClosePopup catch their own exceptions, so these async lambdas do not
            // throw into the command.
            OpenCommand = new Command(async () => await OpenPopup());
            CloseCommand = new Command(async () => await ClosePopup());
            // The tapped item is passed through untyped, and OnItemSelected decides what to do by
            // its runtime type.
            ItemSelectedCommand = new Command<object>(async item => await OnItemSelected(item));
            LabelContainerView = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { _icon, _label } };
            // A tap anywhere on the row, icon or label, opens the popup.
            LabelContainerView.GestureRecognizers.Add(new TapGestureRecognizer { Command = OpenCommand });
            Content = LabelContainerView;
            // Runs once so the row shows Title and the correct icon state before any property has
            // been set.
            UpdateLabel();
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public object DefaultItem
        {
            get => GetValue(DefaultItemProperty);
            set => SetValue(DefaultItemProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ImageSource IconActive
        {
            get => (ImageSource)GetValue(IconActiveProperty);
            set => SetValue(IconActiveProperty, value);
        }

        /// <summary>
        /// Counts by enumerating the whole sequence and gives 0 when Items is null. Change notice
        /// is raised by hand from OnItemsCollectionChanged, since no bindable property backs it.
        /// </summary>
        public int ItemsCount => Items?.Cast<object>().Count() ?? 0;

        public ICommand OpenCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand ItemSelectedCommand { get; }

        /// <summary>
        /// The tappable row holding the icon and the selected item's text.
        /// </summary>
        public Layout LabelContainerView { get; }

        /// <summary>
        /// The page listing the items; a PickerPopup unless a subclass sets another.
        /// </summary>
        public Page PopupView
        {
            // Created on first read with this picker as BindingContext, so the popup's bindings
            // read this picker's members. Later reads return the same instance.
            get => _popupView ?? (_popupView = new PickerPopup { BindingContext = this });
            set => _popupView = value;
        }

        /// <summary>
        /// Null when PopupView is not a PickerPopup.
        /// </summary>
        public virtual ListView PopupListView => (PopupView as PickerPopup)?.ListView;

        public virtual async Task OpenPopup()
        {
            try
            {
                // The flags are refreshed before the push so the popup opens with the current
                // choice marked.
                UpdateItemsSelection();
                // If PopupView was set to a page that is not a PopupPage, the cast throws. The
                // empty catch swallows that and any push failure, so nothing opens and no screen
                // is logged.
                await PopupNavigation.Instance.PushAsync((PopupPage)PopupView);
                LogCurrentScreen();
            }
            catch { }
        }

        public virtual async Task ClosePopup()
        {
            try
            {
                // Failures here, such as the page not being on the popup stack, are swallowed by
                // the empty catch.
                await PopupNavigation.Instance.RemovePageAsync((PopupPage)PopupView);
            }
            catch { }
        }

        protected void LogCurrentScreen()
        {
            // Every step is null-conditional, so a missing factory, service or analytics object
            // quietly skips logging. It logs the runtime type name, so a subclass is logged under
            // its own name.
            ServiceFactory.Instance?.Resolve<IElviniaAnalyticsService>()?.FirebaseAnalytics?.LogScreen(GetType().Name);
        }

        /// <summary>
        /// Marks the selected item (DefaultItem when none) as selected and every other item not.
        /// </summary>
        protected virtual void UpdateItemsSelection()
        {
            // When both are null, no non-null item equals the selection, so every flag is cleared.
            var selected = SelectedItem ?? DefaultItem;
            // Only PickerItemViewModel items carry a flag; other objects are skipped and null
            // Items is treated as empty.
            foreach (var item in Items?.OfType<PickerItemViewModel>() ?? Enumerable.Empty<PickerItemViewModel>())
                item.IsSelected = Equals(item, selected);
        }

        private async Task OnItemSelected(object item)
        {
            // Button items are handled first and leave both the selection and the popup untouched.
            if (item is ButtonPickerItemViewModel button)
            {
                button.Command.InvokeSafe(button);
                return;
            }

            // Any item that is neither a button nor a picker item is ignored.
            if (!(item is PickerItemViewModel))
                return;

            // Compared before the assignment. Choosing the already-selected item still closes the
            // popup but does not run Command.
            var isChanged = !Equals(item, SelectedItem);
            SelectedItem = item;
            // Closing is awaited first, so Command runs after the popup has been dismissed.
            await ClosePopup();
            if (isChanged)
                Command.InvokeSafe(item);
        }

        private void OnItemsChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Unsubscribing from the replaced collection keeps it from updating this picker later.
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            // Called directly with no event args so ItemsCount and the flags refresh for the new
            // set even when it is not observable.
            OnItemsCollectionChanged(newItems, null);
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ItemsCount));
            UpdateItemsSelection();
        }

        private void OnSelectionChanged()
        {
            UpdateItemsSelection();
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            _label.Text = (SelectedItem ?? DefaultItem)?.ToString() ?? Title;
            // Example: with DefaultItem "All", a SelectedItem of "All" shows "All" with Icon,
            // while "Drama" shows "Drama" with IconActive if that is set. A null SelectedItem
            // shows DefaultItem's text and is never active.
            var isActive = SelectedItem != null && !Equals(SelectedItem, DefaultItem);
            _icon.Source = isActive && IconActive != null ? IconActive : Icon;
            // With neither icon set, the image is hidden and takes no room in the row.
            _icon.IsVisible = _icon.Source != null;
        }
    }
}
