/*
 * Defines a XAML style dictionary whose entries load only when Initialize runs, not at
 * construction.
 */
using Elvinia.Tickets.Extensions.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
    public partial class GlobalStyles : ResourceDictionary, ILazyInitializedResources
    {
        /// <summary>
        /// Empty, so a new instance holds no styles until Initialize is called.
        /// </summary>
        public GlobalStyles()
        {
        }

        public void Initialize()
        {
            InitializeComponent();
        }
    }
}
