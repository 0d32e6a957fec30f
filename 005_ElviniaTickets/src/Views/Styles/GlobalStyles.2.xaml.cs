using Elvinia.Tickets.Extensions.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
	public partial class GlobalStyles : Xamarin.Forms.ResourceDictionary, ILazyInitializedResources
	{
		/// <summary>
		/// Loads no XAML here, so the dictionary stays empty until lazily initialized.
		/// </summary>
		public GlobalStyles()
		{
		}
	}
}
