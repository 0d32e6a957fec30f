/*
 * Placeholder tab page whose ShowModalPage resolves the page for T, wraps it in its own navigation
 * container named after the page's type and pushes it modally through the owning tab container.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Navigation
{
    public class TabBarModalContainerPage<T> : ContentPage, ITabBarModalContainerPage where T : FreshBasePageModel
    {
        private readonly CustomFreshTabbedFONavigationContainer _tabbedPage;
        private int _isBusy;

        public TabBarModalContainerPage(CustomFreshTabbedFONavigationContainer tabbedPage)
        {
            _tabbedPage = tabbedPage;
        }

        public async Task ShowModalPage()
        {
            // The exchange lets only one call run at a time; a call made while a push is still
            // awaited returns at once.
            if (Interlocked.Exchange(ref _isBusy, 1) != 0)
                return;

            Page page = FreshPageModelResolver.ResolvePageModel<T>();
            var navigationContainer = new FreshNavigationContainer(page, page.GetType().FullName);
            var model = page.GetModel();
            model.CurrentNavigationServiceName = navigationContainer.NavigationServiceName;
            // The model's current service is the new modal container and its previous service is
            // the tab container.
            model.PreviousNavigationServiceName = _tabbedPage.NavigationServiceName;
            await _tabbedPage.PushPage(navigationContainer, null, true, true);
            Interlocked.Exchange(ref _isBusy, 0);
        }
    }
}
