// Stand-in for the Android platform of Xamarin.Forms: the renderer, cell renderer and effect base classes the app's
// Android renderers and effects derive from. A renderer holds its element and native control, raises ElementChanged
// and follows the element's property changes (a label's native text view shows its text); Platform.CreateRenderer
// makes the renderer exported for an element and Platform.GetRenderer gives the one stored on it. The headless
// platform creates no renderers by itself, so effects are resolved but never attached and nothing is drawn.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Google.Android.Material.Tabs;
using Xamarin.Forms.Internals;
using AButton = AndroidX.AppCompat.Widget.AppCompatButton;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        ViewGroup ViewGroup { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement)
            : base(oldElement, newElement)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        private EventHandler<VisualElementChangedEventArgs> _visualElementChanged;

        protected VisualElementRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer()
            : this(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public ViewGroup ViewGroup => this;

        /// <summary>
        /// Has no effect here; in Xamarin.Forms a true value makes SetElement create renderers for
        /// the element's children.
        /// </summary>
        protected bool AutoPackage { get; set; } = true;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged
        {
            add => _visualElementChanged += value;
            remove => _visualElementChanged -= value;
        }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
            _visualElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
            }
        }

        protected virtual void UpdateBackgroundColor()
        {
            this.SetBackground(new ColorDrawable(Element.BackgroundColor.ToAndroid(Color.Transparent)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }

    internal class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context)
            : base(context)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl()
        {
            return default;
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(Context context)
            : base(context)
        {
        }

        protected override ATextView CreateNativeControl()
        {
            return new ATextView(Context);
        }

        /// <summary>
        /// Only the text reaches the native view here; Xamarin.Forms' label renderer also applies
        /// colour, font, alignment and line settings.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateNativeControl());
            }
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                Control.Text = Element.Text;
            }
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// A plain view group that never scrolls and does not follow its element's property changes;
    /// Xamarin.Forms' renderer is an Android NestedScrollView that scrolls its content.
    /// </summary>
    public class ScrollViewRenderer : ViewGroup, IVisualElementRenderer
    {
        public ScrollViewRenderer(Context context)
            : base(context)
        {
        }

        public VisualElement Element { get; private set; }

        public AView View => this;

        public ViewGroup ViewGroup => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
            ElementChanged?.Invoke(this, e);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Nothing here calls it or creates a native web view; Xamarin.Forms' renderer installs the
        /// returned client on the web view it creates.
        /// </summary>
        protected virtual WebViewClient GetWebViewClient()
        {
            return new FormsWebViewClient(this);
        }
    }

    public class FormsWebViewClient : WebViewClient
    {
        /// <summary>
        /// Ignores the renderer here; Xamarin.Forms' client reports navigation and page loading
        /// back through it.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer)
        {
        }

        protected FormsWebViewClient(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }
    }

    // A cell's native view; the headless list draws no rows, so it is a plain view.
    public class CellRenderer : IRegisterable
    {
        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            return convertView ?? new AView(context);
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public static class Platform
    {
        internal static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null,
            propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).IsPlatformEnabled = newValue != null);

        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, Forms.Context) ?? new DefaultRenderer(Forms.Context);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            return (IVisualElementRenderer)bindable.GetValue(RendererProperty);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class ViewRenderer<TView, TControl> : global::Xamarin.Forms.Platform.Android.ViewRenderer<TView, TControl> where TView : View where TControl : AView
    {
        public ViewRenderer(Context context)
            : base(context)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context)
            : base(context)
        {
        }

        protected override AButton CreateNativeControl()
        {
            return new AButton(Context);
        }

        /// <summary>
        /// Only creates the native button; its text and colours stay unset, while Xamarin.Forms'
        /// renderer copies them from the element.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateNativeControl());
            }
            base.OnElementChanged(e);
        }
    }

    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context)
            : base(context)
        {
        }

        // The headless platform builds no tab bar, so no tab gets an icon drawn.
        [Obsolete]
        protected virtual void SetTabIcon(TabLayout.Tab tab, FileImageSource icon)
        {
        }
    }
}
