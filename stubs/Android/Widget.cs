// Stand-in for the Android device/SDK surface (Android.Widget, Android.Text.Method, Android.Webkit): widgets that
// hold their text (a spannable buffer keeps a copy with its spans), selection, images and text settings; nothing
// is laid out or drawn. The web view loads nothing: its client, cookies (none) and MIME map are there for the
// app's web client.
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private readonly Drawable[] _compoundDrawables = new Drawable[4];
        private int _maxLines = int.MaxValue;
        private bool _singleLine;
        private bool _includeFontPadding = true;
        private Android.Graphics.Color _linkTextColor;
        private ColorStateList _textColors;

        public TextView(Context context)
            : base(context)
        {
        }

        public ITransformationMethod TransformationMethod { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public float LetterSpacing { get; set; }

        public TextPaint Paint { get; } = new TextPaint();

        public int CompoundDrawablePadding { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public Java.Lang.ICharSequence TextFormatted { get; set; }

        public string Text
        {
            get => TextFormatted?.ToString();
            set => TextFormatted = value == null ? null : new Java.Lang.String(value);
        }

        // The device's default text size: 14 sp.
        public Layout Layout => new Layout(Text ?? string.Empty, 14 * Resources.DisplayMetrics.ScaledDensity);

        /// <summary>
        /// This is only the view's own padding, while Android's total also counts a left compound
        /// drawable and its padding.
        /// </summary>
        public int TotalPaddingLeft => PaddingLeft;

        public int TotalPaddingTop => PaddingTop;

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            // An Editable buffer keeps the text as given, where Android makes an editable copy of
            // it.
            TextFormatted = type == BufferType.Spannable ? new SpannableString(text) : text;
        }

        public void SetIncludeFontPadding(bool includepad)
        {
            _includeFontPadding = includepad;
        }

        public void SetLinkTextColor(Android.Graphics.Color color)
        {
            _linkTextColor = color;
        }

        public void SetTextColor(ColorStateList colors)
        {
            _textColors = colors;
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            _compoundDrawables[0] = left;
            _compoundDrawables[1] = top;
            _compoundDrawables[2] = right;
            _compoundDrawables[3] = bottom;
        }

        public void SetSingleLine(bool singleLine)
        {
            _singleLine = singleLine;
        }

        public void SetMaxLines(int maxLines)
        {
            _maxLines = maxLines;
        }

        // Left, top, right and bottom.
        public Drawable[] GetCompoundDrawables()
        {
            return (Drawable[])_compoundDrawables.Clone();
        }

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public void SetSelection(int start, int stop)
        {
            // Any values are kept, even past the text, where Android throws
            // IndexOutOfBoundsException for a position beyond the text's length.
            SelectionStart = start;
            SelectionEnd = stop;
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        private ScaleType _scaleType;
        private bool _adjustViewBounds;
        private Drawable _drawable;

        public ImageView(Context context)
            : base(context)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
            _scaleType = scaleType;
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
            _adjustViewBounds = adjustViewBounds;
        }

        public void SetImageDrawable(Drawable drawable)
        {
            _drawable = drawable;
        }

        // The headless app has no drawable resources, so a resource id shows no image.
        public void SetImageResource(int resId)
        {
            _drawable = null;
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            private ScaleType()
            {
            }

            public static ScaleType Center { get; } = new ScaleType();

            public static ScaleType FitCenter { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context)
            : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context)
            : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context)
            : base(context)
        {
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context)
            : base(context)
        {
        }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    // A list without header or footer views (nothing adds any).
    public class ListView : ViewGroup
    {
        public ListView(Context context)
            : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }

        public int HeaderViewsCount { get; }

        public int FooterViewsCount { get; }
    }
}


namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }

    public interface IMovementMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }

    public class SingleLineTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }
}

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context)
            : base(context)
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
        }

        // False: the web view loads the URL itself.
        [System.Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request?.Url?.ToString());
        }

        // Null: the web view loads the resource itself.
        [System.Obsolete("deprecated")]
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            return null;
        }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            return ShouldInterceptRequest(view, request?.Url?.ToString());
        }
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }

        string Method { get; }

        IDictionary<string, string> RequestHeaders { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        private readonly string _mimeType;
        private readonly string _encoding;
        private readonly Stream _data;

        public WebResourceResponse(string mimeType, string encoding, Stream data)
        {
            _mimeType = mimeType;
            _encoding = encoding;
            _data = data;
        }
    }

    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    // The headless web view loads no pages, so it has no cookies to remove or write out.
    public class CookieManager : Java.Lang.Object
    {
        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookies(IValueCallback callback)
        {
            // The callback gets null, where Android passes a Boolean telling whether any cookie
            // was removed.
            callback?.OnReceiveValue(null);
        }

        public void RemoveAllCookie()
        {
        }

        public void RemoveSessionCookie()
        {
        }

        public void Flush()
        {
        }
    }

    public class CookieSyncManager : Java.Lang.Object
    {
        private CookieSyncManager()
        {
        }

        public static CookieSyncManager CreateInstance(Context context)
        {
            return new CookieSyncManager();
        }

        public void StartSync()
        {
        }

        public void StopSync()
        {
        }

        public void Sync()
        {
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// This is a short fixed list, and Android's map knows many more extensions, which give
        /// null here.
        /// </summary>
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["html"] = "text/html", ["htm"] = "text/html", ["css"] = "text/css", ["txt"] = "text/plain", ["xml"] = "text/xml",
            ["json"] = "application/json", ["pdf"] = "application/pdf", ["png"] = "image/png", ["jpg"] = "image/jpeg",
            ["jpeg"] = "image/jpeg", ["gif"] = "image/gif", ["webp"] = "image/webp", ["ico"] = "image/x-icon", ["mp4"] = "video/mp4"
        };

        private MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        // The extension of the URL's last path segment, without query or fragment; empty when there is none.
        public static string GetFileExtensionFromUrl(string url)
        {
            // A null URL throws here, where Android returns an empty string for a null or empty
            // URL.
            var path = url.Split('#')[0].Split('?')[0];
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot + 1);
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && Types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
        }
    }
}
