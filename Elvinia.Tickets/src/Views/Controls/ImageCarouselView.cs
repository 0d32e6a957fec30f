namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// The media carousel of the details pages: one image or trailer of ItemsSource at Position.
    /// </summary>
    public class ImageCarouselView : CustomCarouselView
    {
    }
}
