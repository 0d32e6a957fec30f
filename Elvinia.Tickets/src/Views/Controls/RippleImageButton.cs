/*
 * Adds three image properties to RippleButton. Only Source is used by this code: it is copied into
 * the inherited ImageSource on every change, while PressedSource and DisabledSource are only
 * stored.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A RippleButton whose image is Source, PressedSource while pressed and DisabledSource while
    /// disabled (the platform renderer swaps them).
    /// </summary>
    public class RippleImageButton : RippleButton
    {
        /// <summary>
        /// Setting Source to null clears ImageSource too. Setting ImageSource directly bypasses
        /// Source, so the two can then differ.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(RippleImageButton), null,
            propertyChanged: (b, o, n) => ((RippleImageButton)b).ImageSource = (ImageSource)n);

        /// <summary>
        /// No change callback; this value is only stored.
        /// </summary>
        public static readonly BindableProperty PressedSourceProperty = BindableProperty.Create(nameof(PressedSource), typeof(ImageSource), typeof(RippleImageButton), null);

        public static readonly BindableProperty DisabledSourceProperty = BindableProperty.Create(nameof(DisabledSource), typeof(ImageSource), typeof(RippleImageButton), null);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource PressedSource
        {
            get => (ImageSource)GetValue(PressedSourceProperty);
            set => SetValue(PressedSourceProperty, value);
        }

        public ImageSource DisabledSource
        {
            get => (ImageSource)GetValue(DisabledSourceProperty);
            set => SetValue(DisabledSourceProperty, value);
        }
    }
}
