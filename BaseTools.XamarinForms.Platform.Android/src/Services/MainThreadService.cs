using System;
using BaseTools.Core.Threading;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.Platform.Services
{
    /// <summary>
    /// The main thread as Xamarin.Forms' platform sees it: posting goes to its queue, so an action
    /// posted from the main thread runs after the current work.
    /// </summary>
    public class MainThreadService : IMainThreadService
    {
        public bool IsMainThread => !Device.IsInvokeRequired;

        public void BeginPostToMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
