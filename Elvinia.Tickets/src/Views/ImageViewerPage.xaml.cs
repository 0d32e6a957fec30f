/*
 * A full-page image carousel with pinch zoom, double-tap zoom, panning while zoomed and swiping
 * between items while not zoomed. All gestures sit on the carousel's container and share one set
 * of fields: CurrentScale and XOffset/YOffset carry the zoom and translation from one gesture to
 * the next. Pinch and pan set the anchor to the top-left, so translations are clamped between zero
 * and the negative overflow of the scaled content. Double-tap reuses the pinch handler with
 * synthetic events and a null sender, which caps its zoom at 2.5.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static CarouselView.FormsPlugin.Abstractions.IEnumerableExtensions;

namespace Elvinia.Tickets.Views
{
    public partial class ImageViewerPage : ContentPage
    {
        protected const int MinScale = 1;
        protected const int MaxScale = 5;
        /// <summary>
        /// IsZoomed turns true once scale differs from 1 by more than this, e.g. 1.3 counts as
        /// zoomed but 1.2 does not.
        /// </summary>
        protected const double ScaleDetector = 0.25;
        /// <summary>
        /// Horizontal drag distance, in TotalX units, past which a drag counts as a swipe.
        /// </summary>
        protected const double SwipeDetector = 150;

        /// <summary>
        /// Accumulated zoom, kept in [1, 5] by the pinch handler; read by IsZoomed to choose
        /// between panning and swiping.
        /// </summary>
        protected double CurrentScale = 1;
        protected double StartScale = 1;
        protected double StartX;
        protected double StartY;
        protected double SwipeX;
        /// <summary>
        /// Translation saved when a pinch or pan completes; the next gesture starts from it.
        /// </summary>
        protected double XOffset;
        protected double YOffset;
        protected bool IsPanning;
        protected bool IsSwiping;

        public View ImageContent => CarouselView;
        public bool IsZoomed => Math.Abs(CurrentScale - 1) > ScaleDetector;
        public bool IsSwiped => Math.Abs(SwipeX) > SwipeDetector;

        public ImageViewerPage()
        {
            InitializeComponent();

            var pinchGestureRecognizer = new PinchGestureRecognizer();
            pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
            CarouselViewContainer.GestureRecognizers.Add(pinchGestureRecognizer);

            var panGestureRecognizer = new PanGestureRecognizer();
            panGestureRecognizer.PanUpdated += OnPanUpdated;
            CarouselViewContainer.GestureRecognizers.Add(panGestureRecognizer);

            var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapGestureRecognizer.Tapped += OnTapped;
            CarouselViewContainer.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Toggles zoom: when zoomed, it animates back to scale 1 and no translation; otherwise it
        /// animates a zoom toward 2.5 around the centre.
        /// </summary>
        private void OnTapped(object sender, EventArgs e)
        {
            if (IsZoomed)
            {
                var animation = new Animation();
                animation.Add(0, 1, new Animation(i => ImageContent.Scale = i, CurrentScale, 1, Easing.CubicInOut));
                animation.Add(0, 1, new Animation(i => ImageContent.TranslationX = i, ImageContent.TranslationX, 0, Easing.CubicInOut));
                animation.Add(0, 1, new Animation(i => ImageContent.TranslationY = i, ImageContent.TranslationY, 0, Easing.CubicInOut));

                // Runs scale and both translations together for 250 ms; only on completion are the
                // fields reset, so later gestures start from the identity state.
                animation.Commit(this, "ZoomAnimationInitial", 16, 250, null, (i, j) =>
                {
                    CurrentScale = 1;
                    XOffset = 0;
                    YOffset = 0;
                });
            }
            else
            {
                // Scale origin in relative coordinates, i.e. the container's centre.
                Point point = new Point(0.5, 0.5);
                // Started records StartScale and sets the top-left anchor, which the Running steps
                // depend on.
                OnPinchUpdated(null, new PinchGestureUpdatedEventArgs(GestureStatus.Started, CurrentScale, point));
                ImageContent.Animate("ZoomAnimation",
                    i =>
                    {
                        OnPinchUpdated(null, new PinchGestureUpdatedEventArgs(GestureStatus.Running, i, point));
                    },
                    CurrentScale,
                    2.5,
                    16,
                    250,
                    Easing.CubicInOut,
                    (i, j) =>
                    {
                        // Completed stores the final translation as the new offsets.
                        OnPinchUpdated(null, new PinchGestureUpdatedEventArgs(GestureStatus.Completed, i, point));
                    });
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    StartScale = ImageContent.Scale;
                    ImageContent.AnchorX = 0;
                    ImageContent.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // Treats e.Scale as a change since the last update, weighted by StartScale:
                    // start 1, scale 1, e.Scale 1.1 gives 1.1.
                    CurrentScale += (e.Scale - 1) * StartScale;
                    // A null sender marks a synthetic double-tap event and caps scale at 2.5
                    // instead of MaxScale.
                    CurrentScale = Math.Max(MinScale, CurrentScale).Clamp(MinScale, sender == null ? 2.5f : MaxScale);

                    // Converts the container-relative origin into a fraction of the content,
                    // correcting for its current offset; with no offset and equal widths at
                    // StartScale 1, originX stays 0.5.
                    var renderedX = ImageContent.X + XOffset;
                    var deltaX = renderedX / Width;
                    var deltaWidth = Width / (ImageContent.Width * StartScale);
                    var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    var renderedY = ImageContent.Y + YOffset;
                    var deltaY = renderedY / Height;
                    var deltaHeight = Height / (ImageContent.Height * StartScale);
                    var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // Shifts the content so the origin point stays put while scaling: width 400,
                    // originX 0.5, scale 1 to 1.1 gives 0 - 200 * 0.1 = -20.
                    var targetX = XOffset - (originX * ImageContent.Width) * (CurrentScale - StartScale);
                    var targetY = YOffset - (originY * ImageContent.Height) * (CurrentScale - StartScale);

                    // With a top-left anchor, the scaled content may move left by at most its
                    // overflow: width 400 at scale 2.5 allows [-600, 0].
                    ImageContent.TranslationX = targetX.Clamp(-ImageContent.Width * (CurrentScale - 1), 0);
                    ImageContent.TranslationY = targetY.Clamp(-ImageContent.Height * (CurrentScale - 1), 0);

                    ImageContent.Scale = CurrentScale;
                    break;
                case GestureStatus.Completed:
                    XOffset = ImageContent.TranslationX;
                    YOffset = ImageContent.TranslationY;
                    break;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // The same pan gesture pans the image when zoomed and swipes the carousel when not.
            if (IsZoomed)
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        IsPanning = true;
                        // TotalX/TotalY at start are subtracted later, so only movement since
                        // Started counts.
                        StartX = e.TotalX;
                        StartY = e.TotalY;
                        ImageContent.AnchorX = 0;
                        ImageContent.AnchorY = 0;
                        break;
                    case GestureStatus.Running:
                        if (IsPanning)
                        {
                            // Overflow of the scaled content beyond its unscaled size, e.g. scale
                            // 2 and width 400 give 400.
                            var differenceX = ImageContent.Scale * ImageContent.Width - ImageContent.Width;
                            var differenceY = ImageContent.Scale * ImageContent.Height - ImageContent.Height;

                            ImageContent.TranslationX = (XOffset + (e.TotalX - StartX)).Clamp(-differenceX, 0);
                            ImageContent.TranslationY = (YOffset + (e.TotalY - StartY)).Clamp(-differenceY, 0);
                        }
                        break;
                    case GestureStatus.Completed:
                        if (IsPanning)
                        {
                            XOffset = ImageContent.TranslationX;
                            YOffset = ImageContent.TranslationY;
                            IsPanning = false;
                        }
                        break;
                }
            }
            else
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        IsSwiping = true;
                        SwipeX = e.TotalX;
                        break;
                    case GestureStatus.Running:
                        if (IsSwiping)
                        {
                            SwipeX = e.TotalX;
                            // Moves one item as soon as the drag passes the threshold; clearing
                            // IsSwiping stops one long drag from moving several items.
                            if (IsSwiped)
                            {
                                var count = CarouselView.ItemsSource.GetCount();
                                // A rightward drag (positive) goes back one item; the clamp keeps
                                // the position in range, so at the last of 3 items a left swipe
                                // stays at 2.
                                CarouselView.Position = (CarouselView.Position + (SwipeX > 0 ? -1 : 1)).Clamp(0, count - 1);
                                IsSwiping = false;
                            }
                        }
                        break;
                    case GestureStatus.Completed:
                        if (IsSwiping)
                        {
                            // Adds the final TotalX to the stored value before checking the
                            // threshold one last time.
                            SwipeX += e.TotalX;
                            if (IsSwiped)
                            {
                                var count = CarouselView.ItemsSource.GetCount();
                                CarouselView.Position = (CarouselView.Position + (SwipeX > 0 ? -1 : 1)).Clamp(0, count - 1);
                            }
                            IsSwiping = false;
                        }
                        break;
                }
            }
        }
    }
}
