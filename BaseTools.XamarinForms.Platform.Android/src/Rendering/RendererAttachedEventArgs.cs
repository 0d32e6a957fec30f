/*
 * Data carrier for ViewRenderingHelper.RendererAttached, holding the element whose renderer
 * property changed along with its old and new renderer values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.Rendering
{
    public class RendererAttachedEventArgs
    {
        public VisualElement VisualElement { get; set; }

        public IVisualElementRenderer OldRenderer { get; set; }

        public IVisualElementRenderer Renderer { get; set; }
    }
}
