// Stand-in for the Android device/SDK surface (Android.Views): views that hold their state, a view tree, touch
// dispatch (a touch listener or the Touch event first, then OnTouchEvent, which clicks on Up; a view group lets
// OnInterceptTouchEvent take the event before its children) and a gesture detector for taps and scrolls. Nothing
// is laid out or drawn: a view is never measured (size 0) and sits at the window's origin.
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public interface IViewParent
    {
        IViewParent Parent { get; }

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        private IOnClickListener _clickListener;
        private IOnTouchListener _touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public IViewParent Parent { get; internal set; }

        public Drawable Background { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Pressed { get; set; }

        public StateListAnimator StateListAnimator { get; set; }

        public int PaddingTop { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MeasuredHeight => 0;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<GenericMotionEventArgs> GenericMotion;

        // Resource 0 clears the background; the headless app has no drawable resources to set.
        public void SetBackgroundResource(int resid)
        {
            Background = null;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingTop = top;
            PaddingBottom = bottom;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            _clickListener = l;
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
            _touchListener = l;
        }

        public void GetLocationInWindow(int[] location)
        {
            location[0] = 0;
            location[1] = 0;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (_touchListener != null && _touchListener.OnTouch(this, e))
            {
                return true;
            }
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (_clickListener == null)
            {
                return false;
            }
            if (e.ActionMasked == MotionEventActions.Up)
            {
                _clickListener.OnClick(this);
            }
            return true;
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public GenericMotionEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();
        private IOnHierarchyChangeListener _hierarchyChangeListener;
        private bool _disallowIntercept;

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
            _hierarchyChangeListener?.OnChildViewAdded(this, child);
        }

        public void SetOnHierarchyChangeListener(IOnHierarchyChangeListener listener)
        {
            _hierarchyChangeListener = listener;
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            _disallowIntercept = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        // Views overlap at the origin, so the topmost child that handles the event gets it.
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                _disallowIntercept = false;
            }
            if (_disallowIntercept || !OnInterceptTouchEvent(e))
            {
                for (var i = _children.Count - 1; i >= 0; i--)
                {
                    if (_children[i].DispatchTouchEvent(e))
                    {
                        return true;
                    }
                }
            }
            return base.DispatchTouchEvent(e);
        }

        public interface IOnHierarchyChangeListener
        {
            void OnChildViewAdded(View parent, View child);

            void OnChildViewRemoved(View parent, View child);
        }
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        Mask = 0xff
    }

    public enum TextAlignment
    {
        Inherit = 0
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent(action, x, y);
        }
    }

    // Reports a press (OnDown), a tap (OnSingleTapUp, then OnSingleTapConfirmed: there is no double-tap wait) and
    // moves past the touch slop (OnScroll, which ends the tap).
    public class GestureDetector : Java.Lang.Object
    {
        private const float TouchSlop = 16f;

        private readonly IOnGestureListener _listener;
        private MotionEvent _down;
        private MotionEvent _last;
        private bool _scrolling;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            _listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    _down = _last = e;
                    _scrolling = false;
                    return _listener.OnDown(e);
                case MotionEventActions.Move when _down != null:
                    _scrolling |= Math.Abs(e.GetX() - _down.GetX()) > TouchSlop || Math.Abs(e.GetY() - _down.GetY()) > TouchSlop;
                    var scrolled = _scrolling && _listener.OnScroll(_down, e, _last.GetX() - e.GetX(), _last.GetY() - e.GetY());
                    _last = e;
                    return scrolled;
                case MotionEventActions.Up when _down != null && !_scrolling:
                    _down = null;
                    var handled = _listener.OnSingleTapUp(e);
                    return (_listener as SimpleOnGestureListener)?.OnSingleTapConfirmed(e) == true || handled;
                default:
                    _down = null;
                    return false;
            }
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }

            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }

            public virtual void OnShowPress(MotionEvent e)
            {
            }

            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnDoubleTap(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnDoubleTapEvent(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnSingleTapConfirmed(MotionEvent e)
            {
                return false;
            }
        }
    }
}
