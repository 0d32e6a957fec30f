/*
 * Shows a poster image cropped to fill its bounds and turns a tap anywhere on it into a call of
 * the bindable Command with the bindable CommandParameter. Both values are read when the tap
 * happens, so values bound after construction still take effect.
 */
using System.Windows.Input;
using BaseTools.Core.Utility;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A small poster image; a tap runs Command with CommandParameter.
    /// </summary>
    public class SimpleMoviePoster : CachedImage
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SimpleMoviePoster), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SimpleMoviePoster), null);

        public SimpleMoviePoster()
        {
            Aspect = Aspect.AspectFill;
            // The wrapping Command is created once here, and it looks up Command and
            // CommandParameter on each tap instead of capturing them.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Command.InvokeSafe(CommandParameter)) });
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
    }
}
