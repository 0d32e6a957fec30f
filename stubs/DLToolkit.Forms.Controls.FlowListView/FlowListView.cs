// Stand-in for the unserved package DLToolkit.Forms.Controls.FlowListView: a ListView whose rows hold
// FlowColumnCount items of FlowItemsSource side by side, each made from FlowColumnTemplate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView), null, propertyChanged: OnFlowItemsSourceChanged);

        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null, propertyChanged: (b, o, n) => ((FlowListView)b).ReloadRows());

        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1, propertyChanged: (b, o, n) => ((FlowListView)b).ReloadRows());

        public static readonly BindableProperty FlowUseAbsoluteLayoutInternallyProperty =
            BindableProperty.Create(nameof(FlowUseAbsoluteLayoutInternally), typeof(bool), typeof(FlowListView), false, propertyChanged: (b, o, n) => ((FlowListView)b).ReloadRows());

        /// <summary>
        /// Nothing to set up: the rows are plain Xamarin.Forms cells.
        /// </summary>
        public static void Init()
        {
        }

        public FlowListView()
        {
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
        }

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public int FlowColumnCount
        {
            get => (int)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }

        public bool FlowUseAbsoluteLayoutInternally
        {
            get => (bool)GetValue(FlowUseAbsoluteLayoutInternallyProperty);
            set => SetValue(FlowUseAbsoluteLayoutInternallyProperty, value);
        }

        private static void OnFlowItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = (FlowListView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= listView.OnFlowItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += listView.OnFlowItemsChanged;
            listView.ReloadRows();
        }

        private void OnFlowItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReloadRows();
        }

        private void ReloadRows()
        {
            var columns = Math.Max(1, FlowColumnCount);
            ItemsSource = (FlowItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                .Select((item, index) => new { item, index })
                .GroupBy(x => x.index / columns, x => x.item)
                .Select(row => row.ToList())
                .ToList();
        }

        internal View CreateColumnView(object item)
        {
            var template = FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : FlowColumnTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
                view.BindingContext = item;
            return view;
        }

        private class FlowRowCell : ViewCell
        {
            private readonly FlowListView _listView;

            public FlowRowCell(FlowListView listView)
            {
                _listView = listView;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var row = BindingContext as IList<object> ?? new List<object>();
                var columns = Math.Max(1, _listView.FlowColumnCount);
                if (_listView.FlowUseAbsoluteLayoutInternally)
                {
                    var layout = new AbsoluteLayout();
                    for (var i = 0; i < row.Count; i++)
                    {
                        var view = _listView.CreateColumnView(row[i]);
                        if (view == null)
                            continue;
                        var x = columns > 1 ? (double)i / (columns - 1) : 0;
                        AbsoluteLayout.SetLayoutBounds(view, new Rectangle(x, 0, 1.0 / columns, 1));
                        AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                        layout.Children.Add(view);
                    }
                    View = layout;
                }
                else
                {
                    var grid = new Grid { ColumnSpacing = 0 };
                    for (var i = 0; i < columns; i++)
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    for (var i = 0; i < row.Count; i++)
                    {
                        var view = _listView.CreateColumnView(row[i]);
                        if (view != null)
                            grid.Children.Add(view, i, 0);
                    }
                    View = grid;
                }
            }
        }
    }
}
