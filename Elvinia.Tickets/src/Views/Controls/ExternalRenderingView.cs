/*
 * Shows a templated view inside a separate layout, while a hidden twin of the same template sits
 * in this Grid to hold the space and report its position and size. Setting ChildTemplate builds
 * both copies. The measuring twin joins this Grid. The second copy is wrapped in
 * ManuallyMeasuredControl and added to RenderingTarget on the main thread. Size, X/Y and ancestor
 * changes queue a single Arrange pass, which sizes the wrapper to the twin, offsets it by margin
 * when the target is a Grid, fades the twin out and applies the visibility its ancestors give.
 * RenderingTarget follows the GlobalRenderingTarget listener until it is set to something else.
 */
using System;
using BaseTools.XamarinForms.UI.Controls;
using Xamarin.Forms;
using BaseTools.XamarinForms.UI.Extensions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Content written inside this element in XAML is assigned to ChildTemplate.
    /// </summary>
    [ContentProperty(nameof(ChildTemplate))]
    public class ExternalRenderingView : Grid
    {
        /// <summary>
        /// Attached, so it can be set on elements other than this view; it is read through the
        /// listener built in FindGlobalRenderingTarget.
        /// </summary>
        public static BindableProperty GlobalRenderingTargetProperty = BindableProperty.CreateAttached(nameof(GlobalRenderingTarget), typeof(Layout<View>), typeof(ExternalRenderingView), null, BindingMode.TwoWay);

        /// <summary>
        /// The changed callback rebuilds both the measuring twin and the external copy through
        /// OnViewTemplateChanged.
        /// </summary>
        public static BindableProperty ChildTemplateProperty = BindableProperty.Create(nameof(ChildTemplate), typeof(DataTemplate), typeof(ExternalRenderingView), null, BindingMode.TwoWay, null, (s, o, n) => ((ExternalRenderingView)s).OnViewTemplateChanged((DataTemplate)n));
        /// <summary>
        /// The changed callback goes through ExternalLayoutInternal, which moves the wrapper from
        /// the old layout to the new one.
        /// </summary>
        public static BindableProperty RenderingTargetProperty = BindableProperty.Create(nameof(RenderingTarget), typeof(Layout<View>), typeof(ExternalRenderingView), null, BindingMode.TwoWay, null, (s, o, n) => ((ExternalRenderingView)s).ExternalLayoutInternal = (Layout<View>)n);

        public DataTemplate ChildTemplate
        {
            get => (DataTemplate)GetValue(ChildTemplateProperty);
            set => SetValue(ChildTemplateProperty, value);
        }

        public Layout<View> RenderingTarget
        {
            get => (Layout<View>)GetValue(RenderingTargetProperty);
            set => SetValue(RenderingTargetProperty, value);
        }

        public Layout<View> GlobalRenderingTarget
        {
            get => GetGlobalRenderingTarget(this);
            set => SetGlobalRenderingTarget(this, value);
        }

        public static Layout<View> GetGlobalRenderingTarget(BindableObject owner)
        {
            return (Layout<View>)owner.GetValue(GlobalRenderingTargetProperty);
        }

        public static void SetGlobalRenderingTarget(BindableObject owner, Layout<View> layout)
        {
            owner.SetValue(GlobalRenderingTargetProperty, layout);
        }

        private Layout<View> _externalLayout;
        private DataTemplate _template;
        private View _measuringControl;
        /// <summary>
        /// Wrapper around the second template instance that lives in the external layout; null
        /// while there is no template.
        /// </summary>
        private ManuallyMeasuredControl _externalView;

        /// <summary>
        /// Setting the same layout again does nothing; otherwise the old layout is unsubscribed and
        /// loses the wrapper before the new one is attached.
        /// </summary>
        private Layout<View> ExternalLayoutInternal
        {
            get => _externalLayout;
            set
            {
                if (_externalLayout != value)
                {
                    ReleaseExternalLayout();

                    _externalLayout = value;

                    AttachToExternalLayout();
                }
            }
        }

        private AncestorPropertyListener<bool?> _visibilityListener;
        private AncestorsTracker _locationTracker;

        public ExternalRenderingView()
        {
            // Keeps the external copy on the same BindingContext as this view, because it does not
            // inherit it through this view's tree.
            BindingContextChanged += OnBindingContextChanged;

            FindGlobalRenderingTarget();
        }

        private AncestorPropertyListener<Layout<View>> _globalRenderingTargetListener = null;
        private Layout<View> _oldGlobalTarget;

        private void FindGlobalRenderingTarget()
        {
            _globalRenderingTargetListener = new AncestorPropertyListener<Layout<View>>(this, GlobalRenderingTargetProperty, null);
            _globalRenderingTargetListener.ValueChanged += OnGlobalExternalLayoutChanged;
            UpdateGlobalExternalLayout();
        }

        private void OnGlobalExternalLayoutChanged(object sender, EventArgs e)
        {
            UpdateGlobalExternalLayout();
        }

        /// <summary>
        /// Adopts the global target only while RenderingTarget still equals the last global value
        /// seen. Example: both start null, so a global X becomes RenderingTarget. If
        /// RenderingTarget is later set to Y by hand, a new global Z is only recorded, and Y stays.
        /// </summary>
        private void UpdateGlobalExternalLayout()
        {
            if (RenderingTarget != _oldGlobalTarget)
            {
                _oldGlobalTarget = _globalRenderingTargetListener.Value;
            }
            else
            {
                _oldGlobalTarget = _globalRenderingTargetListener.Value;
                RenderingTarget = _oldGlobalTarget;
            }
        }

        /// <summary>
        /// Both copies are released before the new template is stored. The twin is built first, and
        /// CreateExternalView reads ChildTemplate, which already holds the new value.
        /// </summary>
        private void OnViewTemplateChanged(DataTemplate template)
        {
            if (_template != template)
            {
                ReleaseMeasuringControl();
                ReleaseExternalView();

                _template = template;

                UpdateMeasuringControl();

                CreateExternalView();
            }
        }

        private void ReleaseMeasuringControl()
        {
            // The tracker and the listener are created together in UpdateMeasuringControl, so one
            // null check covers both.
            if (_visibilityListener != null)
            {
                _locationTracker.Stop();
                _locationTracker = null;

                _visibilityListener.Stop();
                _visibilityListener.ValueChanged -= OnControlVisibilityChanged;
                _visibilityListener = null;
            }

            if (_measuringControl != null)
            {
                _measuringControl.SizeChanged -= _measuringControl_SizeChanged;
                _measuringControl.PropertyChanged -= _measuringControl_PropertyChanged;
                Children.Remove(_measuringControl);

                // Forgets the last position and size, so a later Arrange at the same place is not
                // skipped.
                InvalidatePreviousArrangement();
            }
            _measuringControl = null;
        }

        private void UpdateMeasuringControl()
        {
            if (_measuringControl != null)
            {
                ReleaseMeasuringControl();
            }

            var template = ChildTemplate;
            if (template != null)
            {
                _measuringControl = TemplateUtility.CreateControlFromTemplate(template);

                _measuringControl.SizeChanged += _measuringControl_SizeChanged;
                _measuringControl.PropertyChanged += _measuringControl_PropertyChanged;

                // The tracker's callbacks hook and unhook the same X/Y handler on the elements
                // passed to them, stopping at a Page.
                _locationTracker = new AncestorsTracker(_measuringControl, p => p is Page, p =>
                {
                    p.PropertyChanged += _measuringControl_PropertyChanged;
                }, p =>
                {
                    p.PropertyChanged -= _measuringControl_PropertyChanged;
                });
                // The predicate yields true for a Page, false for an element with IsVisible false,
                // and null for any other element; UpdateExternalViewVisibility treats a null
                // result as visible.
                _visibilityListener = new AncestorPropertyListener<bool?>(_measuringControl, p =>
                {
                    if ((p as Page) != null)
                    {
                        return true;
                    }
                    else if ((p as VisualElement).IsVisible == false)
                    {
                        return false;
                    }
                    else
                    {
                        return null;
                    }
                }, null, VisualElement.IsVisibleProperty);

                _visibilityListener.ValueChanged += OnControlVisibilityChanged;

                Children.Add(_measuringControl);
                // The twin has no position or size until layout runs, so this only queues an
                // Arrange; the real work follows its SizeChanged and X/Y events.
                TryArrangeOnExternalLayout();
            }
        }

        private void OnControlVisibilityChanged(object sender, EventArgs e)
        {
            UpdateExternalViewVisibility();
        }

        private void ReleaseExternalView()
        {
            if (_externalView != null && _externalLayout != null)
            {
                // Raised around our own edits so OnChildrenChangedInExternalLayout does not react
                // to them.
                _isChildCollectionChangedInternally = true;

                _externalLayout.Children.Remove(_externalView);

                _isChildCollectionChangedInternally = false;
            }

            InvalidatePreviousArrangement();

            _externalView = null;
        }

        private void CreateExternalView()
        {
            if (_externalView != null)
            {
                ReleaseExternalView();
            }

            var template = ChildTemplate;
            if (template != null)
            {
                var realView = TemplateUtility.CreateControlFromTemplate(template);
                _externalView = new ManuallyMeasuredControl() { Content = realView };

                _externalView.BindingContext = BindingContext;
                // Stays hidden until an Arrange has positioned it and set _isControlArranged.
                _externalView.IsVisible = false;

                _externalView.VerticalOptions = LayoutOptions.Start;
                _externalView.HorizontalOptions = LayoutOptions.Start;

                if (_externalLayout != null)
                {
                    // The add is deferred to the main thread, so the layout or the wrapper may
                    // have been released by the time it runs; both are checked again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_externalLayout == null || _externalView == null)
                        {
                            return;
                        }
                        _isChildCollectionChangedInternally = true;

                        _externalLayout.Children.Add(_externalView);

                        _isChildCollectionChangedInternally = false;
                    });
                }

                UpdateExternalViewVisibility();
                TryArrangeOnExternalLayout();
            }
        }

        private void ReleaseExternalLayout()
        {
            // Removes the wrapper from the old layout, but keeps _externalView so
            // AttachToExternalLayout can add the same instance to the new one.
            if (_externalLayout != null)
            {
                ((INotifyCollectionChanged)_externalLayout.Children).CollectionChanged -= OnChildrenChangedInExternalLayout;

                if (_externalView != null)
                {
                    _isChildCollectionChangedInternally = true;

                    _externalLayout.Children.Remove(_externalView);

                    _isChildCollectionChangedInternally = false;
                }
            }
        }

        private void AttachToExternalLayout()
        {
            if (_externalLayout != null)
            {
                if (_externalView != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_externalLayout == null || _externalView == null)
                        {
                            return;
                        }
                        _isChildCollectionChangedInternally = true;

                        _externalLayout.Children.Add(_externalView);

                        _isChildCollectionChangedInternally = false;
                    });
                }

                ((INotifyCollectionChanged)_externalLayout.Children).CollectionChanged += OnChildrenChangedInExternalLayout;

                // The wrapper's position was measured against the previous layout, so the stored
                // arrangement is cleared to force a new one.
                InvalidatePreviousArrangement();
                TryArrangeOnExternalLayout();
            }
        }

        /// <summary>
        /// Set only around collection edits this class makes itself; it filters their
        /// CollectionChanged events.
        /// </summary>
        private bool _isChildCollectionChangedInternally = false;

        private void OnChildrenChangedInExternalLayout(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_isChildCollectionChangedInternally)
            {
                return;
            }
            if (_externalLayout == null)
            {
                return;
            }

            // A change made by other code is answered later on the main thread, after that code's
            // edit has finished.
            Device.BeginInvokeOnMainThread(MoveChildrenToTheEndOfCollection);
        }

        /// <summary>
        /// Keeps wrappers after every other child, which in Xamarin.Forms layouts draws them on
        /// top. Scanning backwards, wrappers after the last non-wrapper child are left alone and
        /// those before it are collected. Example: [A, M1, B, M2] gives candidate M1 and becomes
        /// [A, B, M2, M1].
        /// </summary>
        private void MoveChildrenToTheEndOfCollection()
        {
            if (_externalLayout == null)
            {
                return;
            }

            var children = _externalLayout.Children;

            var firstNonSystemControlIndex = -1;
            var reattachCandidates = new List<ManuallyMeasuredControl>();

            for (int i = children.Count - 1; i >= 0; i--)
            {
                var control = children[i];
                if (firstNonSystemControlIndex < 0)
                {
                    if (control is ManuallyMeasuredControl == false)
                    {
                        firstNonSystemControlIndex = i;
                    }
                }
                else
                {
                    if (control is ManuallyMeasuredControl == true)
                    {
                        reattachCandidates.Add((ManuallyMeasuredControl)control);
                    }
                }
            }

            // Candidates were gathered from the end, so several moved wrappers end up in reverse
            // order.
            if (reattachCandidates.Count > 0)
            {
                _isChildCollectionChangedInternally = true;

                foreach (var candidate in reattachCandidates)
                {
                    children.Remove(candidate);
                    children.Add(candidate);
                }
                _isChildCollectionChangedInternally = false;
            }
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            if (_externalView != null)
            {
                _externalView.BindingContext = BindingContext;
            }
        }

        private void _measuringControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only position changes matter here. Size changes arrive through SizeChanged, and this
            // handler is also hooked on the ancestors handed to the tracker.
            if (e.PropertyName == VisualElement.XProperty.PropertyName ||
                e.PropertyName == VisualElement.YProperty.PropertyName)
            {
                TryArrangeOnExternalLayout();
            }
        }

        private void _measuringControl_SizeChanged(object sender, EventArgs e)
        {
            TryArrangeOnExternalLayout();
        }

        /// <summary>
        /// Enqueues arrangement of the external view.
        /// If an arrangement is already enqueued, the call is dropped
        /// </summary>
        private void TryArrangeOnExternalLayout()
        {
            if (_isArrangementEnqueued)
            {
                return;
            }

            // Cleared at the start of Arrange, so changes that arrive while Arrange runs can queue
            // another pass.
            _isArrangementEnqueued = true;
            Device.BeginInvokeOnMainThread(Arrange);
        }

        /// <summary>
        /// Clears the properties that are used for detecting arrangement changes
        /// When control disappears, we need to clear this value, otherwise the arrangement on same position would be not executed, and the control would stay hidden
        /// </summary>
        private void InvalidatePreviousArrangement()
        {
            _lastPosition = null;
            _lastSize = null;
            _isControlArranged = false;
        }

        private Point? _lastPosition = null;
        private Size? _lastSize = null;
        private bool _isControlArranged = false;

        private void Arrange()
        {
            _isArrangementEnqueued = false;

            if (_externalLayout == null || _measuringControl == null || _externalView == null)
            {
                return;
            }

            // only re-arrange control if size or position have changed
            var shouldRearrange = false;
            var size = new Size(_measuringControl.Width, _measuringControl.Height);
            var relativePosition = _measuringControl.DetermineRelativePosition(_externalLayout);

            // After InvalidatePreviousArrangement both stored values are null, so any measured
            // position counts as a change. A null position after a real one also counts, which
            // lets the hiding branch run.
            if (_lastPosition != relativePosition || _lastSize != size)
            {
                _lastPosition = relativePosition;
                _lastSize = size;
                shouldRearrange = true;
            }

            if (!shouldRearrange)
            {
                return;
            }

            if (relativePosition == null)
            {
                // control is hidden or removed from tree
                _isControlArranged = false;
                // While there is no position the twin is shown at full opacity, because the
                // external copy is hidden.
                _measuringControl.Opacity = 1;
                _externalView.IsVisible = false;
                return;
            }
            else
            {
                _isControlArranged = true;

                // The wrapper ignores layout constraints and reports exactly these values, so it
                // matches the twin's current size.
                _externalView.ExactHeight = size.Height;
                _externalView.ExactWidth = size.Width;
                ((IVisualElementController)_externalView).InvalidateMeasure(InvalidationTrigger.MeasureChanged);

                if (_externalLayout is Grid grid)
                {
                    // Spanning every row and column makes the margin offset start at the top-left
                    // of the whole grid instead of one cell.
                    if (grid.RowDefinitions.Count > 1)
                    {
                        Grid.SetRowSpan(_externalView, grid.RowDefinitions.Count);
                    }

                    if (grid.ColumnDefinitions.Count > 1)
                    {
                        Grid.SetColumnSpan(_externalView, grid.ColumnDefinitions.Count);
                    }

                    _externalView.VerticalOptions = LayoutOptions.Start;
                    _externalView.HorizontalOptions = LayoutOptions.Start;
                    // The position is applied as a top-left margin, which only places the wrapper
                    // correctly with Start alignment set on the line above.
                    _externalView.Margin = new Thickness(relativePosition.Value.X, relativePosition.Value.Y, 0, 0);
                }

                // The twin still takes up space and drives layout, but only the external copy can
                // be seen.
                _measuringControl.Opacity = 0;

                UpdateExternalViewVisibility();
            }
        }

        private void UpdateExternalViewVisibility()
        {
            if (_externalView == null)
            {
                return;
            }

            var value = false;
            if (_isControlArranged && _visibilityListener != null)
            {
                // Shown only when it has been arranged and the ancestor walk gave no false; a null
                // result counts as visible.
                value = _visibilityListener.Value ?? true;
            }

            _externalView.IsVisible = value;
        }

        private bool _isArrangementEnqueued = false;

        /// <summary>
        /// Its size request is exactly ExactWidth by ExactHeight, whatever the constraints.
        /// Negative values are raised to 0 first, and the content is measured with those same
        /// values before the fixed size is returned.
        /// </summary>
        private class ManuallyMeasuredControl : ContentView
        {
            public double ExactWidth { get; set; }
            public double ExactHeight { get; set; }

            protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
            {
                if (ExactWidth < 0)
                {
                    ExactWidth = 0;
                }

                if (ExactHeight < 0)
                {
                    ExactHeight = 0;
                }

                base.OnMeasure(ExactWidth, ExactHeight);

                var size = new Size(ExactWidth, ExactHeight);
                return new SizeRequest(size, size);
            }
        }
    }
}
