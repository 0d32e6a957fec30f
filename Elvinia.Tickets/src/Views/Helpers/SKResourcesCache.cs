using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Helpers
{
    /// <summary>
    /// Single shared instance; neither its creation nor the two dictionaries are locked, so access
    /// it from one thread.
    /// </summary>
    public class SKResourcesCache
    {
        #region static
        private static SKResourcesCache _instance;
        public static SKResourcesCache Instance { get { return _instance ?? (_instance = new SKResourcesCache()); } }
        #endregion

        #region private vars
        private Assembly _mainPclAssembly;
        private readonly Dictionary<string, SKSvg> _svgCache = new Dictionary<string, SKSvg>();
        private readonly Dictionary<string, SKTypeface> _typefaceCache = new Dictionary<string, SKTypeface>();
        #endregion

        #region constructors
        private SKResourcesCache() { }
        #endregion

        #region private properties
        private Assembly MainPclAssembly
        {
            get
            {
                // Resolved on first use because Application.Current is null until the app exists;
                // calling a loader earlier throws.
                if (_mainPclAssembly == null)
                {
                    if (Application.Current == null)
                        throw new InvalidOperationException();
                    _mainPclAssembly = Application.Current.GetType().GetTypeInfo().Assembly;
                }
                return _mainPclAssembly;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Loads the SKSVG.
        /// If not already cached, it will be cached after read and returned from cache on next request
        /// </summary>
        /// <param name="resourceId">path in manifest, in format {subdirectory}/{file}</param>
        public SKSvg LoadSvgImage(string resourceId)
        {
            if (!_svgCache.TryGetValue(resourceId, out var svg))
            {
                var assemblyName = MainPclAssembly.GetName().Name;
                // Manifest name is the assembly name plus the id, e.g. assembly "A" with id
                // "Icons.back.svg" gives "A.Icons.back.svg".
                using (var stream = MainPclAssembly.GetManifestResourceStream($"{assemblyName}.{resourceId}"))
                {
                    // A missing resource returns null and caches nothing, so each later call looks
                    // it up again.
                    if (null != stream)
                    {
                        svg = new SKSvg();
                        svg.Load(stream);
                        _svgCache.Add(resourceId, svg);
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Loads the SKTypeface.
        /// If not already cached, it will be cached after read and returned from cache on next request
        /// </summary>
        /// <param name="resourceId">path in manifest, in format {subdirectory}/{file}</param>
        public SKTypeface LoadTypeface(string resourceId)
        {
            if (!_typefaceCache.TryGetValue(resourceId, out var typeface))
            {
                var assemblyName = MainPclAssembly.GetName().Name;
                Stream stream = null;
                try
                {
                    stream = MainPclAssembly.GetManifestResourceStream($"{assemblyName}.{resourceId}");
                    // Same rule as for SVGs: a missing font yields null and is not cached.
                    if (null != stream)
                    {
                        typeface = SKTypeface.FromStream(stream);
                        _typefaceCache.Add(resourceId, typeface);
                    }
                }
                finally
                {
                    // On non android the stream must be disposed anyway, on android it must stand alive until the app is closed
                    if (Device.RuntimePlatform != Device.Android)
                        stream?.Dispose();
                }
            }

            return typeface;
        }

        public void PreloadSvgImages(Dictionary<string, byte[]> images)
        {
            foreach (var image in images)
            {
                using (var stream = new MemoryStream(image.Value))
                {
                    var svg = new SKSvg();
                    svg.Load(stream);

                    // The indexer lets preloaded data replace an entry already loaded under the
                    // same key; keys must match the ids passed to LoadSvgImage.
                    _svgCache[image.Key] = svg;
                }
            }
        }


        #endregion
    }
}
