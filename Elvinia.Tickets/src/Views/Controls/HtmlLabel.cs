using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A label whose Text is HTML (also read as HtmlText by the platform renderer), with links in
    /// LinkColor and, when DetectLinks is set, plain web addresses, e-mails and dates made links.
    /// </summary>
    public class HtmlLabel : Label
    {
        public static readonly BindableProperty LinkColorProperty = BindableProperty.Create(nameof(LinkColor), typeof(Color), typeof(HtmlLabel), Color.Default);

        public static readonly BindableProperty DetectLinksProperty = BindableProperty.Create(nameof(DetectLinks), typeof(bool), typeof(HtmlLabel), true);

        public HtmlLabel()
        {
            TextType = TextType.Html;
        }

        public string HtmlText => Text ?? string.Empty;

        public Color LinkColor
        {
            get => (Color)GetValue(LinkColorProperty);
            set => SetValue(LinkColorProperty, value);
        }

        public bool DetectLinks
        {
            get => (bool)GetValue(DetectLinksProperty);
            set => SetValue(DetectLinksProperty, value);
        }
    }
}
