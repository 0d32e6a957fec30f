/*
 * Keeps a list of wrapped items with per-item selection flags in sync, in both directions, with an
 * ObservableCollection of selected data objects. Setting Items wraps the source in a
 * ConcatenatedCollection of SelectableItem wrappers. Replacing that collection carries selection
 * over to matching wrappers by EqualityComparer. Flag changes reach SelectedItems through
 * OnItemSelectionChanged, and edits to SelectedItems reach the flags through OnSelectionChanged; a
 * shared SelectionChangeTracker scopes each direction so that neither re-enters the other.
 * Selected and unselected data collect in one pending SelectionChangedEventArgs, which is
 * published when the tracker raises SelectionChangeFinished. Edit mode decides what a click does:
 * inside it the click toggles selection, outside it the data goes to an external command.
 */
using BaseTools.Core.Common;
using BaseTools.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class SelectorViewModel : ObservableObject
    {
        #region Properties

        #region Custom Functions

        /// <summary>
        /// Convert raw item to SelectableItem
        /// </summary>
        public Func<object, SelectableItem> ItemConverter { get; set; }

        /// <summary>
        /// Function to determine if the selection is available for item.
        /// </summary>
        public Func<object, bool> IsSelectionAvailableEvaluator { get; set; } = i => true;

        /// <summary>
        /// Function to associate a unique id for item when selection is supported.
        /// </summary>
        public Func<object, object> IdEvaluator { get; set; } = i => i;
        
        #endregion

        #region External Commands

        /// <summary>
        /// Executes from ItemClicked command inside the viewmodel
        /// </summary>
        public ICommand ItemClickedExternalCommand { get; set; }

        #endregion

        #region Equality Comparers

        /// <summary>
        /// Default comparer compare unique id and data type
        /// </summary>
        public IEqualityComparer<SelectableItem> EqualityComparer { get; set; } = new SelectableItemIdEqualityComparer();

        #endregion

        private IEnumerable<object> _items;

        public IEnumerable<object> Items
        {
            get => _items;
            set
            {
                if (SetProperty(ref _items, value))
                {
                    // Builds a new wrapper collection over Items as its single source, converting
                    // elements through ConvertToSelectableItem; assigning it runs the
                    // SelectableItems setter, which transfers selection from the previous
                    // wrappers.
                    SelectableItems = new ConcatenatedCollection<object, SelectableItem>(new[] { _items },
                        ConvertToSelectableItem, null);
                }
            }
        }

        /// <summary>
        /// Callers may edit this directly; OnSelectionChanged mirrors those edits onto the
        /// wrappers' IsSelected flags.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; private set; }

        #endregion

        #region Private Methods

        #region SelectableItem Initialization

        /// <summary>
        /// Determines values for for selectable item properties based on custom functions
        /// </summary>
        private SelectableItem InitializeSelectableItem(object item)
        {
            // A null item gets a null Type, and IsSelectionAvailableEvaluator still decides
            // whether it is selectable (true by default).
            var selectableItem = new SelectableItem()
            {
                Data = item,
                Type = item?.GetType(),
                IsSelectionSupported = IsSelectionAvailableEvaluator(item),
            };
            // UniqueId stays null for unsupported items, so the default comparer treats all such
            // items of one Type as equal.
            if (selectableItem.IsSelectionSupported)
                selectableItem.UniqueId = IdEvaluator(item);
            return selectableItem;
        }

        /// <summary>
        /// Execute ItemConverter, subscribe to SelectableItem SelectionChanged event
        /// </summary>
        private SelectableItem ConvertToSelectableItem(object item)
        {
            // Replacing ItemConverter skips InitializeSelectableItem, so the two evaluators are
            // then not applied. The converter must return a non-null wrapper, because the next
            // line subscribes to it.
            var selectableItem = ItemConverter(item);
            selectableItem.SelectionChanged += OnItemSelectionChanged;
            return selectableItem;
        }

        #endregion

        #region Selection Changed

        /// <summary>
        /// Collects the data selected and unselected during the current batch until
        /// OnSelectionChangeFinished publishes it.
        /// </summary>
        private SelectionChangedEventArgs _currentSelectionChangedArgs = new SelectionChangedEventArgs();

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged; 

        /// <summary>
        /// Check if all selection is available items are selected. Raise SelectionChanged event if some items were selected / unselected.
        /// </summary>
        private void OnSelectionChangeFinished(object sender, EventArgs e)
        {
            // True when no selection-supported wrapper is unselected, so an empty list also
            // counts; for example, A selected plus B unsupported gives true.
            AreAllItemsSelected = !SelectableItems.Any(i => i.IsSelectionSupported && !i.IsSelected);
            
            // The args are swapped before raising, so changes made by a SelectionChanged handler
            // collect into a fresh batch instead of the one being published.
            var changedArgs = _currentSelectionChangedArgs;
            _currentSelectionChangedArgs = new SelectionChangedEventArgs();

            // Empty batches raise nothing. A data object selected and then unselected in one batch
            // appears in both lists.
            if (changedArgs.SelectedItems.Count > 0 || changedArgs.UnselectedItems.Count > 0)
                SelectionChanged?.Invoke(this, changedArgs);
        }
        #endregion
        #region Selection Changed Arguments

        private void OnItemBecomeSelected(object item) => _currentSelectionChangedArgs.SelectedItems.Add(item);
        private void OnItemBecomeUnselected(object item) => _currentSelectionChangedArgs.UnselectedItems.Add(item);

        #endregion

        #region Commands
        
        public ActionCommand TurnEditModeOnCommand { get; private set; }
        public ActionCommand TurnOffEditModeCommand { get; private set; }
        public ActionCommand SelectAllCommand { get; private set; }
        public ActionCommand UnselectAllCommand { get; private set; }
        public ActionCommand ToggleAllItemsSelectionCommand { get; private set; }
        public ActionCommand<SelectableItem> ItemClickedCommand { get; private set; }
        
        #endregion
        #region Other
        /// <summary>
        /// False while already in edit mode or when the list is empty; OnItemsChanged re-announces
        /// it whenever the collection changes.
        /// </summary>
        public bool CanSwitchToEditMode => !_isInEditMode && SelectableItems.Count > 0;

        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                if (SetProperty(ref _isInEditMode, value))
                {
                    // Any real change, entering or leaving edit mode, clears the selection of
                    // every selection-supported item.
                    ChangeSelectionForAll(false);
                    OnPropertyChanged(nameof(CanSwitchToEditMode));
                }
            }
        }

        private ConcatenatedCollection<object, SelectableItem> _selectableItems;
        public ConcatenatedCollection<object, SelectableItem> SelectableItems 
        {
            get => _selectableItems;
            private set
            {
                // The order below matters: CopySelectionStatus reads the old wrappers through
                // SelectableItems, so it must run before the field is replaced.
                if (_selectableItems != value)
                {
                    // Detaching first stops later changes in the old collection from reaching this
                    // view model.
                    _selectableItems.CollectionChanged -= OnSelectableCollectionChanged;
                    CopySelectionStatus(value);
                    value.CollectionChanged += OnSelectableCollectionChanged;
                    _selectableItems = value;
                    OnPropertyChanged();
                    OnItemsChanged();
                    // Rebuilds SelectedItems from the new flags within a ChangeAll scope, grouped
                    // with the unselections just recorded by CopySelectionStatus.
                    using (_changesManager.ChangeAll())
                        RefreshSelectedCollection();
                }
            }
        }

        private bool _areAllItemsSelected;
        public bool AreAllItemsSelected
        {
            get => _areAllItemsSelected;
            set => SetProperty(ref _areAllItemsSelected, value);
        }

        #endregion

        #region Constructor

        public SelectorViewModel()
        {
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += OnSelectionChanged;
            _changesManager = new SelectionChangeTracker();
            _changesManager.SelectionChangeFinished += OnSelectionChangeFinished;
            // Default conversion; a caller may replace ItemConverter before setting Items.
            ItemConverter = InitializeSelectableItem;

            #region Initialize Commands

            TurnEditModeOnCommand = new ActionCommand(() => IsInEditMode = true, () => SelectableItems.Count > 0);
            TurnOffEditModeCommand = new ActionCommand(() => IsInEditMode = false);
            SelectAllCommand = new ActionCommand(() => ChangeSelectionForAll(true));
            UnselectAllCommand = new ActionCommand(() => ChangeSelectionForAll(false));
            ToggleAllItemsSelectionCommand = new ActionCommand(ToggleAllItemsSelection);
            ItemClickedCommand = new ActionCommand<SelectableItem>(OnItemClicked);
            #endregion

            // Starting with an empty collection gives the Count checks and the setter's
            // unsubscribe an object to work on before Items is first assigned.
            _selectableItems = new ConcatenatedCollection<object, SelectableItem>();
            _selectableItems.CollectionChanged += OnSelectableCollectionChanged;
        }
        #endregion

        private void CopySelectionStatus(IEnumerable<SelectableItem> items)
        {
            // Both queries are lazy and read SelectableItems, which still returns the old wrappers
            // at this point.
            var isSelectedItems = SelectableItems.Where(i => i.IsSelected);
            // Intersect yields distinct new wrappers that match a selected old one by UniqueId and
            // Type; among duplicates only the first new wrapper is kept.
            var similarItems = items.Intersect(isSelectedItems, EqualityComparer);
            var itemsForUnselect = isSelectedItems.Except(similarItems, EqualityComparer);

            // Because the selection is silent, carried-over items are not reported as newly
            // selected.
            foreach (var item in similarItems)
                item.ChangeSelectionSilent(true);
            
            // Old selected wrappers with no match are reported unselected; for example, old
            // selection {A, B} against new items {B, C} reports only A.
            foreach (var item in itemsForUnselect)
                OnItemBecomeUnselected(item.Data);
        }

        #region Collections Changed

        private void OnSelectableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsChanged();
            using (_changesManager.ChangeAll())
            {
                // On a reset, every previously selected data object is reported unselected and
                // every flagged wrapper is reported selected, even when the two sets overlap.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // This is the live SelectedItems instance, so it is enumerated before
                    // RefreshSelectedCollection clears it; the selected list is materialized for
                    // the same reason.
                    var unselectItems = SelectedItems;
                    var selectItems = SelectableItems.Where(i => i.IsSelected).Select(i => i.Data).ToList();

                    foreach (var item in unselectItems)
                        OnItemBecomeUnselected(item);

                    foreach (var item in selectItems)
                        OnItemBecomeSelected(item);
                    RefreshSelectedCollection();
                    return;
                }
                // New wrappers that arrive already flagged are appended to SelectedItems. A
                // replace action passes through both this branch and the removal branch.
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (var item in e.NewItems.Cast<SelectableItem>().Where(i => i.IsSelected).Select(i => i.Data))
                    {
                        SelectedItems.Add(item);
                        OnItemBecomeSelected(item);
                    }
                }
                if (e.OldItems != null && e.OldItems.Count > 0)
                    foreach (var item in e.OldItems.Cast<SelectableItem>().Where(i => i.IsSelected).Select(i => i.Data))
                    {
                        // Remove drops only the first entry equal to the data object.
                        SelectedItems.Remove(item);
                        OnItemBecomeUnselected(item);
                    }
            }
        }

        private void RefreshSelectedCollection()
        {
            // Clear raises a Reset on SelectedItems, and the flagged data is then re-added in
            // collection order.
            SelectedItems.Clear();

            // Reads the field, which in the setter already points at the new collection when this
            // runs.
            foreach (var item in _selectableItems.Where(i => i.IsSelected))
                SelectedItems.Add(item.Data);
        }

        private void OnItemsChanged()
        {
            // The command's CanExecute and CanSwitchToEditMode both depend on the item count, so
            // both are re-evaluated after each collection change.
            TurnEditModeOnCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(CanSwitchToEditMode));
        }
        #endregion

        #endregion

        /// <summary>
        /// Two wrappers match when both UniqueId and Type are equal by object.Equals.
        /// </summary>
        private class SelectableItemIdEqualityComparer : IEqualityComparer<SelectableItem>
        {
            public bool Equals(SelectableItem x, SelectableItem y) => 
                Equals(x.UniqueId, y.UniqueId) && Equals(x.Type, y.Type);

            /// <summary>
            /// Null parts hash as 0 and the two hashes are combined with XOR, so equal wrappers
            /// always get the same hash.
            /// </summary>
            public int GetHashCode(SelectableItem obj) =>
                (obj.Type?.GetHashCode() ?? 0) ^ (obj.UniqueId?.GetHashCode() ?? 0);
        }

        #region Is In Multiselect Mode

        private bool _isInEditMode;
        private SelectionChangeTracker _changesManager;

        private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores edits to SelectedItems made by OnItemSelectionChanged itself, which would
            // otherwise loop back into the flags.
            if (_changesManager.IsChanging(SelectionChangeKind.ItemFlag))
                return;

            using (_changesManager.Change(SelectionChangeKind.Collection))
            {
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    // Matching uses Equals on Data. Every wrapper whose data equals an added
                    // object is flagged, without checking IsSelectionSupported.
                    foreach (var item in SelectableItems.Where(i => e.NewItems.Contains(i.Data)))
                    {
                        item.IsSelected = true;
                    }
                }
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    foreach (var item in SelectableItems.Where(i => e.OldItems.Contains(i.Data)))
                    {
                        item.IsSelected = false;
                    }
                }
                // A reset recomputes each flag from the current SelectedItems contents; after
                // Clear, every wrapper becomes unselected.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var item in SelectableItems)
                    {
                        item.IsSelected = SelectedItems.Contains(item.Data);
                    }
                }
            }
        }

        private void OnItemSelectionChanged(object sender, EventArgs e)
        {
            var selectableItem = (SelectableItem)sender;
            // Recording happens before the guard, so flag changes made during bulk or
            // collection-driven updates still reach the pending args.
            if (selectableItem.IsSelected)
                OnItemBecomeSelected(selectableItem.Data);
            else
                OnItemBecomeUnselected(selectableItem.Data);
            
            // When an edit to SelectedItems caused this flag change, SelectedItems already has the
            // right contents and is left alone.
            if (_changesManager.IsChanging(SelectionChangeKind.Collection))
                return;

            // The ItemFlag scope makes OnSelectionChanged ignore the Add or Remove below.
            using (_changesManager.Change(SelectionChangeKind.ItemFlag))
            {
                var itemValue = selectableItem.Data;
                if (selectableItem.IsSelected)
                    SelectedItems.Add(itemValue);
                else
                    SelectedItems.Remove(itemValue);
            }
        }

        private void ToggleAllItemsSelection()
        {
            // Uses AreAllItemsSelected as last computed by OnSelectionChangeFinished: if every
            // selectable item is selected, this clears them; otherwise it selects them all.
            if (AreAllItemsSelected)
                ChangeSelectionForAll(false);
            else
                ChangeSelectionForAll(true);
        }

        /// <summary>
        /// Change IsSelected for all Selectable items
        /// </summary>
        /// <param name="isSelected"></param>
        public void ChangeSelectionForAll(bool isSelected)
        {
            using (_changesManager.ChangeAll())
            {
                foreach (var item in SelectableItems)
                {
                    // Wrappers whose selection is unsupported keep their current flag.
                    if (item.IsSelectionSupported)
                        item.IsSelected = isSelected;
                }
                // SelectedItems is rebuilt once from the final flags instead of being updated item
                // by item.
                RefreshSelectedCollection();
            }
        }

        /// <summary>
        /// In select mode selects item, executes ItemClickedExternalCommand otherwise
        /// </summary>
        /// <param name="item"></param>
        private void OnItemClicked(SelectableItem item)
        {
            // In edit mode, clicking an unsupported item does nothing. Outside edit mode, the
            // item's data goes to ItemClickedExternalCommand through CommandHelper.InvokeSafe.
            if (IsInEditMode)
            {
                if (item.IsSelectionSupported)
                    item.IsSelected = !item.IsSelected;
            }
            else
                CommandHelper.InvokeSafe(ItemClickedExternalCommand, item.Data);
        }

        #endregion
    }
}
