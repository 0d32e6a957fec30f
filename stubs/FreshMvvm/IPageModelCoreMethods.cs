// Stand-in for the unserved package FreshMvvm: the navigation calls a page model makes.
using System.Threading.Tasks;

namespace FreshMvvm
{
    /// <summary>
    /// Only part of FreshMvvm's interface, which also has DisplayAlert and PopToRoot.
    /// </summary>
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(bool animate) where T : FreshBasePageModel;

        Task PushPageModel<T>(object data = null, bool isModal = false, bool animate = true) where T : FreshBasePageModel;

        Task<string> PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel;

        Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService, FreshBasePageModel basePageModel, bool animate = true);

        Task PopPageModel(bool modal = false, bool animate = true);

        Task PopPageModel(object data, bool modal = false, bool animate = true);

        void RemoveFromNavigation<T>(bool removeAll = false) where T : FreshBasePageModel;
    }
}
