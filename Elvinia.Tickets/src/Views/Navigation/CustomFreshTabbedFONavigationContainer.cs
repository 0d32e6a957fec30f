/*
 * Builds the app's tab bar on FreshMvvm's tabbed container and keeps two lists in step:
 * TabbedPages, holding pages or placeholders, and FirstTabbedPage.Children, holding what the bar
 * shows. Init runs from both constructors to hide navigation bars, apply Android tab settings and
 * hook tab changes. Tabs are inserted or removed by index, either as resolved page-model pages or
 * as placeholders whose ShowModalPage pushes their page modally. On a tab change, the outgoing and
 * incoming page models are told in turn if they implement ITabPageModel.
 */
using System;
using FreshMvvm;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Android = Xamarin.Forms.PlatformConfiguration.Android;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Elvinia.Tickets.Views.Navigation
{
    public class CustomFreshTabbedFONavigationContainer : FreshTabbedFONavigationContainer
    {
        /// <summary>
        /// Asks Android to keep up to five tabs on each side of the selected one loaded instead of
        /// recreating them on each switch.
        /// </summary>
        private const int OffscreenPageLimit = 5;
        private ITabPageModel _currentTabPageModel;

        public CustomFreshTabbedFONavigationContainer(string titleOfFirstTab) : base(titleOfFirstTab)
        {
            Init();
        }

        public CustomFreshTabbedFONavigationContainer(string titleOfFirstTab, string navigationServiceName) : base(titleOfFirstTab, navigationServiceName)
        {
            Init();
        }

        private void Init()
        {
            // The inner tabbed page and, at the end, the container itself both hide their
            // navigation bar, so no title bar shows above the tabs.
            FirstTabbedPage.SetValue(NavigationPage.HasNavigationBarProperty, false);

            var p = FirstTabbedPage.On<Android>();
            // https://github.com/xamarin/Xamarin.Forms/issues/1346
            p.SetOffscreenPageLimit(OffscreenPageLimit);
            p.DisableSwipePaging();
            p.SetBarSelectedItemColor(Color.Red);
            p.SetBarItemColor(Color.White);
            FirstTabbedPage.CurrentPageChanged += OnCurrentPageChanged;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void AddModalTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            // The placeholder keeps this container so it can later push its page modally through
            // it.
            var customFreshTabbedFONavContainer = new TabBarModalContainerPage<T>(this);
            (TabbedPages as List<Page>)?.Add(customFreshTabbedFONavContainer);

            //If these are set before the page is added to the list, then it can also load the page in, badly breaking bindings, for the first root page
            customFreshTabbedFONavContainer.Title = title;
            if (!string.IsNullOrWhiteSpace(icon))
                customFreshTabbedFONavContainer.IconImageSource = icon;
            FirstTabbedPage.Children.Add(customFreshTabbedFONavContainer);
        }

        public void InsertModalTab<T>(int index, string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var customFreshTabbedFONavContainer = new TabBarModalContainerPage<T>(this);
            (TabbedPages as List<Page>)?.Insert(index, customFreshTabbedFONavContainer);

            //If these are set before the page is added to the list, then it can also load the page in, badly breaking bindings, for the first root page
            customFreshTabbedFONavContainer.Title = title;
            if (!string.IsNullOrWhiteSpace(icon))
                customFreshTabbedFONavContainer.IconImageSource = icon;
            FirstTabbedPage.Children.Insert(index, customFreshTabbedFONavContainer);
        }

        public Page InsertTab<T>(int index, string title, string icon, object data = null) where T : FreshBasePageModel
        {
            // The data goes to the resolved model, which is then bound to this container's
            // navigation service so its pushes land here.
            Page page = FreshPageModelResolver.ResolvePageModel<T>(data);

            var model = page.GetModel();
            model.CurrentNavigationServiceName = NavigationServiceName;

            (TabbedPages as List<Page>).Insert(index, page);
            // TabbedPages gets the bare page and the bar gets the wrapped one at the same index;
            // RemoveTabAt relies on both lists staying index-aligned.
            Page tabPage = CreateContainerPageSafe(page);
            tabPage.Title = title;
            if (!string.IsNullOrWhiteSpace(icon))
                tabPage.IconImageSource = icon;
            FirstTabbedPage.Children.Insert(index, tabPage);
            return tabPage;
        }

        public void RemoveTabAt(int index)
        {
            (TabbedPages as List<Page>)?.RemoveAt(index);
            FirstTabbedPage.Children.RemoveAt(index);
        }

        internal Page CreateContainerPageSafe(Page page)
        {
            // Pages that are already containers are returned as they are, so none is wrapped
            // twice.
            if (page is NavigationPage || page is FlyoutPage || page is Xamarin.Forms.TabbedPage)
                return page;
            else
                return CreateContainerPage(page);
        }

        private void OnCurrentPageChanged(object sender, EventArgs e)
        {
            if (sender is Xamarin.Forms.TabbedPage tabbedPage)
            {
                // The old model hears it disappeared before the new one hears it appeared; a tab
                // whose model is not ITabPageModel leaves no current model, so the next switch
                // tells nobody it disappeared.
                _currentTabPageModel?.OnTabPageDisappeared();
                _currentTabPageModel = null;

                if (tabbedPage.CurrentPage.GetModel() is ITabPageModel tabPageModel)
                {
                    tabPageModel.OnTabPageAppeared();
                    _currentTabPageModel = tabPageModel;
                }
            }
        }
    }
}
