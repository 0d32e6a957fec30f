using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// List footer bound to a collection view model: a spinner while IsLoadingMore, the
    /// LoadingMoreError with its retry while it has an error, nothing otherwise.
    /// </summary>
    public class LoadingMoreControl : ContentView
    {
        public LoadingMoreControl()
        {
            var indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingMore");
            indicator.SetBinding(IsVisibleProperty, "IsLoadingMore");
            var error = new ErrorView();
            error.SetBinding(BindingContextProperty, "LoadingMoreError");
            error.SetBinding(IsVisibleProperty, "HasError");
            error.SetBinding(ErrorView.ErrorMessageProperty, "ErrorMessage");
            error.SetBinding(ErrorView.RetryCommandProperty, "RetryCommand");
            Content = new StackLayout { Children = { indicator, error } };
        }
    }
}
