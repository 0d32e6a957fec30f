/*
 * Lays out a seat plan in plan units: a label column on the left, a band on top for the screen
 * caption, and one square cell per seat column and row, sized by UpdatePlan. UpdatePlan is the
 * hub. Each bindable property change, each zoom change and each size change calls it, and it
 * recomputes the seat size, the plan's requested size and the seat buttons, then invalidates the
 * canvas. The paint handler scales the same plan units to pixels and draws through GetSeatBounds,
 * so the drawn seats and the tap buttons line up. _seatSize is the state shared by layout and
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Views.Helpers;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using SeatPlanModel = Elvinia.Tickets.Data.Models.SeatPlan;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Draws SeatPlan on a canvas: the screen caption on top, then each row with its name and its
    /// seats at their column, in their SeatIcons image. Seats fit the width unless zoomed to full
    /// size (CanZoom when they do not fit at full size); the plan scrolls with extra room right and
    /// below. Each free seat is covered by a see-through button labelled "row-seat" that runs
    /// SeatsSelectCommand with the seat.
    /// </summary>
    public class SeatPlanView : ContentView
    {
        /// <summary>
        /// These three sizes are in the layout units used for the plan's requested size; Draw
        /// scales them to canvas pixels.
        /// </summary>
        private const double LabelWidth = 24;
        private const double ScreenHeight = 40;
        private const double FullSeatSize = 32;

        /// <summary>
        /// The local Create helper wires each of these properties to UpdatePlan, so any change
        /// relays out and redraws.
        /// </summary>
        public static readonly BindableProperty SeatPlanProperty = Create(nameof(SeatPlan), typeof(SeatPlanModel));
        public static readonly BindableProperty SeatIconsProperty = Create(nameof(SeatIcons), typeof(IEnumerable<SeatIcon>));
        public static readonly BindableProperty CinemaScreenTitleProperty = Create(nameof(CinemaScreenTitle), typeof(string));
        public static readonly BindableProperty ScrollBottomOffsetProperty = Create(nameof(ScrollBottomOffset), typeof(double), 0d);
        public static readonly BindableProperty ScrollRightOffsetProperty = Create(nameof(ScrollRightOffset), typeof(double), 0d);
        public static readonly BindableProperty SeatsSelectCommandProperty = Create(nameof(SeatsSelectCommand), typeof(ICommand));

        /// <summary>
        /// Two-way, so a toggle through ToggleZoom flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsZoomedProperty = BindableProperty.Create(nameof(IsZoomed), typeof(bool), typeof(SeatPlanView), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SeatPlanView)b).UpdatePlan());

        /// <summary>
        /// Read-only: only this class can set it, through the key, while others can still bind to
        /// it to read it.
        /// </summary>
        private static readonly BindablePropertyKey CanZoomPropertyKey = BindableProperty.CreateReadOnly(nameof(CanZoom), typeof(bool), typeof(SeatPlanView), false);

        public static readonly BindableProperty CanZoomProperty = CanZoomPropertyKey.BindableProperty;

        private readonly SKCanvasView _canvas = new SKCanvasView();
        private readonly AbsoluteLayout _plan = new AbsoluteLayout();
        /// <summary>
        /// Starts at full size until the first UpdatePlan computes the real value.
        /// </summary>
        private double _seatSize = FullSeatSize;

        public SeatPlanView()
        {
            // Draw receives the surface's pixel width so it can scale plan units to it.
            _canvas.PaintSurface += (sender, e) => Draw(e.Surface.Canvas, e.Info.Width);
            // Proportional bounds of 0,0,1,1 stretch the canvas over the whole plan, so it always
            // matches the plan's requested size.
            _plan.Children.Add(_canvas, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Scrolling both ways lets a zoomed plan that is larger than the view be panned.
            Content = new ScrollView { Orientation = ScrollOrientation.Both, Content = _plan };
            // Width is known only after layout, so the plan is refitted on every resize.
            SizeChanged += (sender, e) => UpdatePlan();
        }

        public SeatPlanModel SeatPlan { get => (SeatPlanModel)GetValue(SeatPlanProperty); set => SetValue(SeatPlanProperty, value); }
        public IEnumerable<SeatIcon> SeatIcons { get => (IEnumerable<SeatIcon>)GetValue(SeatIconsProperty); set => SetValue(SeatIconsProperty, value); }
        public string CinemaScreenTitle { get => (string)GetValue(CinemaScreenTitleProperty); set => SetValue(CinemaScreenTitleProperty, value); }
        public double ScrollBottomOffset { get => (double)GetValue(ScrollBottomOffsetProperty); set => SetValue(ScrollBottomOffsetProperty, value); }
        public double ScrollRightOffset { get => (double)GetValue(ScrollRightOffsetProperty); set => SetValue(ScrollRightOffsetProperty, value); }
        public ICommand SeatsSelectCommand { get => (ICommand)GetValue(SeatsSelectCommandProperty); set => SetValue(SeatsSelectCommandProperty, value); }
        public bool IsZoomed { get => (bool)GetValue(IsZoomedProperty); set => SetValue(IsZoomedProperty, value); }
        public bool CanZoom => (bool)GetValue(CanZoomProperty);

        public void InvalidateSurface() => _canvas.InvalidateSurface();

        public void ToggleZoom() => IsZoomed = !IsZoomed;

        private static BindableProperty Create(string name, Type type, object defaultValue = null) =>
            BindableProperty.Create(name, type, typeof(SeatPlanView), defaultValue, propertyChanged: (b, o, n) => ((SeatPlanView)b).UpdatePlan());

        /// <summary>
        /// Gives a new empty list when no plan is set, so callers never deal with null.
        /// </summary>
        private IList<Row> Rows => SeatPlan?.Rows ?? new List<Row>();

        /// <summary>
        /// Each row counts as the larger of its ColumnCount and its highest seat column plus one. A
        /// row with ColumnCount 10 and a seat at column 11 counts as 12. The result is the maximum
        /// over all rows, and 0 when there are no rows or no seats.
        /// </summary>
        private int ColumnCount => Rows.Select(r => Math.Max(r.ColumnCount, r.Seats?.Select(s => s.Position.ColumnIndex + 1).DefaultIfEmpty().Max() ?? 0)).DefaultIfEmpty().Max();

        private void UpdatePlan()
        {
            var columns = ColumnCount;
            // Example: Width 360, no right offset and 20 columns give (360 - 24) / 20 = 16.8.
            // Before layout, or with no columns, it falls back to full size.
            var fitSize = Width > 0 && columns > 0 ? (Width - LabelWidth - ScrollRightOffset) / columns : FullSeatSize;
            // CanZoom is true exactly when fitting needs seats smaller than full size; 16.8 < 32
            // gives true.
            SetValue(CanZoomPropertyKey, fitSize < FullSeatSize);
            // Zoomed uses 32. Otherwise the fit size is capped at 32 so small plans never grow
            // past full size, and floored at 1 so a view too narrow for the label column still
            // gets a positive size.
            _seatSize = IsZoomed ? FullSeatSize : Math.Max(1, Math.Min(fitSize, FullSeatSize));
            // Continuing the example: 24 + 20 × 16.8 + 0 = 360, exactly the view width.
            _plan.WidthRequest = LabelWidth + columns * _seatSize + ScrollRightOffset;
            _plan.HeightRequest = ScreenHeight + Rows.Count * _seatSize + ScrollBottomOffset;

            // Only the buttons are removed, so the canvas stays. ToList copies them first so
            // removal does not change the collection being looped over.
            foreach (var button in _plan.Children.OfType<Button>().ToList())
                _plan.Children.Remove(button);
            for (var i = 0; i < Rows.Count; i++)
            {
                // Only free seats get buttons, so taken seats cannot be tapped.
                foreach (var seat in Rows[i].Seats?.Where(s => s.IsFree) ?? Enumerable.Empty<Seat>())
                {
                    // The number in the text is the seat's position in its row's Seats list plus
                    // one, not its column, so the third seat of row "B" is "B-3" even if there are
                    // gaps. Transparent colours keep the button invisible over the drawn seat
                    // while it still takes taps.
                    var button = new Button
                    {
                        Text = $"{Rows[i].PhysicalName}-{Rows[i].Seats.IndexOf(seat) + 1}",
                        BackgroundColor = Color.Transparent,
                        TextColor = Color.Transparent,
                        Command = SeatsSelectCommand,
                        CommandParameter = seat
                    };
                    // The same bounds as the drawing, so each tap area covers its drawn seat.
                    _plan.Children.Add(button, GetSeatBounds(i, seat));
                }
            }
            // Layout values changed, so the canvas must repaint with the new _seatSize.
            _canvas.InvalidateSurface();
        }

        /// <summary>
        /// Example: column 3, row 2 and a seat size of 16.8 give x = 24 + 50.4 = 74.4, y = 40 +
        /// 33.6 = 73.6, each side 16.8.
        /// </summary>
        private Rectangle GetSeatBounds(int rowIndex, Seat seat) =>
            new Rectangle(LabelWidth + seat.Position.ColumnIndex * _seatSize, ScreenHeight + rowIndex * _seatSize, _seatSize, _seatSize);

        private void Draw(SKCanvas canvas, int pixelWidth)
        {
            canvas.Clear();
            // Nothing is drawn until a plan is set and UpdatePlan has given the plan a positive
            // width.
            if (SeatPlan == null || _plan.WidthRequest <= 0)
                return;
            // One factor for both axes, such as a pixel width of 1080 over a plan width of 360,
            // which scales by 3. This keeps seats square.
            canvas.Scale((float)(pixelWidth / _plan.WidthRequest));

            using (var paint = new SKPaint { IsAntialias = true, Color = new SKColor(0x88, 0x88, 0x88) })
            using (var font = new SKFont { Size = 12 })
            {
                // Centres the caption over the seat columns only, leaving out the label column.
                var screenCenter = (float)(LabelWidth + ColumnCount * _seatSize / 2);
                // A thin bar 3 units tall near the top spans exactly the seat columns.
                canvas.DrawRect((float)LabelWidth, 4, (float)(ColumnCount * _seatSize), 3, paint);
                canvas.DrawText(CinemaScreenTitle ?? string.Empty, screenCenter, 24, SKTextAlign.Center, font, paint);

                for (var i = 0; i < Rows.Count; i++)
                {
                    var top = (float)(ScreenHeight + i * _seatSize);
                    // Resets the colour each row, since DrawSeat's fallback fill changes the
                    // shared paint.
                    paint.Color = new SKColor(0x88, 0x88, 0x88);
                    // Centred in the label column; the +4 lowers the baseline so 12-unit text sits
                    // near the middle of the row.
                    canvas.DrawText(Rows[i].PhysicalName ?? string.Empty, (float)(LabelWidth / 2), top + (float)_seatSize / 2 + 4, SKTextAlign.Center, font, paint);
                    foreach (var seat in Rows[i].Seats ?? new List<Seat>())
                        DrawSeat(canvas, paint, seat, GetSeatBounds(i, seat));
                }
            }
        }

        private void DrawSeat(SKCanvas canvas, SKPaint paint, Seat seat, Rectangle bounds)
        {
            // A 10% inset on each side leaves a gap between neighbouring seats; a seat size of
            // 16.8 gives a margin of 1.68.
            var inset = (float)bounds.Width * 0.1f;
            var rect = new SKRect((float)bounds.Left + inset, (float)bounds.Top + inset, (float)bounds.Right - inset, (float)bounds.Bottom - inset);
            var picture = LoadIcon(seat.SeatIconId)?.Picture;
            // Pictures with zero width or height are skipped, since the scale factors would divide
            // by zero; the fallback rectangle is drawn instead.
            if (picture != null && picture.CullRect.Width > 0 && picture.CullRect.Height > 0)
            {
                // Save and Restore keep this seat's translate and scale from carrying over to the
                // next seat.
                canvas.Save();
                canvas.Translate(rect.Left, rect.Top);
                canvas.Scale(rect.Width / picture.CullRect.Width, rect.Height / picture.CullRect.Height);
                canvas.DrawPicture(picture);
                canvas.Restore();
                return;
            }
            // Fallback fill when no icon picture is available: one colour for the chosen icon id,
            // one for free seats and one for all other seats.
            paint.Color = seat.SeatIconId == SeatIcon.ChosenIconId ? new SKColor(0xDE, 0x16, 0x19)
                : seat.IsFree ? new SKColor(0xDF, 0xE4, 0xE8) : new SKColor(0x32, 0x32, 0x32);
            canvas.DrawRect(rect, paint);
        }

        private SkiaSharp.Extended.Svg.SKSvg LoadIcon(int iconId)
        {
            // No matching icon, or an empty URL, gives null, so the seat uses the fallback fill.
            var url = SeatIcons?.FirstOrDefault(i => i.Id == iconId)?.ImageUrl;
            try
            {
                return string.IsNullOrEmpty(url) ? null : SKResourcesCache.Instance.LoadSvgImage(url);
            }
            catch (InvalidOperationException)
            {
                // No application yet to load resources from.
                return null;
            }
        }
    }
}
