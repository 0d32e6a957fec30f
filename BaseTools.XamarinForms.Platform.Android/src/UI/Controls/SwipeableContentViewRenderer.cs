/*
 * Renders a ContentView whose touches can be switched off through InputTransparent while still
 * passing touches to its native child. A hierarchy listener, registered in the constructor, keeps
 * the most recently added child in _contentView and clears it when any child is removed.
 * DispatchTouchEvent always runs the normal dispatch but reports the event as consumed unless the
 * element is input transparent. OnTouchEvent forwards touches to the tracked child, and turning
 * InputTransparent on sends that child a Cancel event so an unfinished gesture ends.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Runtime;
using Android.Views;
using BaseTools.XamarinForms.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace BaseTools.XamarinForms.Platform.UI.Controls
{
    [PreserveAttribute(AllMembers = true)]
    public class SwipeableContentViewRenderer : VisualElementRenderer<ContentView>
    {
        #region Private fields

        private View _contentView;

        #endregion

        #region Constructors

        public SwipeableContentViewRenderer(Context context)
            : base(context)
        {
            SetOnHierarchyChangeListener(new OnHierarchyChangeListener(OnChildAdded, OnChildRemoved));
        }

        #endregion

        #region Protected methods

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            base.DispatchTouchEvent(e);

            // Returning true claims the gesture for this view, so later events in it keep arriving
            // here. Returning false while transparent lets the gesture pass to views underneath.
            return !Element.InputTransparent;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Element.InputTransparent)
            {
                _contentView?.DispatchTouchEvent(e);
            }

            return base.OnTouchEvent(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.InputTransparentProperty.PropertyName && 
                Element.InputTransparent)
            {
                // A Cancel event at time 0 and position 0,0 serves only to end whatever gesture
                // the child was tracking.
                var emptyEvent = MotionEvent.Obtain(0, 0, MotionEventActions.Cancel, 0, 0, 0);
                _contentView?.DispatchTouchEvent(emptyEvent);
            }
        }

        #endregion

        #region Private methods

        private void OnChildAdded(View childView)
        {
            _contentView = childView;
        }

        private void OnChildRemoved(View childView)
        {
            _contentView = null;
        }

        #endregion

        #region Constant classes

        /// <summary>
        /// Adapts Android's hierarchy-change callbacks to two delegates, either of which may be
        /// null.
        /// </summary>
        private class OnHierarchyChangeListener : Java.Lang.Object, IOnHierarchyChangeListener
        {
            private readonly Action<View> _onChildAdded;
            private readonly Action<View> _onChildRemoved;

            public OnHierarchyChangeListener(Action<View> onChildAdded, Action<View> onChildRemoved)
            {
                _onChildAdded = onChildAdded;
                _onChildRemoved = onChildRemoved;
            }

            public void OnChildViewAdded(View parent, View child)
            {
                _onChildAdded?.Invoke(child);
            }

            public void OnChildViewRemoved(View parent, View child)
            {
                _onChildRemoved?.Invoke(child);
            }
        }

        #endregion
    }
}
