/*
 * Draws a Xamarin.Forms view tree into a PNG or JPEG with SkiaSharp, using its own single-column
 * layout instead of the platform renderer. RenderViewToImage first loads a bitmap for every Image
 * in the tree. If no height was requested, it measures one with a dry Render pass that has no
 * canvas. It then draws onto a surface scaled by screen density and encodes the result. Render
 * walks elements top to bottom and adds their heights. Only Labels and Images draw anything, and
 * every other element counts as a container of its logical children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class DroidViewScreenshotUtility : ViewScreenshotUtility
    {
        private const float DefaultFontSize = 14;
        private const float LineHeight = 1.2f;

        public DroidViewScreenshotUtility(XamStorage.IFileSystem fileSystem)
            : base(fileSystem)
        {
        }

        protected override async Task RenderViewToImage(View view, Stream stream, ScreenshotCreationOptions options)
        {
            // Bitmaps are loaded here, before any drawing, because the measuring pass below needs
            // their sizes to work out image heights.
            await WaitForImages(view);
            var bitmaps = new Dictionary<Image, SKBitmap>();
            foreach (var image in Descendants(view).OfType<Image>())
                bitmaps[image] = await LoadBitmap(image.Source);

            // Sizes are in device-independent units; when no width is requested, the device width
            // is used.
            var width = (float)(options.RequestedWidth > 0 ? options.RequestedWidth : App.DeviceWidth);
            // With a null canvas, Render only measures. For example, one two-line label at size 14
            // measures 2 × 14 × 1.2 = 33.6.
            var height = options.RequestedHeight > 0 ? (float)options.RequestedHeight : Render(view, null, bitmaps, 0, 0, width);
            var density = Android.App.Application.Context.Resources.DisplayMetrics.Density;
            // The pixel size is units × density, rounded up, so a width of 360 at density 2.625
            // becomes 945 px. The height is kept at least 1 so that an empty measurement still
            // gives a valid surface.
            using (var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(width * density), Math.Max(1, (int)Math.Ceiling(height * density)))))
            {
                // A view with no background colour set gets a white background.
                surface.Canvas.Clear(ToSKColor(view.BackgroundColor, Color.White));
                // After scaling, all drawing below can use device-independent units.
                surface.Canvas.Scale(density);
                Render(view, surface.Canvas, bitmaps, 0, 0, width);
                using (var snapshot = surface.Snapshot())
                using (var data = snapshot.Encode(options.ImageFormat == ScreenshotFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 90))
                    data.SaveTo(stream);
            }
            // Entries can be null when a source could not be loaded, so null entries are skipped.
            foreach (var bitmap in bitmaps.Values)
                bitmap?.Dispose();
        }

        // Draws the element at (x, y) within the width (nothing when canvas is null) and gives the y below it.
        private static float Render(Element element, SKCanvas canvas, IDictionary<Image, SKBitmap> bitmaps, float x, float y, float width)
        {
            // A hidden element takes no space, and its margins are not added either.
            if (element is VisualElement visual && !visual.IsVisible)
                return y;
            // Only Views have a margin and only Layouts have padding; any other element counts as
            // zero on all sides.
            var margin = (element as View)?.Margin ?? default;
            var padding = (element as Layout)?.Padding ?? default;
            x += (float)(margin.Left + padding.Left);
            y += (float)(margin.Top + padding.Top);
            // Both sides are subtracted. For example, a width of 360 with a margin of 16 and
            // padding of 8 on each side leaves 312.
            width -= (float)(margin.HorizontalThickness + padding.HorizontalThickness);
            switch (element)
            {
                case Label label:
                    y = DrawText(label, canvas, x, y, width);
                    break;
                case Image image:
                    y = DrawImage(image, bitmaps.TryGetValue(image, out var bitmap) ? bitmap : null, canvas, x, y, width);
                    break;
                // Any other element, including a Grid, has its children stacked vertically. A view
                // with no logical children adds only its margins and padding.
                default:
                    // Spacing is taken only from a StackLayout; every other container uses 0.
                    var spacing = (float)((element as StackLayout)?.Spacing ?? 0);
                    var first = true;
                    // Hidden children are filtered out here so that spacing is not added for them,
                    // even though Render would return their y unchanged.
                    foreach (var child in ((IElementController)element).LogicalChildren.Where(c => !(c is VisualElement v) || v.IsVisible))
                    {
                        // Spacing goes before each child except the first.
                        y = Render(child, canvas, bitmaps, x, first ? y : y + spacing, width);
                        first = false;
                    }
                    break;
            }
            return y + (float)(margin.Bottom + padding.Bottom);
        }

        private static float DrawText(Label label, SKCanvas canvas, float x, float y, float width)
        {
            // Plain Text is used first; otherwise the FormattedText's string form is used.
            var text = label.Text ?? label.FormattedText?.ToString();
            if (string.IsNullOrEmpty(text))
                return y;
            // A FontSize of 0 or less falls back to 14.
            var size = label.FontSize > 0 ? (float)label.FontSize : DefaultFontSize;
            // Only the bold attribute changes the typeface, so italic text is drawn upright.
            var style = label.FontAttributes.HasFlag(FontAttributes.Bold) ? SKFontStyle.Bold : SKFontStyle.Normal;
            using (var font = new SKFont(SKTypeface.FromFamilyName(null, style), size))
            using (var paint = new SKPaint { Color = ToSKColor(label.TextColor, Color.Black), IsAntialias = true })
            {
                foreach (var line in Wrap(text, font, width))
                {
                    var lineWidth = font.MeasureText(line);
                    var lineX = label.HorizontalTextAlignment == TextAlignment.Center ? x + (width - lineWidth) / 2
                        : label.HorizontalTextAlignment == TextAlignment.End ? x + width - lineWidth : x;
                    // The baseline is at y + size, so the glyphs sit roughly below y.
                    canvas?.DrawText(line, lineX, y + size, font, paint);
                    // Each line advances by 1.2 × size; at size 14 that is 16.8.
                    y += size * LineHeight;
                }
            }
            return y;
        }

        /// <summary>
        /// Greedy word wrap: words are added to a line until the next word would go past the width.
        /// </summary>
        private static IEnumerable<string> Wrap(string text, SKFont font, float width)
        {
            // Each newline-separated paragraph yields at least one line, so blank lines still take
            // up height.
            foreach (var paragraph in text.Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    // The first word of a line is always accepted, so a word wider than the whole
                    // width stays on its own line and runs past the width.
                    if (line.Length > 0 && font.MeasureText(candidate) > width)
                    {
                        yield return line;
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                yield return line;
            }
        }

        // At its requested size, or its own size scaled down to the width; centred unless it asks to start or end.
        private static float DrawImage(Image image, SKBitmap bitmap, SKCanvas canvas, float x, float y, float width)
        {
            // Without a bitmap, only the requested height is reserved; the default request of -1
            // becomes 0.
            if (bitmap == null)
                return y + (float)Math.Max(0, image.HeightRequest);
            // The bitmap's pixel width is treated as units and capped at the available width.
            var imageWidth = (float)(image.WidthRequest > 0 ? image.WidthRequest : Math.Min(bitmap.Width, width));
            // Without a height request, the aspect ratio is kept. For example, an 800×400 bitmap
            // limited to a width of 300 is drawn 300×150.
            var imageHeight = (float)(image.HeightRequest > 0 ? image.HeightRequest : imageWidth * bitmap.Height / bitmap.Width);
            var alignment = image.HorizontalOptions.Alignment;
            // Start and End line the image up with the matching edge; every other alignment
            // centres it.
            var imageX = alignment == LayoutAlignment.Start ? x : alignment == LayoutAlignment.End ? x + width - imageWidth : x + (width - imageWidth) / 2;
            using (var picture = SKImage.FromBitmap(bitmap))
                canvas?.DrawImage(picture, SKRect.Create(imageX, y, imageWidth, imageHeight), new SKSamplingOptions(SKFilterMode.Nearest));
            return y + imageHeight;
        }

        /// <summary>
        /// Only stream sources and file sources that exist on disk are decoded; every other source,
        /// including URI images, gives null.
        /// </summary>
        private static async Task<SKBitmap> LoadBitmap(ImageSource source)
        {
            switch (source)
            {
                case StreamImageSource streamSource:
                    // The stream is disposed once decoding has finished.
                    using (var stream = await streamSource.Stream(CancellationToken.None))
                        return stream == null ? null : SKBitmap.Decode(stream);
                case FileImageSource fileSource when File.Exists(fileSource.File):
                    return SKBitmap.Decode(fileSource.File);
                default:
                    return null;
            }
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            // Depth-first, parent before children, recursing through every level so that nested
            // Images are found.
            return ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        private static SKColor ToSKColor(Color color, Color fallback)
        {
            var c = color.IsDefault ? fallback : color;
            // Components from 0 to 1 are scaled to bytes and truncated, so 0.5 becomes 127.
            return new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
        }
    }
}
