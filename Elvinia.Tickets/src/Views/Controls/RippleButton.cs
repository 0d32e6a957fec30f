/*
 * Extends the base RippleButton with bindable appearance settings: background and text colours for
 * normal, pressed and disabled states, a border colour and width, a ripple switch and a line break
 * mode. The class only declares and stores these values. It registers no change callbacks and
 * draws nothing itself, so any visual effect depends on whatever reads the properties.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// The app's button: the platform draws it in NormalColor, PressedColor while pressed and
    /// DisabledColor while disabled (text likewise), with a border, a ripple and the text's
    /// LineBreakMode.
    /// </summary>
    public class RippleButton : BaseTools.XamarinForms.UI.Controls.RippleButton
    {
        /// <summary>
        /// Color.Default means unset, which keeps it distinct from any real colour; all six state
        /// colours start this way.
        /// </summary>
        public static readonly BindableProperty NormalColorProperty = BindableProperty.Create(nameof(NormalColor), typeof(Color), typeof(RippleButton), Color.Default);

        public static readonly BindableProperty PressedColorProperty = BindableProperty.Create(nameof(PressedColor), typeof(Color), typeof(RippleButton), Color.Default);

        public static readonly BindableProperty DisabledColorProperty = BindableProperty.Create(nameof(DisabledColor), typeof(Color), typeof(RippleButton), Color.Default);

        public static readonly BindableProperty NormalTextColorProperty = BindableProperty.Create(nameof(NormalTextColor), typeof(Color), typeof(RippleButton), Color.Default);

        public static readonly BindableProperty PressedTextColorProperty = BindableProperty.Create(nameof(PressedTextColor), typeof(Color), typeof(RippleButton), Color.Default);

        public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(RippleButton), Color.Default);

        /// <summary>
        /// Transparent with width 0 by default, so a border shows only when both a colour and a
        /// width are given.
        /// </summary>
        public static readonly BindableProperty BackgroundBorderColorProperty = BindableProperty.Create(nameof(BackgroundBorderColor), typeof(Color), typeof(RippleButton), Color.Transparent);

        /// <summary>
        /// The default is written as 0d so its type matches the double property type. An int 0 here
        /// would be rejected when the property is created.
        /// </summary>
        public static readonly BindableProperty BackgroundBorderWidthProperty = BindableProperty.Create(nameof(BackgroundBorderWidth), typeof(double), typeof(RippleButton), 0d);

        /// <summary>
        /// The ripple is on unless turned off.
        /// </summary>
        public static readonly BindableProperty IsRippleEnabledProperty = BindableProperty.Create(nameof(IsRippleEnabled), typeof(bool), typeof(RippleButton), true);

        /// <summary>
        /// WordWrap by default lets long text span several lines; a value such as TailTruncation
        /// keeps it on one.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(RippleButton), LineBreakMode.WordWrap);

        /// <summary>
        /// Each wrapper only reads and writes its bindable property, so styles, bindings and code
        /// all set the same stored value.
        /// </summary>
        public Color NormalColor
        {
            get => (Color)GetValue(NormalColorProperty);
            set => SetValue(NormalColorProperty, value);
        }

        public Color PressedColor
        {
            get => (Color)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        public Color DisabledColor
        {
            get => (Color)GetValue(DisabledColorProperty);
            set => SetValue(DisabledColorProperty, value);
        }

        public Color NormalTextColor
        {
            get => (Color)GetValue(NormalTextColorProperty);
            set => SetValue(NormalTextColorProperty, value);
        }

        public Color PressedTextColor
        {
            get => (Color)GetValue(PressedTextColorProperty);
            set => SetValue(PressedTextColorProperty, value);
        }

        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        public Color BackgroundBorderColor
        {
            get => (Color)GetValue(BackgroundBorderColorProperty);
            set => SetValue(BackgroundBorderColorProperty, value);
        }

        public double BackgroundBorderWidth
        {
            get => (double)GetValue(BackgroundBorderWidthProperty);
            set => SetValue(BackgroundBorderWidthProperty, value);
        }

        public bool IsRippleEnabled
        {
            get => (bool)GetValue(IsRippleEnabledProperty);
            set => SetValue(IsRippleEnabledProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }
    }
}
