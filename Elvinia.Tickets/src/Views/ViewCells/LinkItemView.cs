/*
 * Wraps a label bound to the BindingContext's Label property. SetLinkAnimation returns the tap
 * recognizer, whose command and parameter are bound to this view's own Command and
 * CommandParameter, so a page can bind those two independently of the row's data.
 */
using System.Windows.Input;
using Elvinia.Tickets.Helpers;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// A link row showing the bound document's Label in the link style; a tap flashes the clicked
    /// style and runs Command with CommandParameter.
    /// </summary>
    public class LinkItemView : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LinkItemView));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LinkItemView));

        public LinkItemView()
        {
            Padding = new Thickness(16, 10);
            var label = new Label { LineBreakMode = LineBreakMode.WordWrap };
            label.SetBinding(Label.TextProperty, "Label");
            // The tap recognizer returned here is the one that runs the command; a separate
            // recognizer would not share the link animation.
            var tap = label.SetLinkAnimation();
            // source: this takes the command from this view's property, not from the
            // BindingContext that supplies the label text.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            Content = label;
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
