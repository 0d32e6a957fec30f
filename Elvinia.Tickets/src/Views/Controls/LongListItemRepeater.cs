using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using BaseTools.Core.Utility;
using BaseTools.XamarinForms.UI.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// An ItemsRepeater that shows a long list in chunks: each chunk adds items until their summed
    /// weight (WeightMeasuringFunc) would pass MaxChunkWeight, but at least until their scrollable
    /// size (ScrollableSizeMeasuringFunc) reaches MinChunkScrollableSize. Items without a measuring
    /// function weigh and measure 1. TryDisplayNewChunk (or DisplayNewChunkCommand) shows the next
    /// chunk; a tap on an item runs ItemClickedCommand with the item.
    /// </summary>
    public class LongListItemRepeater : ItemsRepeater
    {
        public static readonly BindableProperty ItemClickedCommandProperty = BindableProperty.Create(nameof(ItemClickedCommand), typeof(ICommand), typeof(LongListItemRepeater), null);

        private int _displayedCount;

        public LongListItemRepeater()
        {
            DisplayNewChunkCommand = new Command(TryDisplayNewChunk);
        }

        public ICommand ItemClickedCommand
        {
            get => (ICommand)GetValue(ItemClickedCommandProperty);
            set => SetValue(ItemClickedCommandProperty, value);
        }

        public ICommand DisplayNewChunkCommand { get; }

        public Func<object, double> WeightMeasuringFunc { get; set; }

        public Func<object, double> ScrollableSizeMeasuringFunc { get; set; }

        public double MaxChunkWeight { get; set; } = double.PositiveInfinity;

        public double MinChunkScrollableSize { get; set; }

        public void TryDisplayNewChunk()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (ItemsLayout == null || ItemTemplate == null)
                return;

            double weight = 0, size = 0;
            while (_displayedCount < items.Count)
            {
                var item = items[_displayedCount];
                var itemWeight = WeightMeasuringFunc?.Invoke(item) ?? 1;
                if (weight > 0 && weight + itemWeight > MaxChunkWeight && size >= MinChunkScrollableSize)
                    break;
                ItemsLayout.Children.Add(CreateItemView(item));
                _displayedCount++;
                weight += itemWeight;
                size += ScrollableSizeMeasuringFunc?.Invoke(item) ?? 1;
            }
        }

        protected override void RegenerateItems()
        {
            ItemsLayout?.Children.Clear();
            _displayedCount = 0;
            TryDisplayNewChunk();
        }

        protected override View CreateItemView(object item)
        {
            var view = base.CreateItemView(item);
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ItemClickedCommand.InvokeSafe(item)) });
            return view;
        }

        protected override void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items added after the shown ones wait for their chunk; a list shown to its end grows.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= _displayedCount)
            {
                if (e.NewStartingIndex == _displayedCount)
                    TryDisplayNewChunk();
                return;
            }
            RegenerateItems();
        }
    }
}
