/*
 * Holds navigation state shared across the app: core navigation methods bound to the main page,
 * plus a current page and view model that callers set themselves.
 */
using FreshMvvm;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class NavigationService
    {
        class NavigationViewModel : FreshBasePageModel { }

        private IPageModelCoreMethods _coreMethods;

        public IPageModelCoreMethods CoreMethods
        {
            get
            {
                // Built on first access around the MainPage at that moment, then cached, so a
                // later MainPage change is not picked up.
                if (_coreMethods == null)
                    _coreMethods = new PageModelCoreMethods(Application.Current.MainPage, new NavigationViewModel());
                return _coreMethods;

            }
        }

        public Page CurrentPage { get; set; }
        public ViewModelBase CurrentViewModel { get; set; }
    }
}
