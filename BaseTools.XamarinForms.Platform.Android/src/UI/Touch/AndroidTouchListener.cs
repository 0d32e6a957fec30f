/*
 * Turns native Android touches on an element's view into pressed, released and tapped
 * notifications. Attach starts a RendererTracker, and whenever the renderer changes, the handlers
 * move from the old renderer's ViewGroup to the new one, together with a fresh GestureDetector.
 * The detector's Down raises pointer-pressed, and Up or Cancel in HandleTouch raise
 * pointer-released. A confirmed single tap raises Tapped and fires the element's Xamarin.Forms tap
 * recognizers on the main thread.
 */
using Android.Text;
using Android.Views;
using BaseTools.Core.Utility;
using BaseTools.XamarinForms.Platform.Rendering;
using BaseTools.XamarinForms.UI.Interactivity;
using Java.Lang;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.UI.Touch
{
    public class AndroidTouchListener : TouchListenerBase
    {
        /// <summary>
        /// Gesture state is held for one native view at a time; these fields are replaced on each
        /// attach and cleared on detach.
        /// </summary>
        RendererTracker _rendererTracker;
        EventBasedGestureListener _gestureListener;
        GestureDetector _gestureDetector;

        /// <summary>
        /// Вешает обработчик на указанный элемент. 
        /// </summary>
        public override void Attach(VisualElement element)
        {
            _rendererTracker = new RendererTracker(element);
            _rendererTracker.RendererChanged += OnRendererChanged;
            // StartListen reports an already existing renderer at once, so the handlers reach the
            // native view even when Attach runs after rendering.
            _rendererTracker.StartListen();
        }

        void OnRendererChanged(object sender, RendererChangedEventArgs e)
        {
            // The old view is unhooked before the new one is hooked, because the detector fields
            // hold only one listener at a time and the new attach replaces them.
            if (e.OldRenderer != null)
            {
                OnRendererDetaching(e.OldRenderer);
            }
            if (e.NewRenderer != null)
            {
                OnRendererAttached(e.NewRenderer);
            }
        }

        void OnRendererDetaching(IVisualElementRenderer oldRenderer)
        {
            // DetachNativeControl dereferences the listener and the detector, so it runs only when
            // an earlier attach has set them up.
            if (oldRenderer != null && _gestureListener != null)
            {
                var vg = oldRenderer.ViewGroup;
                DetachNativeControl(vg);
            }
        }

        void OnRendererAttached(IVisualElementRenderer newRenderer)
        {
            var vg = newRenderer.ViewGroup;
            AttachNativeControl(vg);
        }

        void OnControlAttachedToWindow(object sender, Android.Views.View.ViewAttachedToWindowEventArgs e)
        {
            var vg = (ViewGroup)sender;
            AttachNativeControl(vg);
        }

        void OnControlDetachedToWindow(object sender, Android.Views.View.ViewDetachedFromWindowEventArgs e)
        {
            var vg = (ViewGroup)sender;
            DetachNativeControl(vg);
        }

        /// <summary>
        /// Each attach builds a new listener and detector bound to this view's context, mapping
        /// Down to pointer-pressed and SingleTapConfirmed to the tap.
        /// </summary>
        void AttachNativeControl(Android.Views.View nativeControl)
        {
            _gestureListener = new EventBasedGestureListener();
            _gestureListener.Down += OnPressed;
            _gestureListener.SingleTapConfirmed += OnNativeControlClick;
            _gestureDetector = new GestureDetector(nativeControl.Context, _gestureListener); 
            nativeControl.GenericMotion += HandleGenericMotion;
            nativeControl.Touch += HandleTouch;
        }

        /// <summary>
        /// Unhooks the view, then disposes the detector and the listener. After disposal the
        /// listener's callbacks return early, so events still in flight raise nothing.
        /// </summary>
        void DetachNativeControl(Android.Views.View nativeControl)
        {
            nativeControl.GenericMotion -= HandleGenericMotion;
            nativeControl.Touch -= HandleTouch;
            _gestureListener.Down -= OnPressed;
            _gestureListener.SingleTapConfirmed -= OnNativeControlClick;
            _gestureDetector.Dispose();
            _gestureListener.Dispose();
            _gestureListener = null;
            _gestureDetector = null;
        }

        void SendXamarinFormsTapGestureTapped()
        {
            var view = _rendererTracker?.VisualElement as Xamarin.Forms.View;
            if (view != null)
            {
                SendTapGestureTappedToView(view);
            }
        }

        void SendTapGestureTappedToView(Xamarin.Forms.View view)
        {
            if (view.GestureRecognizers != null)
            {
                // Every TapGestureRecognizer on the view fires once per confirmed single tap;
                // other recognizer types are skipped by the cast.
                foreach (var nextRecognizer in view.GestureRecognizers)
                {
                    var recognizer = nextRecognizer as TapGestureRecognizer;
                    recognizer?.SendTapped(view);
                }
            }
        }

        /// <summary>
        /// GestureDetector confirms a single tap only after the double-tap timeout passes without a
        /// second tap, so this runs a little after the finger lifts. The work is posted to the main
        /// thread.
        /// </summary>
        void OnNativeControlClick(object sender, MotionEvent e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                RaiseTapped();
                SendXamarinFormsTapGestureTapped();
            });
        }

        void OnPressed(object sender, MotionEvent e)
        {
            RaisePointerPressed();
        }

        /// <summary>
        /// Дополнительный перехватчик, который позволяет перехватывать события не только клика, но и нажатия
        /// </summary>
        void HandleTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            // Released is raised before the detector sees the event, both for a lift and for a
            // cancelled gesture, so a pressed state ends even when no tap follows.
            if ((int)e.Event.ActionMasked == (int)MotionEventActions.Up ||
                (int)e.Event.ActionMasked == (int)MotionEventActions.Cancel)
            {
                RaisePointerReleased();
            }

            try
            {
                // Exceptions from the detector are swallowed so that the event is still marked
                // handled below.
                _gestureDetector?.OnTouchEvent(e.Event);
            }
            catch { } // не понятно, возможно, я некорректно реализовал анализ касаний  

            // Marking every event handled, including the down event, makes Android keep delivering
            // the rest of the gesture to this view.
            e.Handled = true;
        }

        void HandleGenericMotion(object sender, Android.Views.View.GenericMotionEventArgs e)
        {
            // Generic motion events go to the same detector, and the view reports them handled
            // only when the detector did.
            e.Handled = _gestureDetector.OnTouchEvent(e.Event);
        }
    }

    /// <summary>
    /// Forwards each SimpleOnGestureListener callback to a matching .NET event after calling the
    /// base method, and returns the base result. Once disposed, every callback returns false, or
    /// nothing, without raising events.
    /// </summary>
    public class EventBasedGestureListener : global::Android.Views.GestureDetector.SimpleOnGestureListener
    {
        public EventBasedGestureListener()
        {
        }

        /// <summary>
        /// Constructor with the JNI handle signature that the Xamarin.Android runtime uses when it
        /// needs a managed peer for an existing Java object.
        /// </summary>
        public EventBasedGestureListener(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
        {
        }

        private bool IsDisposed { get; set; }

        public event EventHandler<MotionEvent> LongPress;
        public event EventHandler<MotionEvent> DoubleTap;
        public event EventHandler<MotionEvent> DoubleTapEvent;
        public event EventHandler<MotionEvent> SingleTapUp;
        public event EventHandler<MotionEvent> Down;
        public event EventHandler Fling;
        public event EventHandler Scroll;
        public event EventHandler<MotionEvent> ShowPress;
        public event EventHandler<MotionEvent> SingleTapConfirmed;

        public override void OnLongPress(MotionEvent e)
        {
            if (IsDisposed)
            {
                return;
            }

            base.OnLongPress(e);
            EventHelper.CallEvent(LongPress, this, e);
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnDoubleTap(e);
            EventHelper.CallEvent(DoubleTap, this, e);
            return handled;
        }

        public override bool OnDoubleTapEvent(MotionEvent e)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnDoubleTapEvent(e);
            EventHelper.CallEvent(DoubleTapEvent, this, e);
            return handled;
        }

        public override bool OnSingleTapUp(MotionEvent e)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnSingleTapUp(e);
            EventHelper.CallEvent(SingleTapUp, this, e);
            return handled;
        }

        public override bool OnDown(MotionEvent e)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnDown(e);
            EventHelper.CallEvent(Down, this, e);
            return handled;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnFling(e1, e2, velocityX, velocityY);
            EventHelper.CallEvent(Fling, this, EventArgs.Empty);
            return handled;
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnScroll(e1, e2, distanceX, distanceY);
            EventHelper.CallEvent(Scroll, this, EventArgs.Empty);
            return handled;
        }

        public override void OnShowPress(MotionEvent e)
        {
            if (IsDisposed)
            {
                return;
            }

            base.OnShowPress(e);
            EventHelper.CallEvent(ShowPress, this, e);
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            if (IsDisposed)
            {
                return false;
            }

            var handled = base.OnSingleTapConfirmed(e);
            EventHelper.CallEvent(SingleTapConfirmed, this, e);
            return handled;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Set after base disposal; any callbacks the detector still delivers check this flag
            // and stop.
            IsDisposed = true;
        }
    }
}
