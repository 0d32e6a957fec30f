using System.Collections.Generic;
using BaseTools.Core.DI;
using Autofac;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// Queries on the Forms element tree: ancestors through Parent, descendants through the
    /// logical children, and positions through the registered ControlPositionProviderBase.
    /// </summary>
    public static class VisualTreeHelper
    {
        /// <summary>
        /// The nearest ancestor of type T (the element itself is not considered), or null.
        /// </summary>
        public static T FindAncestor<T>(this Element element) where T : Element
        {
            for (var current = element?.Parent; current != null; current = current.Parent)
            {
                if (current is T match)
                {
                    return match;
                }
            }

            return null;
        }

        /// <summary>
        /// Every descendant, depth first, without the element itself.
        /// </summary>
        public static IEnumerable<Element> GetVisualDescendants(this Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;

                foreach (var descendant in child.GetVisualDescendants())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The element's offset from relativeTo, or null while either has no native view or no
        /// position provider is registered.
        /// </summary>
        public static Point? DetermineRelativePosition(this VisualElement element, VisualElement relativeTo)
        {
            var provider = ServiceFactory.Instance?.Container.ResolveOptional<ControlPositionProviderBase>();
            return provider?.TryDetermineRelativePosition(element, relativeTo);
        }
    }
}
