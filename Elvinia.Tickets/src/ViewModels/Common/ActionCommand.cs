/*
 * Wraps a synchronous or asynchronous delegate as an ICommand whose busy state can be observed
 * through property notifications. Execute and ExecuteAsync first check CanExecute, then raise a
 * busy counter around the awaited delegate and fire CanExecuteChanged before and after, so bound
 * controls query the command again. While the counter is above zero and ShouldLockWhileExecuting
 * is true, CanExecute returns false and further calls do nothing. Parameters arrive as object and
 * are cast or converted to T before either delegate sees them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class ActionCommand<T> : ObservableObject, ICommand
    {
        bool _isExecuting;
        /// <summary>
        /// Counts overlapping runs; with locking off, two concurrent runs give 2 and IsExecuting
        /// stays true until both finish.
        /// </summary>
        int _busyCount;
        readonly Func<T, Task> _executeAction;
        readonly Func<T, bool> _canExecuteFunc;

        public ActionCommand(Action<T> action) : this(parameter =>
        {
            action(parameter); 
            // Synchronous actions are adapted by returning an already completed task, so every
            // constructor ends in the asynchronous one.
            return Task.FromResult(false);
        },null)
        {
        }

        public ActionCommand(Action<T> action, Func<T, bool> canExecute) : this(parameter =>
        {
            action(parameter);
            return Task.FromResult(false);
        },canExecute)
        {
        }

        public bool ShouldLockWhileExecuting { get; set; } = true;
        public ActionCommand(Func<T, Task> asyncAction, Func<T, bool> canExecute = null)
        {
            _executeAction = asyncAction;
            _canExecuteFunc = canExecute;
            // The command listens to its own event so each notification also raises
            // PropertyChanged for CanExecuteDefault.
            CanExecuteChanged += OnCanExecuteChanged;
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("CanExecuteDefault");
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting
        {
            get { return _isExecuting; }
            set { SetProperty(ref _isExecuting, value, "IsExecuting"); }
        }

        public bool CanExecuteDefault => CanExecute(default(T));

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public async Task ExecuteAsync(object parameter)
        {
            // Checked before the counter changes, so a refused call neither runs the delegate nor
            // notifies listeners.
            if (!CanExecute(parameter)) return;

            try
            {
                AddBusyCount(1);
                NotifyCanExecuteChanged();

                var parameterConv = TryConvertParameter(parameter);
                await _executeAction(parameterConv);
            }
            finally
            {
                // Runs even when conversion or the delegate throws, so the counter drops back and
                // listeners are told the command is available again.
                AddBusyCount(-1);
                NotifyCanExecuteChanged();
            }
        }

        public bool CanExecute(object parameter)
        {
            if (ShouldLockWhileExecuting && IsExecuting)
                return false;

            if (_canExecuteFunc == null) return true;

            var parameterConv = TryConvertParameter(parameter);
            return _canExecuteFunc(parameterConv);
        }

        private void AddBusyCount(int addedValue)
        {
            _busyCount += addedValue;
            IsExecuting = _busyCount > 0;
        }

        /// <summary>
        /// Simply invoke the "CanExecuteChanged"-event.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A null parameter yields default(T); for T int, "5" goes through Convert.ChangeType and
        /// gives 5, while null gives 0.
        /// </summary>
        private T TryConvertParameter(object parameterfObj)
        {
            T parameterConv = default(T);

            if (parameterfObj != null)
            {
                if (parameterfObj is T)
                {
                    parameterConv = (T)parameterfObj;
                }
                else
                {
                    parameterConv = (T)Convert.ChangeType(parameterfObj, typeof(T));
                }
            }

            return parameterConv;
        }
    }
}
