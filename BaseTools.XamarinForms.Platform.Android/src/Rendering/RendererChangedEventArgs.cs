/*
 * Immutable pair of renderers passed with RendererTracker.RendererChanged. OldRenderer is null on
 * the first attach, and NewRenderer is null when the tracked renderer is released.
 */
using System;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.Rendering
{
    public class RendererChangedEventArgs : EventArgs
    {
        public RendererChangedEventArgs(IVisualElementRenderer oldRenderer, IVisualElementRenderer newRenderer)
        {
            this.NewRenderer = newRenderer;
            this.OldRenderer = oldRenderer;
        }

        public IVisualElementRenderer OldRenderer { get; private set; }

        public IVisualElementRenderer NewRenderer { get; private set; }
    }
}
