// Stand-in for the unserved package SkiaSharp.Extended.Svg: loads an SVG document into an SKPicture,
// handing the parsing and drawing to the served Svg.Skia.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        private global::Svg.Skia.SKSvg _document;

        public SKPicture Picture { get; private set; }

        public SKSize CanvasSize { get; private set; }

        public SKPicture Load(Stream stream)
        {
            _document = new global::Svg.Skia.SKSvg();
            Picture = _document.Load(stream);
            CanvasSize = Picture?.CullRect.Size ?? SKSize.Empty;
            return Picture;
        }
    }
}
