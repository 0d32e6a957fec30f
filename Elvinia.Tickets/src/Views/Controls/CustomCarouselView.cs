/*
 * Derives from the plugin carousel control and adds no members.
 */
using CarouselView.FormsPlugin.Abstractions;

namespace Elvinia.Tickets.Views.Controls
{
    public class CustomCarouselView : CarouselViewControl
    {
        
    }
}
