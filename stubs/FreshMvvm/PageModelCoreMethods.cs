// Stand-in for the unserved package FreshMvvm: pushes and pops the pages of page models through the
// named navigation service of the current page model, or the current page's own navigation.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _currentPage;
        private readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = pageModel;
            PageLifecycle.Watch(Application.Current);
        }

        private INavigation Navigation => (_currentPage ?? Application.Current.MainPage).Navigation;

        public Task PushPageModel<T>(bool animate) where T : FreshBasePageModel
        {
            return PushPageModel<T>(null, false, animate);
        }

        public Task PushPageModel<T>(object data = null, bool isModal = false, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel(typeof(T), data, _currentPageModel);
            return PushPage(page, isModal, animate);
        }

        public async Task<string> PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel(typeof(T), data, _currentPageModel);
            var container = new FreshNavigationContainer(page, Guid.NewGuid().ToString());
            await PushNewNavigationServiceModal(container, page.GetModel(), animate);
            return container.NavigationServiceName;
        }

        public Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService, FreshBasePageModel basePageModel, bool animate = true)
        {
            if (basePageModel != null)
            {
                basePageModel.CurrentNavigationServiceName = newNavigationService.NavigationServiceName;
                basePageModel.PreviousNavigationServiceName = _currentPageModel.CurrentNavigationServiceName;
                basePageModel.PreviousPageModel = _currentPageModel;
            }
            return PushPage((Page)newNavigationService, true, animate);
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            var service = FreshIOC.ResolveNavigationService(_currentPageModel.CurrentNavigationServiceName);
            if (service != null)
                return service.PopPage(modal, animate);
            return modal ? Navigation.PopModalAsync(animate) : Navigation.PopAsync(animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            // ReverseInit runs after the pop here; FreshMvvm calls it on the previous page model
            // before popping.
            await PopPageModel(modal, animate);
            if (data != null)
                _currentPageModel.PreviousPageModel?.ReverseInit(data);
        }

        /// <summary>
        /// Removes the nearest page of T below the current page (all of them with removeAll); the
        /// current page itself stays for the pop that follows.
        /// </summary>
        public void RemoveFromNavigation<T>(bool removeAll = false) where T : FreshBasePageModel
        {
            var navigation = Navigation;
            foreach (var page in navigation.NavigationStack.Reverse().ToList())
            {
                if (page != _currentPage && page.BindingContext is T)
                {
                    navigation.RemovePage(page);
                    if (!removeAll)
                        break;
                }
            }
        }

        private Task PushPage(Page page, bool modal, bool animate)
        {
            var service = FreshIOC.ResolveNavigationService(_currentPageModel.CurrentNavigationServiceName);
            if (service != null)
                return service.PushPage(page, page.GetModel(), modal, animate);
            // With no service of that name this stub pushes on the page's own navigation;
            // FreshMvvm resolves the service from its container and fails when none is registered.
            return modal ? Navigation.PushModalAsync(page, animate) : Navigation.PushAsync(page, animate);
        }
    }
}
