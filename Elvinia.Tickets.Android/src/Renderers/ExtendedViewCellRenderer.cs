/*
 * Renders ExtendedViewCell rows on Android, adjusting the native cell's Clickable flag after the
 * base has built or reused the view.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elvinia.Tickets.Views.ViewCells;
using Android.Runtime;
using Elvinia.Tickets.Renderers;

[assembly: ExportRenderer(typeof(ExtendedViewCell), typeof(ExtendedViewCellRenderer))]
namespace Elvinia.Tickets.Renderers
{
    [Preserve(AllMembers = true)]
    public class ExtendedViewCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
            if (item is ExtendedViewCell viewCell)
            {
                // The flag is inverted: IsClickable true gives a non-clickable native view, and
                // false gives a clickable one. Cells of other types keep what the base produced.
                cell.Clickable = !viewCell.IsClickable;
            }

            return cell;
        }
    }
}
