// Stand-in for the unserved package FreshMvvm: a NavigationPage registered as a named navigation
// service. With no renderer here, it also raises Appearing/Disappearing on the pages it pushes and
// pops while it is shown, as the platform would.
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage, IFreshNavigationService
    {
        public const string DefaultNavigationServiceName = "DefaultNavigationServiceName";

        private bool _isShown;

        public FreshNavigationContainer(Page page) : this(page, DefaultNavigationServiceName)
        {
        }

        public FreshNavigationContainer(Page page, string navigationPageName) : base(page)
        {
            NavigationServiceName = navigationPageName;
            FreshIOC.RegisterNavigationService(this);
            PageLifecycle.Watch(Application.Current);
            Pushed += (sender, e) =>
            {
                if (!_isShown)
                    return;
                var stack = Navigation.NavigationStack;
                if (stack.Count > 1)
                    stack[stack.Count - 2].SendDisappearing();
                e.Page.SendAppearing();
            };
            Popped += (sender, e) =>
            {
                if (!_isShown)
                    return;
                e.Page.SendDisappearing();
                CurrentPage?.SendAppearing();
            };
        }

        public string NavigationServiceName { get; }

        public virtual Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true)
        {
            return modal ? Navigation.PushModalAsync(page, animate) : Navigation.PushAsync(page, animate);
        }

        /// <summary>
        /// A plain pop at the root of a container shown modally closes the modal.
        /// </summary>
        public virtual Task PopPage(bool modal = false, bool animate = true)
        {
            if (modal || (Navigation.NavigationStack.Count < 2 && Navigation.ModalStack.Contains(this)))
                return Navigation.PopModalAsync(animate);
            return Navigation.PopAsync(animate);
        }

        protected override void OnAppearing()
        {
            _isShown = true;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _isShown = false;
            base.OnDisappearing();
        }
    }
}
