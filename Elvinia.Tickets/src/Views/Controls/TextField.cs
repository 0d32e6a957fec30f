/*
 * Wraps an Entry with a title label above it, an optional view to its right and an error label
 * below. Most of its bindable properties reach the entry through bindings whose source is the
 * control itself. Text flows both ways, so typing updates whatever is bound to Text. The error
 * label shows only while ErrorText is non-empty, the entry masks its text from IsPassword and
 * IsPasswordVisible together, and IsFocused mirrors the entry's focus events.
 */
using System.Collections.Generic;
using BaseTools.XamarinForms.UI.Converters;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A titled text entry with an optional RightView beside it and ErrorText below. Text binds
    /// two-way; a password is hidden unless IsPasswordVisible; IsFocused follows the entry.
    /// </summary>
    public class TextField : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TextField), null);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextField), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TextField), null);

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextField), Keyboard.Default);

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(TextField), null,
            propertyChanged: (b, o, n) => ((TextField)b)._errorLabel.IsVisible = !string.IsNullOrEmpty((string)n));

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(TextField), false,
            propertyChanged: (b, o, n) => ((TextField)b).UpdatePassword());

        /// <summary>
        /// The default binding mode is two-way, so a binding on this property receives changes made
        /// directly on the control.
        /// </summary>
        public static readonly BindableProperty IsPasswordVisibleProperty = BindableProperty.Create(nameof(IsPasswordVisible), typeof(bool), typeof(TextField), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TextField)b).UpdatePassword());

        public static readonly BindableProperty EntryInputTransparentProperty = BindableProperty.Create(nameof(EntryInputTransparent), typeof(bool), typeof(TextField), false);

        public static readonly BindableProperty RightViewProperty = BindableProperty.Create(nameof(RightView), typeof(View), typeof(TextField), null,
            propertyChanged: (b, o, n) => ((TextField)b).OnRightViewChanged((View)o, (View)n));

        /// <summary>
        /// Only this key can set the value, which the Focused and Unfocused handlers below do;
        /// outside code can read IsFocused but not write it.
        /// </summary>
        private static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(TextField), false);

        /// <summary>
        /// Hides VisualElement.IsFocusedProperty, so IsFocused reports the inner entry's focus
        /// rather than the ContentView's.
        /// </summary>
        public static new readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

        private readonly Grid _entryRow;
        private readonly Label _errorLabel;

        public TextField()
        {
            var title = new Label();
            title.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(IsVisibleProperty, new Binding(nameof(Title), source: this, converter: new HasValueConverter()));

            EntryView = new Entry();
            // This binding is two-way as well: the entry writes typed text into Text, and
            // TextProperty's own two-way default then carries it out to its binding.
            EntryView.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            EntryView.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            EntryView.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            // While EntryInputTransparent is true the entry stops receiving touches but still
            // shows its text.
            EntryView.SetBinding(InputTransparentProperty, new Binding(nameof(EntryInputTransparent), source: this));
            EntryView.Focused += (sender, e) => SetValue(IsFocusedPropertyKey, true);
            EntryView.Unfocused += (sender, e) => SetValue(IsFocusedPropertyKey, false);

            // Column 0 gives the entry the remaining width, and column 1 sizes to RightView, if
            // any, with no gap between them.
            _entryRow = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }
            };
            _entryRow.Children.Add(EntryView, 0, 0);

            _errorLabel = new Label { IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
            _errorLabel.SetDynamicResource(Label.TextColorProperty, "ErrorTextRedColor");
            _errorLabel.SetBinding(Label.TextProperty, new Binding(nameof(ErrorText), source: this));

            Content = new StackLayout { Spacing = 0, Children = { title, _entryRow, _errorLabel } };
        }

        /// <summary>
        /// The inner entry; its parent is the row that also holds RightView.
        /// </summary>
        public Entry EntryView { get; }

        /// <summary>
        /// Behaviors added here attach to the inner Entry, not to this ContentView.
        /// </summary>
        public IList<Behavior> EntryBehaviors => EntryView.Behaviors;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public bool IsPasswordVisible
        {
            get => (bool)GetValue(IsPasswordVisibleProperty);
            set => SetValue(IsPasswordVisibleProperty, value);
        }

        public bool EntryInputTransparent
        {
            get => (bool)GetValue(EntryInputTransparentProperty);
            set => SetValue(EntryInputTransparentProperty, value);
        }

        public View RightView
        {
            get => (View)GetValue(RightViewProperty);
            set => SetValue(RightViewProperty, value);
        }

        public new bool IsFocused => (bool)GetValue(IsFocusedProperty);

        /// <summary>
        /// Text is masked only when IsPassword is true and IsPasswordVisible is false; any other
        /// combination shows it. This is not called in the constructor, where both defaults already
        /// leave the entry unmasked.
        /// </summary>
        private void UpdatePassword() => EntryView.IsPassword = IsPassword && !IsPasswordVisible;

        /// <summary>
        /// Removes the previous view before adding the new one to column 1, so only one RightView
        /// sits in the row at a time; a null new value just clears it.
        /// </summary>
        private void OnRightViewChanged(View oldView, View newView)
        {
            if (oldView != null)
                _entryRow.Children.Remove(oldView);
            if (newView != null)
                _entryRow.Children.Add(newView, 1, 0);
        }
    }
}
