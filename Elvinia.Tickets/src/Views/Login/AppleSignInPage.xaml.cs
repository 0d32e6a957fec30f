using System;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppleSignInPage : ContentPage
	{
		public AppleSignInViewModel ViewModel => (AppleSignInViewModel)BindingContext;
		
		public AppleSignInPage()
		{
			InitializeComponent();
		}
		
		void OnCancellableNavigating(object sender, WebNavigatingEventArgs e)
		{
			// This handler acts only on Android; other platforms rely on OnNavigating.
			if (Device.RuntimePlatform != Device.Android)
				return;

			HandleNavigation(e);
		}

		void OnNavigating(object sender, WebNavigatingEventArgs e)
		{
			HandleNavigation(e);
		}

		void HandleNavigation(WebNavigatingEventArgs e)
		{
			if (e.Url.StartsWith("cpapplesignincallback://"))
			{
				ViewModel.SignInComplete(e.Url);
				// Cancelling keeps the web view from trying to load the custom-scheme URL.
				e.Cancel = true;
			}
			
			if (e.NavigationEvent != WebNavigationEvent.NewPage)
				return;

			Uri.TryCreate(e.Url, UriKind.Absolute, out var url);
		}

		void OnNavigated(object sender, WebNavigatedEventArgs e)
		{
		}
	}
}
