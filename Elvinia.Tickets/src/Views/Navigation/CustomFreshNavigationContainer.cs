/*
 * Navigation container that behaves like its FreshMvvm base but sets the bar text colour to white
 * from both constructors, so pages shown in it get white bar text.
 */
using FreshMvvm;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Navigation
{
    public class CustomFreshNavigationContainer : FreshNavigationContainer
    {
        public CustomFreshNavigationContainer(Page page) : base(page)
        {
            SetStatusbarTextColor();
        }

        public CustomFreshNavigationContainer(Page page, string navigationPageName) : base(page, navigationPageName)
        {
            SetStatusbarTextColor();
        }

        private void SetStatusbarTextColor()
        {
            BarTextColor = Color.White;
        }
    }
}
