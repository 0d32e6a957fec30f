using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;
using Elvinia.Tickets.Example;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    /// <summary>
    /// Starts the API stand-in in-process, points the app at it and launches MainActivity on the
    /// device stand-in, on a main thread of its own that keeps pumping. Tests act on the app
    /// through OnMain, as the phone would.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();
        private readonly Thread _mainThread;
        private volatile bool _stopping;
        private readonly DateTime _launched;

        public AppFixture()
        {
            Server = ElviniaApi.ElviniaApiServer.Start(0, testRoutes: true);
            Environment.SetEnvironmentVariable("ELVINIA_API_ADDRESS", ElviniaApi.ElviniaApiServer.AddressOf(Server));

            Exception launchError = null;
            var launched = new ManualResetEventSlim();
            _mainThread = new Thread(() =>
            {
                MainThread.Prepare();
                try
                {
                    AndroidDevice.Launch<MainActivity>();
                }
                catch (Exception e)
                {
                    launchError = e;
                }
                launched.Set();
                while (!_stopping)
                {
                    if (MainThread.RunPending() == 0)
                        Thread.Sleep(5);
                }
            }) { IsBackground = true, Name = "main" };
            _mainThread.Start();
            launched.Wait();
            _launched = DateTime.UtcNow;
            if (launchError != null)
                throw launchError;
        }

        public WebApplication Server { get; private set; }

        /// <summary>
        /// Stops the API stand-in, runs the step while nothing answers at its address, then starts
        /// it again there, freshly seeded.
        /// </summary>
        public void WhileServerStopped(Action step)
        {
            // The Movies page sends the push token 15 s after the start, and nothing there catches a
            // failure to reach the server; the server stops only once that has been sent.
            var wait = _launched.AddSeconds(16) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            var port = new Uri(ElviniaApi.ElviniaApiServer.AddressOf(Server)).Port;
            Server.DisposeAsync().AsTask().Wait();
            try
            {
                step();
            }
            finally
            {
                Server = ElviniaApi.ElviniaApiServer.Start(port, testRoutes: true);
            }
        }

        public ElviniaApi.State State => ElviniaApi.ElviniaApiServer.StateOf(Server);

        /// <summary>
        /// Marks a card payment paid, as the payment provider would, through the stand-in's test route.
        /// </summary>
        public bool MarkPaid(string paymentId) =>
            Http.PostAsync(ElviniaApi.ElviniaApiServer.AddressOf(Server) + "test/orders/" + paymentId + "/paid", null).Result.IsSuccessStatusCode;

        public Phone Phone { get; } = new Phone();

        public T OnMain<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>();
            MainThread.Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void OnMain(Action action) => OnMain(() => { action(); return true; });

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                if (OnMain(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// The current page shows a TModel list that is loaded, with no load running that would
        /// replace it. Read on the main thread, from inside OnMain or WaitFor.
        /// </summary>
        public bool ListLoaded<TModel>()
        {
            if (!(Phone.CurrentPage?.BindingContext is TModel model))
                return false;
            dynamic status = model.GetType().GetProperty("DataStatus").GetValue(model);
            return status.IsDataLoaded && !status.IsLoading;
        }

        /// <summary>
        /// Runs an async step of the app on the main thread and waits for it.
        /// </summary>
        public void OnMainAsync(Func<Task> step)
        {
            OnMain(() => step()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Back to the first screen: signed out, dialogs closed, popups and pushed pages gone, the
        /// Movies tab showing.
        /// </summary>
        public void Reset()
        {
            OnMain(() =>
            {
                foreach (var dialog in Phone.Dialogs.OpenDialogs.ToList())
                    dialog.Dispose();
            });
            var accountService = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<Elvinia.Tickets.Services.IAccountService>();
            if (OnMain(() => accountService.IsLoggedIn))
                OnMainAsync(() => accountService.SignOut());
            OnMainAsync(async () =>
            {
                while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                await ((App)Xamarin.Forms.Application.Current).ResetNavigationStack();
            });
            OnMain(() =>
            {
                var tabs = ((Elvinia.Tickets.Views.Navigation.CustomFreshTabbedFONavigationContainer)Xamarin.Forms.Application.Current.MainPage).FirstTabbedPage;
                tabs.CurrentPage = tabs.Children[0];
            });
        }

        /// <summary>
        /// Signs in through the app's own account service, for jobs that start signed in.
        /// </summary>
        public void SignIn(string email = "demo@tickets.example", string password = "Demo1234")
        {
            var accountService = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<Elvinia.Tickets.Services.IAccountService>();
            OnMainAsync(() => accountService.SignIn(email, password));
        }

        public void Dispose()
        {
            _stopping = true;
            _mainThread.Join(2000);
            Server.DisposeAsync().AsTask().Wait();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
