/*
 * Extends the Forms web view with a loading flag, navigation and error commands, a headers
 * property, and cookie clearing that can be requested before a native control is supplied. Until
 * ApplyNativeControl is called, a stub records a cookie-clear request, and when a real control
 * arrives the stub passes that request on to it. Navigation handlers are attached only while the
 * view has a parent. They set IsLoading and route each navigation result to either
 * LoadingErrorCommand or NavigatedCommand.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using BaseTools.Core.Utility;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
	/// <summary>
	/// ClearCookies only sets a flag here, because no native control exists yet to act on.
	/// </summary>
	internal class CustomWebViewNativeStub : ICustomWebViewNativeControl
	{
		public bool ShouldClearCookies { get; private set; }

		public void ClearCookies()
		{
			this.ShouldClearCookies = true;
		}

		/// <summary>
		/// Hands a pending cookie-clear request to the control that replaces this stub, and does
		/// nothing for null.
		/// </summary>
		public void ApplyDefaultValues(ICustomWebViewNativeControl newController)
		{
			if (newController == null)
			{
				return;
			}

			if (this.ShouldClearCookies)
			{
				newController.ClearCookies();
			}
		}
	}

    public class CustomWebView : WebView
    {
		/// <summary>
		/// Starts as a stub so that ClearCookies works before ApplyNativeControl supplies a real
		/// control.
		/// </summary>
		private ICustomWebViewNativeControl _nativeControl = new CustomWebViewNativeStub();

		public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create("IsLoading", typeof(bool), typeof(CustomWebView), false, BindingMode.TwoWay);

		public static readonly BindableProperty NavigatedCommandProperty = BindableProperty.Create("NavigatedCommand", typeof(ICommand), typeof(CustomWebView), null, BindingMode.OneWay);

		public static readonly BindableProperty LoadingErrorCommandProperty = BindableProperty.Create("LoadingErrorCommand", typeof(ICommand), typeof(CustomWebView), null, BindingMode.OneWay);

		public static readonly BindableProperty HeadersProperty = BindableProperty.Create("Headers", typeof(IDictionary<string, string>), typeof(CustomWebView), null, BindingMode.OneWay);

		/// <summary>
		/// When set, ApplyNativeControl clears cookies on the control held before the swap. If that
		/// control is a stub, the request reaches the new control through ApplyDefaultValues.
		/// </summary>
		public bool ShouldCleanCookies { get; set; }

	    public void ClearCookies()
	    {
		    this._nativeControl.ClearCookies();
	    }

	    public event EventHandler<WebNavigatingEventArgs> CancellableNavigationStarted;

	    internal void NotifyAboutCancellation(WebNavigatingEventArgs args)
	    {
		    this.CancellableNavigationStarted?.Invoke(this, args); 
	    }

	    public void ApplyNativeControl(ICustomWebViewNativeControl nativeControl)
	    {
		    if (this.ShouldCleanCookies)
		    {
			    this.ClearCookies();
		    }

		    // Falling back to a fresh stub keeps _nativeControl from ever being null.
		    if (nativeControl == null)
		    {
			    nativeControl = new CustomWebViewNativeStub();
		    }

		    // Only a stub carries pending state to hand over, so a previous real control gives
		    // null here and nothing is copied.
		    CustomWebViewNativeStub oldController = this._nativeControl as CustomWebViewNativeStub;

		    this._nativeControl = nativeControl;

		    oldController?.ApplyDefaultValues(nativeControl);
	    }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public async Task<string> LoadPageContent()
        {
            string content = await EvaluateJavaScriptAsync("document.documentElement.outerHTML;");
            if (! string.IsNullOrEmpty(content))
            {
                try
                {
                    content = System.Text.RegularExpressions.Regex.Unescape(content);
                }
                catch (ArgumentException)
                {
                    // Sequences that cannot be turned back are left as they came.
                }
            }
            return content;
        }

        public ICommand LoadingErrorCommand
        {
            get => (ICommand)GetValue(LoadingErrorCommandProperty);
            set => SetValue(LoadingErrorCommandProperty, value);
        }

        public ICommand NavigatedCommand
        {
            get => (ICommand)GetValue(NavigatedCommandProperty);
            set => SetValue(NavigatedCommandProperty, value);
        }

        public IDictionary<string, string> Headers
        {
            get { return (IDictionary<string, string>)GetValue(HeadersProperty); }
            set { SetValue(HeadersProperty, value); }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Handlers are removed when the view loses its parent, so a detached view stops
            // updating IsLoading.
            if (Parent == null)
            {
                Navigating -= OnNavigating;
                Navigated -= OnNavigated;
            }
            else
            {
                Navigating += OnNavigating;
                Navigated += OnNavigated;
            }
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            IsLoading = true;
        }

        private void OnNavigated(System.Object sender, WebNavigatedEventArgs e)
        {
            IsLoading = false;

            // Timeout and Failure pass the result value to LoadingErrorCommand. Any other result,
            // such as Success or Cancel, goes to NavigatedCommand with the whole event args.
            if (e.Result == WebNavigationResult.Timeout ||
                e.Result == WebNavigationResult.Failure)
            {
                LoadingErrorCommand?.Execute(e.Result);

                return;
            }

            this.NavigatedCommand.InvokeSafe(e);
        }
    }
}
