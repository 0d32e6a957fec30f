/*
 * Exposes Xamarin.Forms' non-public Android renderer property through reflection and adds
 * extension methods to create, read and store an element's renderer in it. AttachToRendererChanged
 * wraps the property's change callback. After that, every renderer stored on any element, whether
 * by Xamarin.Forms or by CreateRenderer and SetRenderer here, is also reported through the static
 * RendererAttached event.
 */
using Android.Content;
using Android.Graphics.Drawables;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.Rendering
{
    public static class ViewRenderingHelper
    {
        const string PlatformTypeName = "Xamarin.Forms.Platform.Android.Platform, Xamarin.Forms.Platform.Android";

        static Type _platformType;
        static BindableProperty _rendererProperty;

        /// <summary>
        /// Resolved on first access. The Platform type is loaded by its assembly-qualified name,
        /// throwing if it is missing, and its static RendererProperty field is read; later calls
        /// return the cached object.
        /// </summary>
        public static BindableProperty RendererProperty
        {
            get
            {
                if (_rendererProperty == null)
                {
                    _platformType = Type.GetType(PlatformTypeName, throwOnError: true);
                    _rendererProperty =
                        (BindableProperty)_platformType.GetRuntimeFields().FirstOrDefault(f => f.Name == "RendererProperty")
                        .GetValue(null);
                }
                return _rendererProperty;
            }
        }

        static bool _isRendererAttachedActive;

        public static event EventHandler<RendererAttachedEventArgs> RendererAttached;

        /// <summary>
        /// Каждый раз когда Platform.Android создает рендерер, то он пишет его в свойство
        /// </summary>
        public static void AttachToRendererChanged()
        {
            // The flag makes the wrapping happen only once. A second wrap would chain the already
            // wrapped handler and raise RendererAttached twice per change.
            if (!_isRendererAttachedActive)
            {
                _isRendererAttachedActive = true;

                var rendererProperty = ViewRenderingHelper.RendererProperty;

                // BindableProperty keeps its change callback in a non-public PropertyChanged
                // property. Reading it and writing a new delegate back swaps the callback on this
                // one shared property, so the change applies to all elements.
                PropertyInfo propertyChangedProperty =
                    typeof(BindableProperty).GetTypeInfo()
                    .GetDeclaredProperty("PropertyChanged");

                BindableProperty.BindingPropertyChangedDelegate originalHandler =
                    (BindableProperty.BindingPropertyChangedDelegate)propertyChangedProperty.GetValue(rendererProperty);

                BindableProperty.BindingPropertyChangedDelegate propertyChangedHandler =
                    (source, oldObj, newObj) =>
                    {
                        // Xamarin.Forms' own callback runs first. Subscribers then see the change
                        // with a null sender, because the event is static.
                        originalHandler(source, oldObj, newObj);

                        var visualElement = ((VisualElement)source);
                        var oldRenderer = (IVisualElementRenderer)oldObj;
                        var newRenderer = (IVisualElementRenderer)newObj;

                        RendererAttached?.Invoke(null, new RendererAttachedEventArgs
                        {
                            VisualElement = visualElement,
                            OldRenderer = oldRenderer,
                            Renderer = newRenderer,
                        });
                    };

                propertyChangedProperty.SetValue(rendererProperty, propertyChangedHandler);
            }
        }

        public static IVisualElementRenderer CreateRenderer(this VisualElement bindableObject)
        {
            // Storing the new renderer in the property also triggers the wrapped callback, so
            // RendererAttached fires if it has been enabled.
            IVisualElementRenderer r = Xamarin.Forms.Platform.Android.Platform.CreateRenderer(bindableObject);
            bindableObject.SetValue(RendererProperty, r);
            return r;
        }

        public static IVisualElementRenderer GetRenderer(this VisualElement bindableObject)
        {
            return (IVisualElementRenderer)bindableObject.GetValue(RendererProperty);
        }

        public static void SetRenderer(this VisualElement bindableObject, IVisualElementRenderer renderer)
        {
            bindableObject.SetValue(RendererProperty, renderer);
        }

        public static CellRenderer GetCellRenderer(this Cell cell)
        {
            return CellRendererHelper.Instance.DetermineRenderer(cell);
        }
    }
}
