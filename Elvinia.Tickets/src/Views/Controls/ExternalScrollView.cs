/*
 * ScrollView subclass with no members of its own.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class ExternalScrollView : ScrollView
    {
    }
}
