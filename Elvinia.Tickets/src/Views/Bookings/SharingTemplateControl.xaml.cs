/*
 * A Grid whose children are declared in compiled XAML; its measurement pass defers entirely to the
 * base Grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Bookings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharingTemplateControl : Grid
    {
        public SharingTemplateControl()
        {
            // Builds the child views declared in the XAML markup for this control.
            InitializeComponent();
        }
        private void Label_SizeChanged(object sender, System.EventArgs e)
        {
            // The cast throws InvalidCastException if the handler is attached to anything that is
            // not a View.
            var label = (View)sender;
            var height = label.Height.ToString();
            var width = label.Width.ToString();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeValue = base.OnMeasure(widthConstraint, heightConstraint);
            var minimum = sizeValue.Minimum.ToString();
            var sizeValueRequest = sizeValue.Request.ToString();
            // Grid's own size request is returned unmodified, so layout is the same as for a plain
            // Grid.
            return sizeValue;
        }
    }
}
