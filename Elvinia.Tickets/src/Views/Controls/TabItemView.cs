using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Header of one tab, showing the Text of its tab view model.
    /// </summary>
    public class TabItemView : ContentView
    {
        public TabItemView()
        {
            Padding = 16;
            var label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, "Text");
            Content = label;
        }
    }
}
