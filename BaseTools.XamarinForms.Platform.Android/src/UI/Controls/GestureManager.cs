/*
 * A renderer passes each native MotionEvent to OnTouchEvent. The Down event records the press
 * point and a new gesture id. Move, Up and Cancel act only while that press is active, and they
 * read the element's recognizers afresh every time. The return value tells the caller whether a
 * recognizer took the event. The press point and the _isDown and _isPanning flags live on the
 * instance, so each renderer needs its own manager; the id counter is shared by all managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.UI.Controls
{
    /// <summary>
    /// Feeds a renderer's native touches to the gesture recognizers of its element: a drag past the
    /// touch slop drives the PanGestureRecognizers (totals in dp from the press point), a release
    /// without a drag fires the single-tap TapGestureRecognizers.
    /// </summary>
    public class GestureManager
    {
        #region Constant Fields

        /// <summary>
        /// Compared against distances in dp, not pixels.
        /// </summary>
        private const double TouchSlopDp = 8;

        private readonly IVisualElementRenderer _renderer;

        #endregion

        #region Private fields

        /// <summary>
        /// Static, so gesture ids stay distinct across every manager. Each Down increments it.
        /// </summary>
        private static int _lastGestureId;
        private int _gestureId;
        private float _downX;
        private float _downY;
        /// <summary>
        /// Move, Up and Cancel are ignored unless a Down started the current press.
        /// </summary>
        private bool _isDown;
        private bool _isPanning;

        #endregion

        #region Constructors

        public GestureManager(IVisualElementRenderer renderer)
        {
            _renderer = renderer;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true when the event was part of a gesture one of the recognizers took.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            var view = _renderer.Element as Xamarin.Forms.View;
            if (view == null || !view.IsEnabled || view.InputTransparent)
            {
                // A disabled or input-transparent element lets the event go unhandled and leaves
                // the gesture state as it is.
                return false;
            }

            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    _downX = e.GetX();
                    _downY = e.GetY();
                    _isDown = true;
                    _isPanning = false;
                    _gestureId = ++_lastGestureId;
                    // The Down itself is never reported as handled.
                    return false;

                case MotionEventActions.Move when _isDown:
                    var context = _renderer.View.Context;
                    // FromPixels makes the totals density-independent. On a 3x screen, a 24 px
                    // drag becomes 8 dp, which is not below the slop and so starts a pan.
                    var totalX = context.FromPixels(e.GetX() - _downX);
                    var totalY = context.FromPixels(e.GetY() - _downY);

                    if (!_isPanning)
                    {
                        if (Math.Abs(totalX) < TouchSlopDp && Math.Abs(totalY) < TouchSlopDp)
                        {
                            return false;
                        }

                        // From now on the slop is not checked again. Totals still run from the
                        // press point, so the first SendPan already carries at least 8 dp on one
                        // axis.
                        _isPanning = true;
                        foreach (var pan in GetRecognizers<PanGestureRecognizer>(view))
                        {
                            pan.SendPanStarted(view, _gestureId);
                        }
                    }

                    // The list is fetched again, so a recognizer added by a PanStarted handler
                    // also gets this update.
                    foreach (var pan in GetRecognizers<PanGestureRecognizer>(view))
                    {
                        pan.SendPan(view, totalX, totalY, _gestureId);
                    }
                    // Every move past the slop counts as handled, even when the element has no pan
                    // recognizers.
                    return true;

                case MotionEventActions.Up when _isDown:
                    _isDown = false;
                    if (_isPanning)
                    {
                        foreach (var pan in GetRecognizers<PanGestureRecognizer>(view))
                        {
                            pan.SendPanCompleted(view, _gestureId);
                        }
                        return true;
                    }

                    // Only single-tap recognizers fire. Those that require two or more taps are
                    // never served.
                    var taps = GetRecognizers<TapGestureRecognizer>(view).Where(t => t.NumberOfTapsRequired == 1).ToList();
                    foreach (var tap in taps)
                    {
                        tap.SendTapped(view);
                    }
                    // A release counts as handled only if at least one tap recognizer fired.
                    return taps.Count > 0;

                case MotionEventActions.Cancel when _isDown:
                    _isDown = false;
                    if (_isPanning)
                    {
                        foreach (var pan in GetRecognizers<PanGestureRecognizer>(view))
                        {
                            pan.SendPanCanceled(view, _gestureId);
                        }
                    }
                    // Reports the cancel as handled only when it ended a pan.
                    return _isPanning;
            }

            return false;
        }

        #endregion

        #region Private methods

        private static List<T> GetRecognizers<T>(Xamarin.Forms.View view)
        {
            // Copied, because a handler may change the element's recognizers.
            return view.GestureRecognizers.OfType<T>().ToList();
        }

        #endregion
    }
}
