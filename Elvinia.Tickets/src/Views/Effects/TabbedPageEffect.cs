using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// IsTabBarVisible (true by default) on a TabbedPage: while it is false the page carries this
    /// effect, which hides the native tab bar.
    /// </summary>
    public class TabbedPageEffect : ElviniaEffect
    {
        public static readonly BindableProperty IsTabBarVisibleProperty = BindableProperty.CreateAttached("IsTabBarVisible", typeof(bool), typeof(TabbedPageEffect), true,
            propertyChanged: (bindable, oldValue, newValue) => Toggle<TabbedPageEffect>(bindable, !(bool)newValue));

        public TabbedPageEffect()
            : base(nameof(TabbedPageEffect))
        {
        }

        public static bool GetIsTabBarVisible(BindableObject page) => (bool)page.GetValue(IsTabBarVisibleProperty);

        public static void SetIsTabBarVisible(BindableObject page, bool value) => page.SetValue(IsTabBarVisibleProperty, value);
    }
}
