/*
 * Tracks which page is on screen by mirroring the page hierarchy as a chain of trackers rooted at
 * the current Application. Each tracker subscribes to its page's navigation events, and when its
 * current page changes it releases its child tracker, signals completion, and creates a new child
 * if the new page is itself a container. Start and completion events bubble up the chain, so the
 * root reports navigation anywhere below it and callers can await the end of a navigation.
 * CurrentPage follows the chain to its deepest tracker.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.Views.Navigation
{
    public abstract class NavigationTracker
    {
        private static Application _lastApplication;
        private static NavigationTracker _instance;

        private readonly Element _page;
        private TaskCompletionSource<bool> _taskSource;

        public static NavigationTracker Instance
        {
            get
            {
                // The root tracker is rebuilt whenever Application.Current differs from the one
                // last seen, so a new application gets fresh subscriptions; with no application,
                // TryCreate yields null and so does Instance.
                if (_lastApplication != Application.Current)
                {
                    _lastApplication = Application.Current;
                    _instance = TryCreate(_lastApplication);
                }
                return _instance;
            }
        }

        public static NavigationTracker TryCreate(Element page)
        {
            // Only flyout, navigation and tabbed pages and the application get a tracker; plain
            // pages and null yield null, which ends the chain.
            if (page is FlyoutPage flyout)
                return new MasterDetailPageTracker(flyout);

            if (page is NavigationPage navPage)
                return new NavigationPageTracker(navPage);

            if (page is TabbedPage tabbedPage)
                return new TabbedPageTracker(tabbedPage);

            if (page is Application app)
                return new AppNavigationTracker(app);

            return null;
        }

        /// <summary>
        /// The subclasses clear this list before each TryAddChild, so it holds at most one tracker,
        /// the one for the container currently shown.
        /// </summary>
        protected List<NavigationTracker> Children { get; set; } = new List<NavigationTracker>();

        protected NavigationTracker(Element page)
        {
            _page = page;
        }

        public Task WaitUntilNavigationFinished()
        {
            // All callers share one pending task until the next NotifyAboutNavigation completes it
            // with true and clears the source; a call after that gets a new task, which stays
            // pending until another navigation finishes.
            if (_taskSource == null)
                _taskSource = new TaskCompletionSource<bool>();
            return _taskSource.Task;
        }

        public bool IsNavigationInProgress { get; set; }
        public event EventHandler NavigationStarted;
        public event EventHandler Navigated;

        protected void NotifyAboutNavigationStarted()
        {
            IsNavigationInProgress = true;
            NavigationStarted?.Invoke(this, EventArgs.Empty);
        }

        protected void NotifyAboutNavigation()
        {
            IsNavigationInProgress = false;
            _taskSource?.SetResult(true);
            _taskSource = null;
            Navigated?.Invoke(this, EventArgs.Empty);
        }

        public Element CurrentPage
        {
            get
            {
                // For an application whose MainPage is a FlyoutPage with a NavigationPage as
                // Detail showing a ContentPage, the chain is app, flyout and navigation tracker;
                // the last has no child because TryCreate returns null for the ContentPage, so its
                // ActualPage, that ContentPage, is returned.
                var element = ActualPage;
                if (Children.Count > 0)
                    element = Children[Children.Count - 1].CurrentPage;
                return element;
            }
        }

        public Element ActualPage { get; protected set; }

        protected void TryAddChild(Page child)
        {
            var tracker = TryCreate(child);
            if (tracker != null)
            {
                // Child events are raised again by this tracker, so start and end notifications
                // reach the root from any depth.
                tracker.NavigationStarted += OnChildNavigationStarted;
                tracker.Navigated += OnChildNavigated;
                Children.Add(tracker);
            }
        }

        private void OnChildNavigationStarted(object sender, EventArgs e)
        {
            NotifyAboutNavigationStarted();
        }

        private void OnChildNavigated(object sender, EventArgs e)
        {
            NotifyAboutNavigation();
        }

        protected virtual void Release()
        {
            ReleaseChildren();
        }

        protected void ReleaseChildren()
        {
            // Unsubscribing first stops a released child from raising events into this tracker;
            // Release then recurses down the chain.
            foreach (var child in Children)
            {
                child.NavigationStarted -= OnChildNavigationStarted;
                child.Navigated -= OnChildNavigated;
                child.Release();
            }
            Children.Clear();
        }
    }

    public class NavigationPageTracker : NavigationTracker
    {
        private readonly NavigationPage _page;

        public NavigationPageTracker(NavigationPage page) : base(page)
        {
            _page = page;

            _page.Popped += Page_Popped;
            // Pushes, pops and pops to root all end in the same rebuild: drop the old child,
            // signal completion, point ActualPage at the new top page and track it if it is a
            // container.
            _page.Pushed += Page_Popped;
            _page.PoppedToRoot += Page_Popped;
            _page.PushRequested += Page_NavigationStarted;
            _page.PopToRootRequested += Page_NavigationStarted;
            _page.PopRequested += Page_NavigationStarted;
            // Falls back to the navigation page itself while it has no current page.
            ActualPage = _page.CurrentPage ?? _page;
            TryAddChild(_page.CurrentPage);
        }

        private void Page_NavigationStarted(object sender, NavigationRequestedEventArgs e)
        {
            NotifyAboutNavigationStarted();
        }

        private void Page_Popped(object sender, NavigationEventArgs e)
        {
            ReleaseChildren();
            NotifyAboutNavigation();
            ActualPage = _page.CurrentPage ?? _page;
            TryAddChild(_page.CurrentPage);
        }

        protected override void Release()
        {
            _page.PushRequested -= Page_NavigationStarted;
            _page.PopToRootRequested -= Page_NavigationStarted;
            _page.PopRequested -= Page_NavigationStarted;
            _page.Popped -= Page_Popped;
            _page.Pushed -= Page_Popped;
            _page.PoppedToRoot -= Page_Popped;
            base.Release();
        }
    }

    public class MasterDetailPageTracker : NavigationTracker
    {
        private FlyoutPage _page;

        public MasterDetailPageTracker(FlyoutPage page) : base(page)
        {
            _page = page;

            page.PropertyChanged += Page_PropertyChanged;
            ActualPage = page.Detail ?? _page;
            TryAddChild(page.Detail);
        }

        private void Page_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a new Detail counts as navigation, and no start event is raised before it;
            // other property changes are ignored.
            if (e.PropertyName == "Detail")
            {
                ReleaseChildren();
                NotifyAboutNavigation();
                ActualPage = _page.Detail ?? _page;
                TryAddChild(_page.Detail);
            }
        }

        protected override void Release()
        {
            _page.PropertyChanged -= Page_PropertyChanged;
            base.Release();
        }
    }

    public class AppNavigationTracker : NavigationTracker
    {
        private readonly Application _page;

        public AppNavigationTracker(Application page) : base(page)
        {
            _page = page;
            _page.PropertyChanged += Page_PropertyChanged;
            _page.ModalPopped += _page_ModalPopped;
            _page.ModalPushed += _page_ModalPushed;
            // Modal pushes and pops raise the start here and finish through OnMainPageChanged, as
            // a new MainPage does.
            _page.ModalPopping += OnNavigationStarted;
            _page.ModalPushing += _page_ModalPushing;
            ActualPage = (Element)page.MainPage ?? _page;
            TryAddChild(page.MainPage);
        }

        private void _page_ModalPushing(object sender, ModalPushingEventArgs e)
        {
            NotifyAboutNavigationStarted();
        }

        private void OnNavigationStarted(object sender, ModalPoppingEventArgs e)
        {
            NotifyAboutNavigationStarted();
        }

        private void _page_ModalPushed(object sender, ModalPushedEventArgs e)
        {
            OnMainPageChanged();
        }

        private void _page_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            OnMainPageChanged();
        }

        private void Page_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MainPage")
            {
                OnMainPageChanged();
            }
        }

        private void OnMainPageChanged()
        {
            // ActualPage stays MainPage even after a modal push, so the modal page itself is not
            // part of the chain.
            ReleaseChildren();
            NotifyAboutNavigation();
            ActualPage = (Element)_page.MainPage ?? _page;
            TryAddChild(_page.MainPage);
        }

        protected override void Release()
        {
            _page.ModalPopping -= OnNavigationStarted;
            _page.ModalPushing -= _page_ModalPushing;
            _page.PropertyChanged -= Page_PropertyChanged;
            _page.ModalPopped -= _page_ModalPopped;
            _page.ModalPushed -= _page_ModalPushed;
            base.Release();
        }
    }

    public class TabbedPageTracker : NavigationTracker
    {
        private readonly TabbedPage _page;

        public TabbedPageTracker(TabbedPage page) : base(page)
        {
            _page = page;
            page.PropertyChanged += Page_PropertyChanged;
            ActualPage = _page.CurrentPage ?? _page;
            TryAddChild(page.CurrentPage);
        }

        private void Page_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A tab switch counts as a finished navigation without a start event, since nothing
            // here raises one for tab changes.
            if (e.PropertyName == "CurrentPage")
            {
                ReleaseChildren();
                NotifyAboutNavigation();
                ActualPage = _page.CurrentPage ?? _page;
                TryAddChild(_page.CurrentPage);
            }
        }

        protected override void Release()
        {
            _page.PropertyChanged -= Page_PropertyChanged;
            base.Release();
        }
    }
}
