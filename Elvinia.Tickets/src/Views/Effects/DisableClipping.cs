using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// IsClippingToBoundsDisabled puts a DisableClippingEffect on the element, which lets the native
    /// view draw outside its bounds (ripples, shadows), and takes it off again.
    /// </summary>
    public static class DisableClipping
    {
        public static readonly BindableProperty IsClippingToBoundsDisabledProperty = BindableProperty.CreateAttached("IsClippingToBoundsDisabled", typeof(bool), typeof(DisableClipping), false,
            propertyChanged: (bindable, oldValue, newValue) => ElviniaEffect.Toggle<DisableClippingEffect>(bindable, (bool)newValue));

        public static bool GetIsClippingToBoundsDisabled(BindableObject view) => (bool)view.GetValue(IsClippingToBoundsDisabledProperty);

        public static void SetIsClippingToBoundsDisabled(BindableObject view, bool value) => view.SetValue(IsClippingToBoundsDisabledProperty, value);
    }

    public class DisableClippingEffect : ElviniaEffect
    {
        public DisableClippingEffect()
            : base(nameof(DisableClippingEffect))
        {
        }
    }
}
