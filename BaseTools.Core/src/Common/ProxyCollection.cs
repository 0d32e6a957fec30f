/*
 * Builds view models from two lists of API models. The main items are converted once in the
 * constructor. The loaded-later items are converted then as well, and after that only their
 * additions are followed. Each new model is appended to the end of this collection, whatever its
 * index in the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace BaseTools.Core.Common
{
    /// <summary>
    /// Shows API models as view models: the main items, then the items loaded later, which are
    /// appended as they arrive.
    /// </summary>
    public class ProxyCollection<TItem, TItemViewModel> : ObservableCollection<TItemViewModel>
    {
        private readonly Func<TItem, TItemViewModel> _convert;
        /// <summary>
        /// Stored but not read by this class.
        /// </summary>
        private readonly Func<TItemViewModel, TItem> _convertBack;

        public ProxyCollection(ICollection<TItem> mainItems, ObservableCollection<TItem> loadedMoreItems,
            Func<TItem, TItemViewModel> convert, Func<TItemViewModel, TItem> convertBack)
        {
            _convert = convert;
            _convertBack = convertBack;
            LoadedMoreItems = loadedMoreItems;

            foreach (var item in mainItems)
            {
                Items.Add(convert(item));
            }
            foreach (var item in loadedMoreItems)
            {
                Items.Add(convert(item));
            }

            // Subscribing after both copies means items already present are not added twice.
            loadedMoreItems.CollectionChanged += OnLoadedMoreItemsChanged;
        }

        public ObservableCollection<TItem> LoadedMoreItems { get; }

        private void OnLoadedMoreItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals, replacements and resets in LoadedMoreItems are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TItem item in e.NewItems)
                {
                    // Add raises this collection's own CollectionChanged for each appended view
                    // model.
                    Add(_convert(item));
                }
            }
        }
    }
}
