/*
 * Attached command for a ScrollView that runs while a scroll nears the bottom of the content.
 * Setting a command hooks the static Scrolled handler once, and setting null unhooks it.
 */
using System.Windows.Input;
using BaseTools.Core.Utility;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// ScrolledToEndCommand runs when a vertical scroll comes within one viewport height of the
    /// end of the content.
    /// </summary>
    public static class ScrollViewExtension
    {
        public static readonly BindableProperty ScrolledToEndCommandProperty = BindableProperty.CreateAttached("ScrolledToEndCommand", typeof(ICommand), typeof(ScrollViewExtension), null,
            propertyChanged: (b, o, n) =>
            {
                var scrollView = (ScrollView)b;
                scrollView.Scrolled -= OnScrolled;
                if (n != null)
                {
                    scrollView.Scrolled += OnScrolled;
                }
            });

        public static ICommand GetScrolledToEndCommand(BindableObject scrollView) => (ICommand)scrollView.GetValue(ScrolledToEndCommandProperty);

        public static void SetScrolledToEndCommand(BindableObject scrollView, ICommand value) => scrollView.SetValue(ScrolledToEndCommandProperty, value);

        private static void OnScrolled(object sender, ScrolledEventArgs e)
        {
            var scrollView = (ScrollView)sender;
            // Compares the content left below the viewport with one viewport height. Content 2000,
            // height 500 and ScrollY 1000 leave 500, so the command runs, and it runs again on
            // every later Scrolled event inside that zone.
            if (scrollView.ContentSize.Height - e.ScrollY - scrollView.Height <= scrollView.Height)
            {
                GetScrolledToEndCommand(scrollView).InvokeSafe();
            }
        }
    }
}
