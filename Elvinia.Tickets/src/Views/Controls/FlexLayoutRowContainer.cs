/*
 * StackLayout that, once it has a positive width, measures against that width instead of the width
 * constraint it is given.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class FlexLayoutRowContainer : StackLayout
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            widthConstraint = Bounds.Width <= 0 ? widthConstraint : Bounds.Width;

            return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
