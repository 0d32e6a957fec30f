/*
 * Keeps ItemsLayout's children equal to one view per item of ItemsSource. Setting the source,
 * template or layout rebuilds every view through RegenerateItems. A source that raises
 * CollectionChanged is then followed: Add and Remove with usable indices patch the children in
 * place, and any other change rebuilds them all. A source without change events is shown once, as
 * it is at the time it is set.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Controls
{
    /// <summary>
    /// A non-virtualized repeater: one view per item of ItemsSource, made from ItemTemplate (a
    /// selector picks per item) with the item as BindingContext, placed in ItemsLayout (a
    /// StackLayout unless set). The views follow the collection's changes.
    /// </summary>
    public class ItemsRepeater : ContentView
    {
        /// <summary>
        /// The handler gets both the old and new values so the subscription can be moved from one
        /// collection to the other.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsRepeater), null,
            propertyChanged: (b, o, n) => ((ItemsRepeater)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        /// <summary>
        /// A new template rebuilds every item view.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsRepeater), null,
            propertyChanged: (b, o, n) => ((ItemsRepeater)b).RegenerateItems());

        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(Layout<View>), typeof(ItemsRepeater), null,
            propertyChanged: (b, o, n) => ((ItemsRepeater)b).OnItemsLayoutChanged((Layout<View>)o, (Layout<View>)n));

        public ItemsRepeater()
        {
            // Setting the layout runs OnItemsLayoutChanged, which makes it the Content. With no
            // source yet, the regeneration only clears it.
            ItemsLayout = new StackLayout();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public Layout<View> ItemsLayout
        {
            get => (Layout<View>)GetValue(ItemsLayoutProperty);
            set => SetValue(ItemsLayoutProperty, value);
        }

        protected virtual void RegenerateItems()
        {
            var layout = ItemsLayout;
            if (layout == null)
            {
                return;
            }

            // Clearing comes first, so a null source or template leaves the layout empty rather
            // than stale.
            layout.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                layout.Children.Add(CreateItemView(item));
            }
        }

        protected virtual View CreateItemView(object item)
        {
            var view = TemplateUtility.CreateControlFromTemplate(ItemTemplate, item, this);
            // Set explicitly so the item is the view's BindingContext whatever the template set
            // up.
            view.BindingContext = item;
            return view;
        }

        protected virtual void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var children = ItemsLayout?.Children;
            // An index equal to Count is allowed and appends. Example: with 3 children, adding two
            // items at index 3 inserts them at 3 and 4.
            if (children != null && ItemTemplate != null && e.Action == NotifyCollectionChangedAction.Add
                && e.NewStartingIndex >= 0 && e.NewStartingIndex <= children.Count)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    children.Insert(e.NewStartingIndex + i, CreateItemView(e.NewItems[i]));
                }
            }
            else if (children != null && e.Action == NotifyCollectionChangedAction.Remove
                && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= children.Count)
            {
                // Removing at the same index each time works because the later children shift
                // down. Example: removing 2 items at index 1 from 5 children takes out the views
                // that were at 1 and 2.
                for (var i = 0; i < e.OldItems.Count; i++)
                {
                    children.RemoveAt(e.OldStartingIndex);
                }
            }
            else
            {
                // Replace, Move, Reset, unindexed changes, and an Add with no template all rebuild
                // from scratch.
                RegenerateItems();
            }
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
            {
                // Unsubscribing the old collection first keeps a replaced collection from editing
                // these views.
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            }

            if (newSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            }

            RegenerateItems();
        }

        private void OnItemsLayoutChanged(Layout<View> oldLayout, Layout<View> newLayout)
        {
            // Empties the old layout so the item views are not left in a layout that is no longer
            // shown; the new one is then filled.
            oldLayout?.Children.Clear();
            Content = newLayout;
            RegenerateItems();
        }
    }
}
