/*
 * Draws a faint dashed horizontal separator by stroking one line across a SkiaSharp canvas on each
 * repaint.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Bookings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TicketBarcodePage : ContentPage
	{
		public TicketBarcodePage()
		{
			InitializeComponent();
		}
		
		void OnDashesLinePaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			SKImageInfo info = args.Info;
			SKCanvas canvas = args.Surface.Canvas;

			canvas.Clear();

			// The hex is read as alpha first, so the leading 21 makes the line mostly transparent.
			SKColor.TryParse("#21191919", out SKColor colorLines);

			using (var paintLines = new SKPaint())
			{
				paintLines.Style = SKPaintStyle.Stroke;
				paintLines.Color = colorLines;
				// A stroke as thick as the canvas, centered at mid-height, fills the full height.
				paintLines.StrokeWidth = info.Height;
				paintLines.StrokeCap = SKStrokeCap.Round;
				// Dashes run 10 on and 18 off, with phase 20 shifting the pattern's start.
				paintLines.PathEffect = SKPathEffect.CreateDash(new float[] { 10, 18 }, 20);

				using (var path = new SKPath())
				{
					path.MoveTo(0, info.Height / 2f);
					path.LineTo(info.Width, info.Height / 2f);
					canvas.DrawPath(path, paintLines);
				}
			}			
		}
	}
}
