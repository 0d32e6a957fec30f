/*
 * Places every non-null child at the panel's top-left corner at its own unconstrained size,
 * ignoring the panel's width and height, so children overlap and may reach past the panel.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class InfinityPanel : Layout<View>
    {
        public IList<Element> ContentViews => (IList<Element>)Children;

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                View child = Children[i];

                if (child != null)
                {
                    // Infinite width and height let the child report its full natural size,
                    // margins included.
                    SizeRequest desiredSize = child.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins);

                    LayoutChildIntoBoundingRegion(child, new Rectangle(0, 0, desiredSize.Request.Width, desiredSize.Request.Height));
                }
            }
        }
    }
}
