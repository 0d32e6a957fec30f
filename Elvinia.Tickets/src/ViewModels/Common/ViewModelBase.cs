/*
 * Shared base for page models, built on FreshMvvm, that keeps a tree of child view models in step
 * with its page's life cycle: appearing and disappearing pages switch the active flag and
 * navigation hooks down through every child. It also handles busy state, errors from API calls,
 * alert and confirm dialogs that can be dismissed together, and screen logging. Injected services
 * are filled in by the constructor, so subclasses can use them right away. Errors end up in one of
 * three places: an alert, a toast, or ErrorMessage for a full-screen error view.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BaseTools.Core.Attributes;
using BaseTools.Core.DI;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using FreshMvvm;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Common
{
    public abstract class ViewModelBase : FreshBasePageModel
    {
        #region Fields & Properties
        /// <summary>
        /// Child view models get the parent's active state, navigation hooks and CoreMethods, so
        /// subclasses add to this list to have children follow the page.
        /// </summary>
        protected List<ViewModelBase> ChildrenViewModels { get; set; }
        /// <summary>
        /// Holds one token per open alert or confirm dialog so DismissAllAlerts can cancel them
        /// all; each dialog method removes and disposes its own token.
        /// </summary>
        private readonly List<CancellationTokenSource> _alertCancellationsCollection;
        private bool _isViewModelActive;
        private bool _isRootViewModel;
        public virtual bool IsViewModelActive
        {
            get => IsPageActive;
        }
        public virtual bool IsPageActive
        {
            get => _isViewModelActive;
            // Children are updated only when the value really changes, so setting the same value
            // twice does not walk the tree again.
            protected set
            {
                if (SetProperty(ref _isViewModelActive, value))
                {
                    OnPropertyChanged(nameof(IsViewModelActive));
                    foreach (var child in ChildrenViewModels)
                        child.IsPageActive = value;
                }
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            // IsBusy and IsNotBusy set each other. The chain stops after one round trip because
            // SetProperty returns false once the paired value already matches.
            set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    IsNotBusy = !_isBusy;
                }
            }
        }

        private bool _isNotBusy = true;
        public bool IsNotBusy
        {
            get => _isNotBusy;
            set
            {
                if (SetProperty(ref _isNotBusy, value))
                {
                    IsBusy = !_isNotBusy;
                }
            }
        }

        private string _pageName;
        public string PageName
        {
            get => _pageName;
            set => SetProperty(ref _pageName, value);
        }

        protected CancellationTokenSource WebRequestCancellationTokenSource { get; set; }

        private bool _hasRetryNetworkErrorButton = true;
        public bool HasRetryNetworkErrorButton
        {
            get => _hasRetryNetworkErrorButton;
            set => SetProperty(ref _hasRetryNetworkErrorButton, value);
        }
    
        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value); 
        }
        #endregion

        #region Commands
        public virtual void CancelWebRequests()
        {
            WebRequestCancellationTokenSource?.Cancel();
        }
        public ActionCommand RetryApiRequestCommand { get; private set; }

        public ActionCommand<bool> GoBackCommand { get; protected set; }
        #endregion

        #region Services
        [AutofacResolve]
        public IElviniaAnalyticsService AnalyticsService { get; set; }
        [AutofacResolve]
        public IUserDialogs DialogsService { get; set; }

        #endregion Services

        #region Constructor

        /// <summary>
        /// Injection runs first, so AnalyticsService and DialogsService are set before any subclass
        /// constructor code runs.
        /// </summary>
        protected ViewModelBase()
        {
            AutofacResolver.InjectProperties(this);

            RetryApiRequestCommand = new ActionCommand(RetryApiRequestAsync);
         
            GoBackCommand = new ActionCommand<bool>(GoBack);

            ChildrenViewModels = new List<ViewModelBase>();
            _alertCancellationsCollection = new List<CancellationTokenSource>();
        }

        /// <summary>
        /// Only view models that go through Init are marked as root, so only they register
        /// themselves with the navigation service when they appear.
        /// </summary>
        public override void Init(object initData)
        {
            _isRootViewModel = true;
            base.Init(initData);

            FillCoreMethods(CoreMethods);
        }

        /// <summary>
        /// Passes this page's CoreMethods down to every child and grandchild, so nested view models
        /// can navigate. Children added after Init do not receive it.
        /// </summary>
        private void FillCoreMethods(IPageModelCoreMethods coreMethods)
        {
            foreach (var child in ChildrenViewModels)
            {
                child.CoreMethods = CoreMethods;
                child.FillCoreMethods(coreMethods);
            }
        }
        #endregion


        #region Life cycle
        /// <summary>
        /// Steps run in this order: register as current if root, then turn on the active flag
        /// (which reaches the children), then run the navigation hooks, then log the screen.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (_isRootViewModel)
            {
                var navigationService = ServiceFactory.Instance.Resolve<Services.NavigationService>();
                navigationService.CurrentViewModel = this;
                navigationService.CurrentPage = CurrentPage;
            }

            IsPageActive = true;
            OnNavigatedToView();
            LogCurrentScreen();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            IsPageActive = false;
            OnNavigatedFromView();
        }

        protected virtual void OnNavigatedToView()
        {
            foreach (var child in ChildrenViewModels)
                child.OnNavigatedToView();
        }

        protected virtual void OnNavigatedFromView()
        {
            foreach (var child in ChildrenViewModels)
                child.OnNavigatedFromView();
        }
        #endregion

        #region Messaging
        public virtual void OnViewModelMessageReceived(object param)
        {
        }
        #endregion

       
        #region Navigation

        /// <summary>
        /// The null-conditional calls make this do nothing on a view model that never received
        /// CoreMethods.
        /// </summary>
        public virtual void GoBack(bool isModal = false)
        {
            if (isModal)
                CoreMethods?.PopPageModel(true);
            else
                CoreMethods?.PopPageModel();
        }

        public virtual void HandleBackNavigation()
        {
        }
        #endregion

        #region Handling async requests

        /// <summary>
        /// Telling both commands that their can-execute state changed makes bound controls check
        /// them again after the busy flag flips.
        /// </summary>
        protected virtual void UpdateBusyState(bool isBusy)
        {
            IsBusy = isBusy;
            RetryApiRequestCommand.NotifyCanExecuteChanged();
            GoBackCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Clears the full-screen error set by ShowNetworkError. Overrides are expected to repeat
        /// the failed request.
        /// </summary>
        protected virtual void RetryApiRequestAsync()
        {
            ErrorMessage = null;
        }

        /// <summary>
        /// Exceptions that arrive after the page has gone inactive are dropped, so no dialog or
        /// error text shows for a page that is no longer visible.
        /// </summary>
        protected async void HandleApiException(Exception apiException, ErrorViewType errorViewType = ErrorViewType.Fullscreen)
        {
            //Ignore requests after view model is no longer active
            if (!IsViewModelActive)
                return;

            DialogsService.HideLoading();
            var message = ErrorMessageUtility.GetErrorMessage(apiException);

         
            await ShowNetworkError(message, errorViewType);
        }

        /// <summary>
        /// Unlike HandleApiException, this always shows an alert, even when the view model is
        /// inactive, and callers can await it.
        /// </summary>
        protected async Task HandleApiExceptionAsync(Exception apiException)
        {
            DialogsService.HideLoading();
            var message = ErrorMessageUtility.GetErrorMessage(apiException);

            await ShowNetworkError(message, ErrorViewType.Alert);
        }

        #endregion

        #region Property change helper methods

        /// <summary>
        /// Stores the value and raises PropertyChanged only when object.Equals reports a
        /// difference, and returns true in that case. Setters rely on this result to run follow-up
        /// work once.
        /// </summary>
        protected virtual bool SetProperty<T>(
            ref T storage,
            T value,
            [CallerMemberName] string propertyName = null)
        {
            var hasPropertyChanged = false;

            if (!Equals(storage, value))
            {
                storage = value;
                OnPropertyChanged(propertyName);
                hasPropertyChanged = true;
            }

            return hasPropertyChanged;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region User dialogs

        /// <summary>
        /// Registers a fresh token before showing the alert so DismissAllAlerts can close it. When
        /// cancelled, the exception is swallowed unless throwExceptionIfCancelled is true, and the
        /// finally block removes and disposes the token either way.
        /// </summary>
        protected async Task ShowAlert(
            string message,
            string title = null,
            string okText = null,
            bool throwExceptionIfCancelled = false)
        {
            var cancelTokenSource = new CancellationTokenSource();
            _alertCancellationsCollection.Add(cancelTokenSource);
            try
            {
                await DialogsService.AlertAsync(
                    message: message,
                    title: title,
                    okText: okText,
                    cancelToken: cancelTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                if (throwExceptionIfCancelled)
                    throw;
            }
            finally
            {
                _alertCancellationsCollection.Remove(cancelTokenSource);
                cancelTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Works the same way as ShowAlert. A confirm that is cancelled without rethrowing returns
        /// false, the same result as the user tapping cancel.
        /// </summary>
        protected async Task<bool> ShowConfirm(
            string message,
            string title = null,
            string okText = null,
            string cancelText = null,
            bool throwExceptionIfCancelled = false)
        {
            var cancelTokenSource = new CancellationTokenSource();
            _alertCancellationsCollection.Add(cancelTokenSource);
            var result = false;
            try
            {
                result = await DialogsService.ConfirmAsync(
                    message: message,
                    title: title,
                    okText: okText,
                    cancelText: cancelText,
                    cancelToken: cancelTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                if (throwExceptionIfCancelled)
                    throw;
            }
            finally
            {
                _alertCancellationsCollection.Remove(cancelTokenSource);
                cancelTokenSource?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Cancels every dialog currently registered. Each dialog's own finally block takes its
        /// token out of the list.
        /// </summary>
        protected void DismissAllAlerts()
        {
            for (var i = 0; i < _alertCancellationsCollection.Count; i++)
            {
                _alertCancellationsCollection[i]?.Cancel();
            }
        }
        #endregion

        #region Analytics
        /// <summary>
        /// With no override name, the runtime class name is logged. For example, a subclass named
        /// TicketsViewModel logs "TicketsViewModel" along with the optional parameter.
        /// </summary>
        protected virtual void LogCurrentScreen(string parameter = null, string overrideScreenName = null)
        {
            if (string.IsNullOrEmpty(overrideScreenName))
            {
                var name = GetType().Name;
                AnalyticsService.FirebaseAnalytics.LogScreen(name, parameter);
            }
            else
            {
                AnalyticsService.FirebaseAnalytics.LogScreenWithName(overrideScreenName);
            }
        }
        #endregion

        /// <summary>
        /// Fullscreen only sets ErrorMessage for the page to display, and RetryApiRequestAsync
        /// clears it again. Any other ErrorViewType value shows nothing.
        /// </summary>
        private async Task ShowNetworkError(string message, ErrorViewType errorViewType)
        {
            switch (errorViewType)
            {
                case ErrorViewType.Alert:
                    await ShowAlert(message, StringResources.Common_ErrorTitle);
                    break;
                case ErrorViewType.Toast:
                    DialogsService.Toast(message);
                    break;
                case ErrorViewType.Fullscreen:
                    ErrorMessage = message;
                    break;
            }
        }

        public Task ExecuteActionSafe(Func<Task> unsafeAction)
        {
            return ExecuteAction(null, unsafeAction);
        }
        
        /// <summary>
        /// A null options object means the defaults: show loading with the please-wait text.
        /// Exceptions are shown as an alert only while the view model is active. HandleApiException
        /// is not awaited, and the finally block hides loading even when ShouldShowLoading was
        /// false.
        /// </summary>
        public async Task ExecuteAction(ExecutionSettings options, Func<Task> unsafeAction)
        {
            if(options == null)
                options = new ExecutionSettings();

            if (options.ShouldShowLoading)
            {
                DialogsService.ShowLoading(options.ProgressMessage);
            }
            try
            {
                await unsafeAction.Invoke();
            }
            catch(Exception e)
            {
                if(IsViewModelActive)
                    HandleApiException(e,ErrorViewType.Alert);
            }
            finally
            {
                DialogsService.HideLoading();
            }
        }

        public Task ShowModalPage<T>(object initData = null) where T : FreshBasePageModel
        {
            // The resolved page is wrapped in a new navigation container named after its type's
            // full name, so the modal gets its own navigation stack.
            var page = FreshPageModelResolver.ResolvePageModel<T>(initData);
            var container = new FreshNavigationContainer(page, page.GetType().FullName);
            return CoreMethods.PushNewNavigationServiceModal(container, page.GetModel());
        }

        /// <summary>
        /// The defaults apply when ExecuteAction receives null: a loading indicator with the shared
        /// please-wait message.
        /// </summary>
        public class ExecutionSettings
        {
            public bool ShouldShowLoading { get; set; } = true;
            public string ProgressMessage { get; set; } = StringResources.Common_PleaseWait;
        }
    }
}
