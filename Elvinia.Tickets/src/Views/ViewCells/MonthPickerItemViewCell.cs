/*
 * An extended view cell whose whole visual content is built by InitializeComponent in its
 * constructor.
 */
using BaseTools.XamarinForms.UI.Effects;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
	public partial class MonthPickerItemViewCell : ExtendedViewCell
	{
		public MonthPickerItemViewCell()
		{
			InitializeComponent();
		}
	}
}
