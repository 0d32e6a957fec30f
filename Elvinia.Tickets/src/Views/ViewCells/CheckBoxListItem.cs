/*
 * A grid with a wrapping label in a star column and a 24x24 check-box image in an auto column. Two
 * tap recognizers, one on the whole row and one on the label, both end in Toggle or in
 * TextTappedCommand. Toggle either flips IsChecked, which goes back to the source through the
 * two-way binding, or defers to Command. The image is refreshed only from the IsChecked change
 * handler and once in the constructor.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// Text with a check box showing IsChecked. A tap on the row runs Command when one is set (the
    /// command changes the bound state), otherwise it flips IsChecked, which binds two-way. With a
    /// TextTappedCommand a tap on the text runs that instead, with TextTappedCommandParameter.
    /// </summary>
    public class CheckBoxListItem : Grid
    {
        /// <summary>
        /// The handler copies Text into the label instead of binding the label, so the label
        /// changes only when Text changes.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBoxListItem), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBoxListItem)bindable)._label.Text = (string)newValue);

        public static readonly BindableProperty TextDecorationProperty = BindableProperty.Create(nameof(TextDecoration), typeof(TextDecorations), typeof(CheckBoxListItem), TextDecorations.None,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBoxListItem)bindable)._label.TextDecorations = (TextDecorations)newValue);

        /// <summary>
        /// TwoWay is the default binding mode, so the flip in Toggle also updates a bound source
        /// without the caller asking for it.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBoxListItem), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBoxListItem)bindable).UpdateCheckBox());

        /// <summary>
        /// Executed with a null parameter, so the command has to know which item it belongs to from
        /// its own state.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CheckBoxListItem));

        public static readonly BindableProperty TextTappedCommandProperty = BindableProperty.Create(nameof(TextTappedCommand), typeof(ICommand), typeof(CheckBoxListItem));

        public static readonly BindableProperty TextTappedCommandParameterProperty = BindableProperty.Create(nameof(TextTappedCommandParameter), typeof(object), typeof(CheckBoxListItem));

        private readonly Label _label = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap };
        private readonly Image _checkBox = new Image { VerticalOptions = LayoutOptions.Center, WidthRequest = 24, HeightRequest = 24 };

        public CheckBoxListItem()
        {
            MinimumHeightRequest = 44;
            ColumnSpacing = 10;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _label.SetDynamicResource(Label.FontSizeProperty, "LargerFontSize");
            Children.Add(_label, 0, 0);
            Children.Add(_checkBox, 1, 0);
            // Needed because change handlers do not run for the default false value; without this
            // call the image would have no source until IsChecked first changed.
            UpdateCheckBox();

            var rowTap = new TapGestureRecognizer();
            rowTap.Tapped += (sender, args) => Toggle();
            GestureRecognizers.Add(rowTap);

            var textTap = new TapGestureRecognizer();
            textTap.Tapped += (sender, args) => OnTextTapped();
            _label.GestureRecognizers.Add(textTap);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public TextDecorations TextDecoration
        {
            get => (TextDecorations)GetValue(TextDecorationProperty);
            set => SetValue(TextDecorationProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ICommand TextTappedCommand
        {
            get => (ICommand)GetValue(TextTappedCommandProperty);
            set => SetValue(TextTappedCommandProperty, value);
        }

        public object TextTappedCommandParameter
        {
            get => GetValue(TextTappedCommandParameterProperty);
            set => SetValue(TextTappedCommandParameterProperty, value);
        }

        private void UpdateCheckBox()
        {
            // The image is the only place the state is shown; the label's look does not depend on
            // IsChecked.
            _checkBox.Source = IsChecked ? "ic_checkbox_active.png" : "ic_checkbox_normal.png";
        }

        private void OnTextTapped()
        {
            // Without a TextTappedCommand, a tap on the text acts like a tap on the row.
            if (TextTappedCommand == null)
            {
                Toggle();
            }
            else if (TextTappedCommand.CanExecute(TextTappedCommandParameter))
            {
                TextTappedCommand.Execute(TextTappedCommandParameter);
            }
        }

        private void Toggle()
        {
            // For example, with Command null and IsChecked false, a tap sets IsChecked to true,
            // the handler switches to the active image, and the two-way binding writes true back.
            // When Command is set, IsChecked is not touched here.
            if (Command == null)
            {
                IsChecked = !IsChecked;
            }
            else if (Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
