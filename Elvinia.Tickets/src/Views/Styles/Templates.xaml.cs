/*
 * Resource dictionary whose XAML content loads only when Initialize runs, since the constructor
 * does nothing.
 */
using Elvinia.Tickets.Extensions.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
	public partial class Templates : Xamarin.Forms.ResourceDictionary, ILazyInitializedResources
	{
        public void Initialize()
        {
            InitializeComponent();
        }

        public Templates()
		{
		}
	}
}
