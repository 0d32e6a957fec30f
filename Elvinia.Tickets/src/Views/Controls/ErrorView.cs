/*
 * An error message over a centred retry button, each bound to the view's own property.
 */
using System.Windows.Input;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// An error message with a button that runs RetryCommand.
    /// </summary>
    public class ErrorView : ContentView
    {
        /// <summary>
        /// Both properties have a null default; the label and button read them through bindings to
        /// this view.
        /// </summary>
        public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(ErrorView), null);

        public static readonly BindableProperty RetryCommandProperty = BindableProperty.Create(nameof(RetryCommand), typeof(ICommand), typeof(ErrorView), null);

        public ErrorView()
        {
            var message = new Label { HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            // The source is this view, so its BindingContext does not affect what the label reads.
            message.SetBinding(Label.TextProperty, new Binding(nameof(ErrorMessage), source: this));
            var retry = new RippleButton { HorizontalOptions = LayoutOptions.Center, Text = StringResources.Common_Retry };
            // With a null RetryCommand the button stays but does nothing.
            retry.SetBinding(Button.CommandProperty, new Binding(nameof(RetryCommand), source: this));
            Content = new StackLayout { Padding = 16, Children = { message, retry } };
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public ICommand RetryCommand
        {
            get => (ICommand)GetValue(RetryCommandProperty);
            set => SetValue(RetryCommandProperty, value);
        }
    }
}
