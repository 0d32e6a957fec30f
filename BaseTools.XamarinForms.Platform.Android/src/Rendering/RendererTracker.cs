/*
 * Follows which native renderer currently belongs to one Xamarin.Forms element and reports each
 * change as a RendererChanged event. StartListen hooks the element's PropertyChanged for the
 * renderer property and also checks the current value at once. Every renderer found is subscribed
 * for ElementChanged, and when that renderer moves off the element the tracker clears Renderer.
 * The Renderer setter is the one place that raises the event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.Rendering
{
    public class RendererTracker
    {
        IVisualElementRenderer _renderer;

        /// <summary>
        /// Calls onNewRenderer for the current renderer, if there is one, and for each later one;
        /// detach notifications are filtered out. The tracker is not returned and stays reachable
        /// through the handler it adds to the element's PropertyChanged.
        /// </summary>
        public static void InvokeOnNative(VisualElement element, Action<IVisualElementRenderer> onNewRenderer)
        {
            RendererTracker tracker = new RendererTracker(element);
            tracker.RendererChanged +=
                (s, e) =>
                {
                    if (e.NewRenderer != null)
                        onNewRenderer(e.NewRenderer);
                };
            tracker.StartListen();
        }


        public RendererTracker(VisualElement element)
        {
            this.VisualElement = element;
        }

        /// <summary>
        /// Подписывается на события элемента для возможности отследить изменение рендерера.
        /// </summary>
        public void StartListen()
        {
            VisualElement.PropertyChanged += OnPropertyChanged;
            TryFindRenderer(VisualElement);
        }

        public VisualElement VisualElement { get; private set; }

        public event EventHandler<RendererChangedEventArgs> RendererChanged;

        public IVisualElementRenderer Renderer
        {
            get { return _renderer; }
            private set
            {
                // Assigning the same reference raises nothing, so finding the same renderer again
                // through PropertyChanged produces no duplicate event.
                if (_renderer != value)
                {
                    var oldRenderer = _renderer;

                    _renderer = value;
                    var rendererChanged = RendererChanged;
                    if (rendererChanged != null)
                    {
                        rendererChanged(this, new RendererChangedEventArgs(oldRenderer, value));
                    }
                }
            }
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Renderer")
            {
                var element = (VisualElement)sender;
                TryFindRenderer(element);
            }
        }

        void TryFindRenderer(VisualElement element)
        {
            var actualNewRenderer = element.GetRenderer();
            if (actualNewRenderer != null)
            {
                OnRendererAttached(actualNewRenderer);
            }
        }

        void OnRendererAttached(IVisualElementRenderer newRenderer)
        {
            newRenderer.ElementChanged += OnElementChanged;

            Renderer = newRenderer;
        }

        /// <summary>
        /// A renderer's ElementChanged means it now serves a different element or none, so it is
        /// unsubscribed and released from this tracker.
        /// </summary>
        void OnElementChanged(object sender, VisualElementChangedEventArgs e)
        {
            var oldRenderer = (IVisualElementRenderer)sender;
            oldRenderer.ElementChanged -= OnElementChanged;

            OnRendererDetaching(oldRenderer);
        }

        void OnRendererDetaching(IVisualElementRenderer oldRenderer)
        {

            if (Renderer == oldRenderer)
            {
                Renderer = null;
            }
        }
    }
}
