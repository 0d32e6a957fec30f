// Stand-in for the Android device/SDK surface (Android.Widget, Android.Text, Android.Text.Method, Android.Webkit):
// widgets that hold their text, selection, images and text settings; nothing is laid out or drawn.
using Android.Content;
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

        public TextView(Context context)
            : base(context)
        {
        }

        public ITransformationMethod TransformationMethod { get; set; }

        public float LetterSpacing { get; set; }

        public TextPaint Paint { get; } = new TextPaint();

        public int CompoundDrawablePadding { get; set; }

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

    public class ListView : ViewGroup
    {
        public ListView(Context context)
            : base(context)
        {
        }
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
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
    }
}
