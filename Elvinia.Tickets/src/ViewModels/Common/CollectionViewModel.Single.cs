using Elvinia.Tickets.Services;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// A list whose rows show the API models themselves.
    /// </summary>
    public abstract class CollectionViewModel<T> : CollectionViewModel<T, T>
    {
        protected CollectionViewModel()
        {
        }

        protected CollectionViewModel(ISnackbarService snackbarService) : base(snackbarService)
        {
        }

        protected override T ConvertItem(T item) => item;

        protected override T ConvertItemBack(T item) => item;
    }
}
