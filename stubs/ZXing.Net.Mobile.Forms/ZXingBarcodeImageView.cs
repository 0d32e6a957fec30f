// Stand-in for the unserved package ZXing.Net.Mobile.Forms: an Image showing BarcodeValue encoded by
// the served ZXing.Net in BarcodeFormat with BarcodeOptions, drawn as a black-on-white PNG with SkiaSharp.
using System.IO;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, propertyChanged: Regenerate);

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null, propertyChanged: Regenerate);

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null, propertyChanged: Regenerate);

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        private static void Regenerate(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingBarcodeImageView)bindable;
            if (string.IsNullOrEmpty(view.BarcodeValue))
            {
                view.Source = null;
                return;
            }

            var writer = new BarcodeWriterGeneric
            {
                Format = view.BarcodeFormat,
                Options = view.BarcodeOptions ?? new EncodingOptions()
            };
            var matrix = writer.Encode(view.BarcodeValue);
            var pixels = new byte[matrix.Width * matrix.Height * 4];
            for (var y = 0; y < matrix.Height; y++)
            {
                for (var x = 0; x < matrix.Width; x++)
                {
                    var value = matrix[x, y] ? (byte)0 : (byte)255;
                    var i = (y * matrix.Width + x) * 4;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = value;
                    pixels[i + 3] = 255;
                }
            }
            var info = new SKImageInfo(matrix.Width, matrix.Height, SKColorType.Bgra8888, SKAlphaType.Opaque);
            byte[] png;
            using (var image = SKImage.FromPixelCopy(info, pixels))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                png = data.ToArray();
            view.Source = ImageSource.FromStream(() => new MemoryStream(png));
        }
    }
}
