/*
 * Renders SwipeableLayout, a Grid, and negotiates touches with an enclosing Android ListView.
 * Every dispatched touch is also passed to a GestureManager created with this renderer. When the
 * layout's CheckGestureStatus returns false, the parent list is told not to intercept. Otherwise
 * the direction of each move relative to the down point decides: horizontal moves keep the gesture
 * here, and vertical moves let the list take it. The parent list is looked up when the view is
 * attached to a window.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseTools.XamarinForms.UI.Controls;
 using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SwipeableLayout), typeof(BaseTools.XamarinForms.Platform.UI.Controls.SwipeableLayoutRenderer))]
namespace BaseTools.XamarinForms.Platform.UI.Controls
{
    [PreserveAttribute(AllMembers = true)]
    public class SwipeableLayoutRenderer : VisualElementRenderer<Grid>
    {
        #region Constant Fields

        private readonly GestureManager _gestureManager;

        #endregion

        #region Private fields

        private SwipeableLayout _swipeableLayout;
        private Android.Widget.ListView _parentListView;
        private float _touchX;
        private float _touchY;

        #endregion

        #region Constructors
        
        public SwipeableLayoutRenderer(Context context)
            : base(context)
        {
            _gestureManager = new GestureManager(this);
        }

        #endregion

        #region Protected methods

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Grid> e)
        {
            base.OnElementChanged(e);

            _swipeableLayout = e.NewElement as SwipeableLayout;
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Stays null when no ListView encloses this view, and every use of it is
            // null-conditional.
            _parentListView = GetParentListView(this);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // The gesture manager sees each event after the children have, and the dispatch result
            // is returned unchanged.
            var result = base.DispatchTouchEvent(e);

            _gestureManager.OnTouchEvent(e);

            return result;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (!_swipeableLayout.CheckGestureStatus())
            {
                _parentListView?.RequestDisallowInterceptTouchEvent(true);
                return base.OnInterceptTouchEvent(ev);
            }

            switch (ev.ActionMasked)
            {
                case MotionEventActions.Down:
                    _touchX = ev.GetX();
                    _touchY = ev.GetY();
                    break;

                case MotionEventActions.Move:
                    var moveX = ev.GetX();
                    var moveY = ev.GetY();

                    // Ties count as horizontal: a move of 10 px right and 10 px down still stops
                    // the list from intercepting.
                    var isHorizontalMove = System.Math.Abs(_touchX - moveX) >= System.Math.Abs(_touchY - moveY);

                    _parentListView?.RequestDisallowInterceptTouchEvent(isHorizontalMove);
                    break;
            }

            return base.OnInterceptTouchEvent(ev);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Walks up the parent chain recursively. It returns null once it reaches a view with no
        /// parent, so that topmost view is never itself tested, and it also returns null if no
        /// ListView is found on the way.
        /// </summary>
        private Android.Widget.ListView GetParentListView(IViewParent view)
        {
            if (view?.Parent == null)
            {
                return null;
            }

            if (view is Android.Widget.ListView listView)
            {
                return listView;
            }

            return GetParentListView(view.Parent);
        }

        #endregion
    }
}
