using System;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Interactivity
{
    /// <summary>
    /// Platform touch listener for one element: the platform attaches it and raises Tapped,
    /// PointerPressed and PointerReleased.
    /// </summary>
    public abstract class TouchListenerBase
    {
        public event EventHandler Tapped;

        public event EventHandler PointerPressed;

        public event EventHandler PointerReleased;

        public abstract void Attach(VisualElement element);

        protected void RaiseTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        protected void RaisePointerPressed()
        {
            PointerPressed?.Invoke(this, EventArgs.Empty);
        }

        protected void RaisePointerReleased()
        {
            PointerReleased?.Invoke(this, EventArgs.Empty);
        }
    }
}
