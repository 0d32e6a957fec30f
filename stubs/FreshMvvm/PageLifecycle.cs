// Stand-in for the unserved package FreshMvvm: with no renderer here, modal pushes and pops of the
// app raise Appearing/Disappearing on the page covered or uncovered, as the platform would.
using System.Linq;
using Xamarin.Forms;

namespace FreshMvvm
{
    internal static class PageLifecycle
    {
        private static Application _application;

        public static void Watch(Application application)
        {
            if (application == null || application == _application)
                return;
            _application = application;
            application.ModalPushing += (sender, e) => TopPage(application)?.SendDisappearing();
            application.ModalPushed += (sender, e) => e.Modal.SendAppearing();
            application.ModalPopping += (sender, e) => e.Modal.SendDisappearing();
            application.ModalPopped += (sender, e) => TopPage(application)?.SendAppearing();
        }

        private static Page TopPage(Application application)
        {
            return application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
        }
    }
}
