/*
 * Builds a fixed three-column title bar whose inner views bind back to this control's own bindable
 * properties, so setting Title, Command or the like flows straight into the back button, label and
 * right button. Bindings do not handle visibility. The properties that decide it (GoBackCommand,
 * IsTopLevelPage, ButtonText, ButtonIcon, RightView) each call UpdateButtons on change, which
 * recomputes both buttons' IsVisible from the current values. RightView puts a caller-supplied
 * view into the third column and hides the built-in right button while it is present.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// The title bar of a page: a back button running GoBackCommand (none on top-level pages or
    /// without the command), the Title, and on the right either RightView or a button showing
    /// ButtonText or ButtonIcon that runs Command with CommandParameter.
    /// </summary>
    public class NavigationBar : ContentView
    {
        /// <summary>
        /// No change callback: the title label's binding picks up new values by itself.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationBar), null);

        /// <summary>
        /// A new back command can show or hide the back button, so UpdateButtons reruns. The next
        /// three properties do the same for the same reason.
        /// </summary>
        public static readonly BindableProperty GoBackCommandProperty = BindableProperty.Create(nameof(GoBackCommand), typeof(ICommand), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).UpdateButtons());

        public static readonly BindableProperty IsTopLevelPageProperty = BindableProperty.Create(nameof(IsTopLevelPage), typeof(bool), typeof(NavigationBar), false,
            propertyChanged: (b, o, n) => ((NavigationBar)b).UpdateButtons());

        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).UpdateButtons());

        public static readonly BindableProperty ButtonIconProperty = BindableProperty.Create(nameof(ButtonIcon), typeof(ImageSource), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).UpdateButtons());

        /// <summary>
        /// Command and CommandParameter need no callback because they reach the right button only
        /// through its bindings and do not affect visibility.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NavigationBar), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NavigationBar), null);

        /// <summary>
        /// The callback gets both the old and the new view, so the old one can be taken out of the
        /// grid before the new one goes in.
        /// </summary>
        public static readonly BindableProperty RightViewProperty = BindableProperty.Create(nameof(RightView), typeof(View), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).OnRightViewChanged((View)o, (View)n));

        private readonly Grid _grid;
        private readonly ImageButton _backButton;
        private readonly Button _rightButton;

        public NavigationBar()
        {
            // Starts hidden and appears only after UpdateButtons runs with a non-null
            // GoBackCommand on a bar that is not top-level.
            _backButton = new ImageButton { Source = "ic_back.png", AutomationId = "Back", BackgroundColor = Color.Transparent, Padding = 10, IsVisible = false };
            // The binding source is this control, not the BindingContext, so the inner views
            // follow the bar's own property values whatever context the bar has.
            _backButton.SetBinding(ImageButton.CommandProperty, new Binding(nameof(GoBackCommand), source: this));

            // Tail truncation keeps a long title on one line inside the star column, leaving the
            // buttons their room.
            var title = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            // Hidden until ButtonText or ButtonIcon gives it something to show.
            _rightButton = new Button { BackgroundColor = Color.Transparent, IsVisible = false };
            _rightButton.SetBinding(Button.TextProperty, new Binding(nameof(ButtonText), source: this));
            _rightButton.SetBinding(Button.ImageSourceProperty, new Binding(nameof(ButtonIcon), source: this));
            _rightButton.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            _rightButton.SetBinding(Button.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));

            // The Auto columns size to the buttons, and the Star column gives the title all the
            // remaining width.
            _grid = new Grid
            {
                HeightRequest = 56,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            _grid.Children.Add(_backButton, 0, 0);
            _grid.Children.Add(title, 1, 0);
            // RightView is added to this same cell, column 2. UpdateButtons hides this button
            // whenever RightView is set, so the two never show together.
            _grid.Children.Add(_rightButton, 2, 0);
            Content = _grid;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ICommand GoBackCommand
        {
            get => (ICommand)GetValue(GoBackCommandProperty);
            set => SetValue(GoBackCommandProperty, value);
        }

        public bool IsTopLevelPage
        {
            get => (bool)GetValue(IsTopLevelPageProperty);
            set => SetValue(IsTopLevelPageProperty, value);
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public ImageSource ButtonIcon
        {
            get => (ImageSource)GetValue(ButtonIconProperty);
            set => SetValue(ButtonIconProperty, value);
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

        public View RightView
        {
            get => (View)GetValue(RightViewProperty);
            set => SetValue(RightViewProperty, value);
        }

        private void OnRightViewChanged(View oldView, View newView)
        {
            // A null old view means there was nothing to remove. Removal is by reference to the
            // view that was previously added.
            if (oldView != null)
                _grid.Children.Remove(oldView);
            if (newView != null)
                _grid.Children.Add(newView, 2, 0);
            // Reruns so the right button hides when a view arrives and comes back when RightView
            // is cleared.
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Both conditions are needed. A top-level page with a command set, or any page with a
            // null command, shows no back button.
            _backButton.IsVisible = !IsTopLevelPage && GoBackCommand != null;
            // An empty ButtonText counts as no text, so "" with no icon keeps the button hidden. A
            // set RightView hides it regardless of text or icon.
            _rightButton.IsVisible = RightView == null && (!string.IsNullOrEmpty(ButtonText) || ButtonIcon != null);
        }
    }
}
