/*
 * Manages a multi-select filter list that always has an extra "all" entry in front. The entry is
 * kept outside the wrapped SelectorViewModel, which matches items by Name. Each selection change
 * from the selector updates the "all" entry, recomputes ChosenFilters, announces FilterValue and
 * raises SelectionChanged. Turning "all" on calls the selector's ChangeSelectionForAll(false), and
 * ForceSet applies a given selection in one pass.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvinia.Tickets.ViewModels.Search
{
    public class MultiselectFilterViewModel : ObservableObject
    {
        public List<ExtendedFilterItem> ChosenFilters { get; private set; } = new List<ExtendedFilterItem>();
        IList<ExtendedFilterItem> _filters;
        SelectableItem _itemAllSelectable;
        List<SelectableItem> _selectableFilters;
        /// <summary>
        /// False only inside ForceSet, so OnSelectionChanged leaves the "all" entry untouched while
        /// items are added one at a time.
        /// </summary>
        bool _canUpdateAllItemsState = true;

        public MultiselectFilterViewModel()
        {
            var allItems = new ExtendedFilterItem() { Name = StringResources.Search_AllFilters, Label = StringResources.Search_AllFilters };
            _itemAllSelectable = new SelectableItem() { IsSelected = true, Data = allItems };
            _itemAllSelectable.SelectionChanged += OnAllItemSelectionChanged;

            Selector = new SelectorViewModel()
            {
                IsInEditMode = true,
                IdEvaluator = i => ((ExtendedFilterItem)i).Name,
            };

            Selector.SelectionChanged += OnSelectionChanged;

            ChangeSelectionCommand = Selector.ItemClickedCommand;
        }

        SelectorViewModel Selector { get; set; }
        public ActionCommand<SelectableItem> ChangeSelectionCommand { get; private set; }
        public bool IsDefault { get { return ChosenFilters.Count == 0; } }
        public string FilterName { get; set; }

        public IList<ExtendedFilterItem> Filters
        {
            get { return _filters; }
            set
            {
                // Only when SetProperty reports a change is the selector refilled and the list
                // rebuilt.
                if (SetProperty(ref _filters, value))
                {
                    Selector.Items = value;
                    // A copy is taken so inserting the "all" entry leaves the selector's own
                    // SelectableItems as they are.
                    var selectable = new List<SelectableItem>(Selector.SelectableItems);
                    selectable.Insert(0, _itemAllSelectable);
                    SelectableFilters = selectable;
                }
            }
        }

        public List<SelectableItem> SelectableFilters
        {
            get { return _selectableFilters; }
            set { SetProperty(ref _selectableFilters, value); }
        }

        public string FilterValue
        {
            get
            {
                var name = StringResources.Search_AllFilters;
                // The check uses the selector's SelectedItems, but the text is built from
                // ChosenFilters, which OnSelectionChanged refreshes.
                if (Selector.SelectedItems.Count > 0)
                {
                    name = ChosenFilters.Select(f => f.Name).ToCommaString();
                }

                return name;
            }
        }

        public event EventHandler SelectionChanged;

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (_canUpdateAllItemsState)
            {
                // Selecting every real item counts the same as selecting none, so "all" comes on
                // while ChosenFilters still lists every item.
                if (Selector.SelectedItems.Count == 0 || Selector.AreAllItemsSelected)
                {
                    _itemAllSelectable.IsSelected = true;
                }
                else
                {
                    _itemAllSelectable.IsSelected = false;
                }
            }

            // Reads the selector's SelectableItems, so the "all" entry is never among
            // ChosenFilters.
            ChosenFilters = Selector.SelectableItems.Where(i => i.IsSelected).Select(f => (ExtendedFilterItem)f.Data).ToList();
            OnPropertyChanged(nameof(FilterValue));
            SelectionChanged?.Invoke(this, EventArgs.Empty);

        }

        void OnAllItemSelectionChanged(object sender, EventArgs e)
        {
            if (_itemAllSelectable.IsSelected)
            {
                Selector.ChangeSelectionForAll(false);
            }
            else
            {
                // "All" cannot be turned off while no real item is selected, so it is put back on.
                if (Selector.SelectedItems.Count == 0)
                {
                    _itemAllSelectable.IsSelected = true;
                }
            }
        }


        public void Clear()
        {
            Selector.ChangeSelectionForAll(false);
        }

        public void ForceSet(ICollection<ExtendedFilterItem> selectedFilters)
        {
            var delta = new List<ExtendedFilterItem>();
            foreach (var item in selectedFilters)
            {
                // Items are matched by Name, so an unknown name is appended to Filters, which
                // resets the selector's items.
                if (!Filters.Any(i => i.Name == item.Name))
                {
                    delta.Add(item);
                }
            }

            if (delta.Count > 0)
            {
                var newFilters = Filters.Concat(delta).ToArray();
                Filters = newFilters;
            }

            // Intersect returns the instances already in Filters, without duplicates. Example:
            // Filters {A, B} and selection {B, C} give delta {C}, Filters {A, B, C}, and selection
            // {B, C}.
            selectedFilters = Filters.Intersect(selectedFilters, ExtendedFilterItem.EqualityComparer).ToArray();
            _canUpdateAllItemsState = false;
            try
            {
                Selector.SelectedItems.Clear();
                foreach (var item in selectedFilters)
                {
                    Selector.SelectedItems.Add(item);
                }
                // The "all" entry is on only when no items end up selected.
                _itemAllSelectable.IsSelected = Selector.SelectedItems.Count == 0;
            }
            finally
            {
                // The finally block restores the flag even if adding an item throws, so later
                // changes update "all" again.
                _canUpdateAllItemsState = true;
            }
        }
    }
}
