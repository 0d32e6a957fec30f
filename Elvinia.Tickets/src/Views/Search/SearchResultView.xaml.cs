/*
 * Code-behind for a Grid-derived view whose layout and children come from its paired XAML markup.
 */
namespace Elvinia.Tickets.Views.Search
{
    using BaseTools.XamarinForms.UI.Effects;
    using System.CodeDom.Compiler;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// A view listing search results.
    /// </summary>
    public partial class SearchResultView : Grid
    {
        public SearchResultView()
        {
            // Builds the XAML-defined children; without this call the grid stays empty and named
            // elements remain null.
            this.InitializeComponent();
        }
    }
}
