/*
 * Adds two flags to a ScrollView: a bindable IsScrollingEnabled that defaults to true, and a
 * plain, non-bindable IsNestedScrollView property.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class ExtendedScrollView : ScrollView
    {
        public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(nameof(IsScrollingEnabled), typeof(bool), typeof(ExtendedScrollView), true);

        public bool IsNestedScrollView { get; set; }

        public bool IsScrollingEnabled
        {
            get => (bool)GetValue(IsScrollingEnabledProperty);
            set => SetValue(IsScrollingEnabledProperty, value);
        }
    }
}
