// Stand-in for the Android device/SDK surface (Android.Views): views that hold their state, a view tree found by
// id, touch dispatch (a touch listener or the Touch event first, then OnTouchEvent, which clicks on Up; a view
// group lets OnInterceptTouchEvent take the event before its children), a gesture detector for taps and scrolls,
// the window manager's display, and layout resources inflated into view trees. Nothing is laid out or drawn: a
// view has no size of its own (Measure takes only exact sizes) and sits at the window's origin.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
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

        public int Id { get; set; }

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Clickable { get; set; }

        public bool Enabled { get; set; } = true;

        public bool IsFocused { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int MinimumHeight { get; set; }

        public float ScaleY { get; set; } = 1f;

        public int ScrollX { get; set; }

        public int ScrollY { get; set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Pressed { get; set; }

        public StateListAnimator StateListAnimator { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<GenericMotionEventArgs> GenericMotion;

        // Resource 0 clears the background; the headless app has no drawable resources to set.
        public void SetBackgroundResource(int resid)
        {
            Background = null;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            // The right padding is dropped and there is no PaddingRight, while Android keeps all
            // four sides.
            PaddingLeft = left;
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

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewTraversal(id) as T;
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        public bool RequestFocus()
        {
            // This always focuses the view and returns true, and no other view loses focus.
            // Android refuses a view that is not focusable or not visible, and returns false.
            IsFocused = true;
            return true;
        }

        // Nothing is laid out, so there is no layout pass to request.
        public void RequestLayout()
        {
        }

        public void BringToFront()
        {
            (Parent as ViewGroup)?.MoveToFront(this);
        }

        // A view has no content size of its own: only an exact size is taken.
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = MeasureSpec(widthMeasureSpec);
            MeasuredHeight = MeasureSpec(heightMeasureSpec);
        }

        private static int MeasureSpec(int spec)
        {
            // An AtMost spec gives 0 here, where Android's default measuring takes the spec's
            // size. An Unspecified spec also gives 0, rather than the minimum size.
            return (spec & unchecked((int)0xC0000000)) == (int)MeasureSpecMode.Exactly ? spec & 0x3FFFFFFF : 0;
        }

        protected virtual void OnConfigurationChanged(Configuration newConfig)
        {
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
            // Clickable and Enabled are not checked here. Any view with a click listener or Click
            // handler takes the event and clicks on Up, even when disabled. Android decides by the
            // clickable flags and performs no click on a disabled view.
            if (_clickListener == null && Click == null)
            {
                return false;
            }
            if (e.ActionMasked == MotionEventActions.Up)
            {
                _clickListener?.OnClick(this);
                Click?.Invoke(this, EventArgs.Empty);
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

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public void AddView(View child)
        {
            // A child that already has a parent is taken without being removed from the old one,
            // where Android throws an IllegalStateException.
            _children.Add(child);
            child.Parent = this;
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            _hierarchyChangeListener?.OnChildViewAdded(this, child);
        }

        internal void MoveToFront(View child)
        {
            _children.Remove(child);
            _children.Add(child);
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }

        // Called by a layout pass; the headless device runs none.
        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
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
                // Every event, not only Down, is offered to the children afresh, whatever its
                // position. No touch target is kept, and no Cancel is sent when the group starts
                // to intercept. Android sends the later events of a gesture to the child that took
                // the Down.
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

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000)
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        ImmersiveSticky = 0x1000
    }

    // An activity's window; its attributes hold the screen brightness it asks for (none: the system's).
    public class Window : Java.Lang.Object
    {
        internal Window()
        {
        }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public const float BrightnessOverrideNone = -1f;

        public WindowManagerLayoutParams()
            : base(MatchParent, MatchParent)
        {
        }

        public float ScreenBrightness { get; set; } = BrightnessOverrideNone;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            var device = Android.App.Application.Context.Resources.DisplayMetrics;
            // Only these four fields are copied, while Android also fills the density dpi and the
            // x and y dpi.
            outMetrics.Density = device.Density;
            outMetrics.ScaledDensity = device.ScaledDensity;
            outMetrics.WidthPixels = device.WidthPixels;
            outMetrics.HeightPixels = device.HeightPixels;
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
        /// <summary>
        /// This is a fixed 16 pixels, where Android takes the slop from the view configuration.
        /// OnShowPress, OnLongPress and OnFling are never called here, though Android calls them
        /// after timeouts and on a fast lift.
        /// </summary>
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

namespace Android.StandIn
{
    // Inflates the app's layout resources: Resources/layout/<name>.xml, embedded in the assembly that holds the
    // context's class, found by the name its Resource.Layout id has there. Each element becomes the view class of
    // that simple name, with the Resource.Id its android:id names and its child elements as children.
    internal static class Layouts
    {
        private static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";

        public static Android.Views.View Inflate(Context context, int layoutId)
        {
            var assembly = context.GetType().Assembly;
            var name = ResourceClass(assembly, "Layout").GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (int)f.GetValue(null) == layoutId).Name;
            using (var stream = assembly.GetManifestResourceStream("Resources/layout/" + name + ".xml"))
            {
                return Create(context, XElement.Load(stream), assembly);
            }
        }

        private static Android.Views.View Create(Context context, XElement element, Assembly assembly)
        {
            var className = element.Name.LocalName.Substring(element.Name.LocalName.LastIndexOf('.') + 1);
            var type = typeof(Android.Views.View).Assembly.GetTypes().First(t => t.Name == className && typeof(Android.Views.View).IsAssignableFrom(t));
            var view = (Android.Views.View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(AndroidNamespace + "id");
            if (id != null)
            {
                view.Id = (int)ResourceClass(assembly, "Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            }
            foreach (var child in element.Elements())
            {
                ((Android.Views.ViewGroup)view).AddView(Create(context, child, assembly));
            }
            return view;
        }

        private static Type ResourceClass(Assembly assembly, string kind)
        {
            return assembly.GetTypes().First(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
        }
    }
}
