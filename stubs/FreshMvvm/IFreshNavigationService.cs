// Stand-in for the unserved package FreshMvvm: a named navigation stack page models push onto.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshNavigationService
    {
        string NavigationServiceName { get; }

        Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true);

        Task PopPage(bool modal = false, bool animate = true);
    }
}
