using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A poster image filling its place; callers set Aspect to show it whole instead.
    /// </summary>
    public class MoviePoster : CachedImage
    {
        public MoviePoster()
        {
            Aspect = Aspect.AspectFill;
        }
    }
}
