// Stand-in for the unserved package FreshMvvm: a navigation stack whose root is a TabbedPage of page
// models; pushed pages cover the tabs. Switching tabs raises Appearing/Disappearing on the tab pages.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshTabbedFONavigationContainer : FreshNavigationContainer
    {
        private readonly List<Page> _tabbedPages = new List<Page>();
        private bool _isTabbedPageShown;
        private Page _selectedTab;

        public FreshTabbedFONavigationContainer(string titleOfFirstTab) : this(titleOfFirstTab, DefaultNavigationServiceName)
        {
        }

        public FreshTabbedFONavigationContainer(string titleOfFirstTab, string navigationServiceName)
            : base(new TabbedPage { Title = titleOfFirstTab }, navigationServiceName)
        {
            FirstTabbedPage = (TabbedPage)RootPage;
            FirstTabbedPage.Appearing += (sender, e) => _isTabbedPageShown = true;
            FirstTabbedPage.Disappearing += (sender, e) => _isTabbedPageShown = false;
            FirstTabbedPage.CurrentPageChanged += (sender, e) =>
            {
                var previous = _selectedTab;
                _selectedTab = FirstTabbedPage.CurrentPage;
                if (!_isTabbedPageShown || previous == _selectedTab)
                    return;
                previous?.SendDisappearing();
                _selectedTab?.SendAppearing();
            };
        }

        public TabbedPage FirstTabbedPage { get; }

        /// <summary>
        /// The tab pages of the page models, index for index with FirstTabbedPage.Children.
        /// </summary>
        public IEnumerable<Page> TabbedPages => _tabbedPages;

        public virtual Page AddTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            page.GetModel().CurrentNavigationServiceName = NavigationServiceName;
            _tabbedPages.Add(page);
            var tabPage = CreateContainerPage(page);
            tabPage.Title = title;
            if (!string.IsNullOrWhiteSpace(icon))
                tabPage.IconImageSource = icon;
            FirstTabbedPage.Children.Add(tabPage);
            return tabPage;
        }

        protected virtual Page CreateContainerPage(Page page)
        {
            return page;
        }

        public Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
        {
            var index = _tabbedPages.FindIndex(p => p.GetModel() is T);
            if (index < 0)
                return Task.FromResult<FreshBasePageModel>(null);
            FirstTabbedPage.CurrentPage = FirstTabbedPage.Children[index];
            return Task.FromResult(_tabbedPages[index].GetModel());
        }
    }
}
