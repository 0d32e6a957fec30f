/*
 * Declares three controls that hold only bindable state and events; none of them draws or reads
 * touches itself. RippleButton and RoundedBoxView add look settings to stock views. ImageButton
 * exposes entry points that a platform side calls, and raises events from them. Each bindable
 * property is created with nameof of its CLR wrapper, so bindings and XAML, which look properties
 * up by name, find the wrapper.
 */
using System;
using System.Windows.Input;
using BaseTools.Core.Utility;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Controls
{
    /// <summary>
    /// A Button drawn with a ripple by the platform; without system paddings its native padding is
    /// zero, and ImageMargin spaces its image.
    /// </summary>
    public class RippleButton : Button
    {
        /// <summary>
        /// Defaults to false, so a RippleButton has no system paddings unless this is set.
        /// </summary>
        public static readonly BindableProperty HasSystemPaddingsProperty = BindableProperty.Create(nameof(HasSystemPaddings), typeof(bool), typeof(RippleButton), false);

        /// <summary>
        /// The default Thickness is zero on all four sides.
        /// </summary>
        public static readonly BindableProperty ImageMarginProperty = BindableProperty.Create(nameof(ImageMargin), typeof(Thickness), typeof(RippleButton), default(Thickness));

        public bool HasSystemPaddings
        {
            get => (bool)GetValue(HasSystemPaddingsProperty);
            set => SetValue(HasSystemPaddingsProperty, value);
        }

        public Thickness ImageMargin
        {
            get => (Thickness)GetValue(ImageMarginProperty);
            set => SetValue(ImageMarginProperty, value);
        }
    }

    /// <summary>
    /// A BoxView with a stroke of StrokeColor and StrokeThickness around its rounded corners.
    /// </summary>
    public class RoundedBoxView : BoxView
    {
        /// <summary>
        /// Color.Default is the default, meaning no explicit stroke color.
        /// </summary>
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(RoundedBoxView), Color.Default);

        /// <summary>
        /// Defaults to 0.
        /// </summary>
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(RoundedBoxView), 0d);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }

    /// <summary>
    /// An image that acts as a button: Source, PressedSource while pressed, ImagePadding around
    /// it. The platform reports clicks and presses through OnClicked/OnPressed/OnReleased; a click
    /// raises Clicked and runs Command.
    /// </summary>
    public class ImageButton : View
    {
        /// <summary>
        /// Defaults to null; PressedSource is also null by default.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);

        public static readonly BindableProperty PressedSourceProperty = BindableProperty.Create(nameof(PressedSource), typeof(ImageSource), typeof(ImageButton), null);

        /// <summary>
        /// A single value used on every side of the image.
        /// </summary>
        public static readonly BindableProperty ImagePaddingProperty = BindableProperty.Create(nameof(ImagePadding), typeof(double), typeof(ImageButton), 0d);

        /// <summary>
        /// Both the command and its parameter default to null.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton), null);

        public event EventHandler Clicked;

        public event EventHandler Pressed;

        public event EventHandler Released;

        /// <summary>
        /// The converter lets XAML give a plain string, such as a file name or a URI, for the
        /// source.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource PressedSource
        {
            get => (ImageSource)GetValue(PressedSourceProperty);
            set => SetValue(PressedSourceProperty, value);
        }

        public double ImagePadding
        {
            get => (double)GetValue(ImagePaddingProperty);
            set => SetValue(ImagePaddingProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Clicked handlers run before the command, and the command gets CommandParameter.
        /// </summary>
        public void OnClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command.InvokeSafe(CommandParameter);
        }

        /// <summary>
        /// Only raises the event; nothing here swaps the image to PressedSource.
        /// </summary>
        public void OnPressed()
        {
            Pressed?.Invoke(this, EventArgs.Empty);
        }

        public void OnReleased()
        {
            Released?.Invoke(this, EventArgs.Empty);
        }
    }
}
