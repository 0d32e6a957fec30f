/*
 * Tracks the state of one piece of loaded data: which kind of loading is running, whether data was
 * loaded, whether it is empty, and separate errors for a failed first load and a failed refresh.
 * Callers invoke StartLoading before a request and SetResult after it. SetResult chooses which
 * error to show from IsDataLoaded and recomputes IsEmpty, which also follows item changes of the
 * current Data when it notifies about them. For collection types the default value is an empty
 * instance, so bindings see a list rather than null.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class DataStatusViewModel<T> : ObservableObject
    {
        private T _data;
        private bool _isCollection;
        private T _defaultValue;

        private bool _isLoading;
        private bool _isRefreshing;
        private bool _isEmpty;
        private bool _isDataLoaded;
        private bool _isRefresingSilently;

        #region Stubs

        public EmptyDataViewModel EmptyPlacehodler { get; set; } = new EmptyDataViewModel();

        #endregion

        #region Initalization

        public DataStatusViewModel(ICommand retryCommand)
        {
            this.Error = new ErrorViewModel()
            {
                RetryCommand = retryCommand,
            };

            this.RefreshingError = new ErrorViewModel()
            {
                RetryCommand = retryCommand,
            };

            _defaultValue = default(T);
            var typeInfo = typeof(T).GetTypeInfo();
            // The lookup is by the name IEnumerable, so any type implementing the non-generic
            // System.Collections.IEnumerable counts as a collection.
            _isCollection = typeInfo.GetInterface(nameof(System.Collections.IEnumerable)) != null;
            if (_isCollection)
            {
                var type = typeof(T);

                // Trying to convert from interfaces to List<>
                if (typeInfo.IsInterface)
                {
                    // An interface such as IList<X> becomes List<X>, so CollectionViewModel's
                    // DataStatus starts with an empty List.
                    type = typeof(List<>).MakeGenericType(typeInfo.GetGenericArguments());
                    typeInfo = type.GetTypeInfo();
                }

                // We need to create collection if it's possible
                var hasParameterlessConstructor = typeInfo.DeclaredConstructors.Any(c => c.GetParameters().Length == 0);
                // Types without a parameterless constructor keep default(T), which is null for
                // reference types.
                if (hasParameterlessConstructor)
                    _defaultValue = (T)Activator.CreateInstance(type);
            }

            _data = _defaultValue;
        }

        public T DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                // Replaces the current data directly, bypassing the Data setter, its events and
                // its collection subscription.
                _defaultValue = value;
                _data = _defaultValue;
            }
        }

        #endregion

        #region Data

        public T Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Uses object.Equals, so lists are compared by reference and assigning the same
                // list does nothing.
                var isValueChanged = !object.Equals(_data, value);
                if (!isValueChanged)
                    return;

                // Unhooks the old collection so its changes no longer recompute IsEmpty.
                if (_data is INotifyCollectionChanged collection)
                    collection.CollectionChanged -= OnDataCollectionChanged;

                var oldValue = this._data;
                var eventNewValue = value;

                _data = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDataLoaded));

                NotifyAboutDataChange(oldValue, eventNewValue);

                // Hooking the new collection lets IsEmpty follow items being added or removed,
                // such as load-more pages.
                if (_data is INotifyCollectionChanged collection2)
                    collection2.CollectionChanged += OnDataCollectionChanged;
            }
        }

        /// <summary>
        /// Occurs when data object is changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<T>> DataChanged;

        private void NotifyAboutDataChange(T oldValue, T newValue)
        {
            DataChanged?.Invoke(this, new ValueChangedEventArgs<T>()
            {
                OldValue = oldValue,
                NewValue = newValue,
            });
        }

        /// <summary>
        /// Gets or sets flag indicating whether data was successfully loaded
        /// </summary>
        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            private set { SetProperty(ref _isDataLoaded, value); }
        }

        #endregion

        #region Progress

        /// <summary>
        /// Gets a value indicating that data is loading
        /// </summary>
        public bool IsLoading => IsInitiallyLoading || IsRefreshing || IsRefresingSilently;

        /// <summary>
        /// Gets or sets a value indicating that data is loading
        /// </summary>
        public bool IsInitiallyLoading
        {
            get { return _isLoading; }
            // Every loading flag also raises IsLoading, since that value is derived from all
            // three.
            set { SetProperty(ref _isLoading, value); OnPropertyChanged(nameof(IsLoading)); }
        }

        /// <summary>
        /// Gets or sets a value indicating that data is loading
        /// </summary>
        public bool IsRefresingSilently
        {
            get { return _isRefresingSilently; }
            set { SetProperty(ref _isRefresingSilently, value); OnPropertyChanged(nameof(IsLoading)); }
        }

        /// <summary>
        /// Gets or sets a value indicating that data is refreshing (get's by swipe refresh)
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // Unlike the other flags, this raises change events even when the value stays the
                // same.
                _isRefreshing = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Gets or sets flag indicating that data has loaded and contains no items
        /// </summary>
        public bool IsEmpty
        {
            get { return _isEmpty; }
            set { SetProperty(ref _isEmpty, value); }
        }

        /// <summary>
        /// Gets info about data loading error
        /// </summary>
        public ErrorViewModel Error { get; private set; }

        /// <summary>
        /// Gets info about error that occurred during refreshing
        /// </summary>
        public ErrorViewModel RefreshingError { get; private set; }

        /// <summary>
        /// Gets a value indicating that data has loading error
        /// </summary>
        public bool HasError => Error.HasError || RefreshingError.HasError;
        #endregion

        #region Controlling

        /// <summary>
        /// Returns to the pre-load state; Data is reset last, so listeners of the Data change
        /// already see cleared flags and errors.
        /// </summary>
        public void Clear()
        {
            this.IsRefreshing = false;
            this.IsInitiallyLoading = false;
            this.IsRefresingSilently = false;
            this.IsEmpty = false;
            this.IsDataLoaded = false;

            this.Error.ClearError();
            this.RefreshingError.ClearError();
            this.Data = _defaultValue;
        }

        /// <summary>
        /// Resets data and chages status to loading
        /// </summary>
        public void StartLoading()
        {
            // Old errors are cleared whichever kind of loading follows.
            this.Error.ClearError();
            this.RefreshingError.ClearError();

            // Pull to refresh
            if (this.IsRefreshing && this.IsDataLoaded)
            {
                this.IsRefreshing = true;
                this.IsRefresingSilently = false;
                this.IsInitiallyLoading = false;
                return;
            }

            // Silent refresh
            if (IsDataLoaded && !this.IsEmpty)
            {
                this.IsRefresingSilently = true;
                this.IsRefreshing = false;
                this.IsInitiallyLoading = false;
                return;
            }

            // Initial loading
            this.IsRefresingSilently = false;
            this.IsRefreshing = false;
            this.IsEmpty = false;
            this.Data = _defaultValue;
            this.IsInitiallyLoading = true;
        }

        /// <summary>
        /// Sets error info object depending on current data status.
        /// Calls when load/refresh is finished.
        /// </summary>
        public bool SetResult(T result, Exception ex = null)
        {
            this.IsRefreshing = false;
            this.IsInitiallyLoading = false;
            this.IsRefresingSilently = false;

            // Any result other than the default value counts as data, even when an exception is
            // also given.
            var isDataUpdated = !object.Equals(result, _defaultValue);
            if (isDataUpdated)
            {
                IsDataLoaded = true;
                Data = result;
            }

            if (ex != null)
            {
                // IsDataLoaded may have just been set above. A failed request that still delivered
                // data, such as a cache fallback, is therefore shown as a refreshing error with
                // the data kept.
                if (IsDataLoaded)
                {
                    // Trying to refresh
                    RefreshingError.DisplayError(ex);
                    Error.DisplayError(null);
                }
                else
                {
                    // Initial loading
                    RefreshingError.DisplayError(null);
                    Error.DisplayError(ex);
                }
            }
            else
            {
                // Success marks data as loaded even when the result is the default value, which
                // then reads as empty.
                IsDataLoaded = true;
                RefreshingError.DisplayError(null);
                Error.DisplayError(null);
                Data = result;
            }

            DetermineIsEmpty();

            return ex == null;
        }

        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DetermineIsEmpty();
        }

        private void DetermineIsEmpty()
        {
            // IsEmpty is only set when there is no initial-load error. Null data is empty, an
            // ICollection is empty at Count 0, and any other non-null value is not empty.
            var isEmpty = false;

            if (!Error.HasError)
            {
                if (_data == null)
                {
                    isEmpty = true;
                }
                else
                {
                    if (_data is System.Collections.ICollection collection)
                        isEmpty = collection.Count == 0;
                }
            }

            this.IsEmpty = isEmpty;
        }

        #endregion


    }

    /// <summary>
    /// Text and icon for the placeholder shown when data is empty.
    /// </summary>
    public class EmptyDataViewModel : ObservableObject
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public string Icon { get; set; }
    }
}
