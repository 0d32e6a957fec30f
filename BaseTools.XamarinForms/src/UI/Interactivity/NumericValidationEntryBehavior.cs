/*
 * Behavior that rewrites an Entry's text after each change to its digits only, cut to MaxChars
 * when MaxChars is positive. The handler is hooked on attach and unhooked on detach, so one
 * behavior instance edits only the entries it is attached to.
 */
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Interactivity
{
    /// <summary>
    /// Keeps only digits in the Entry, at most MaxChars of them (no limit when 0).
    /// </summary>
    public class NumericValidationEntryBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaxCharsProperty = BindableProperty.Create(nameof(MaxChars), typeof(int), typeof(NumericValidationEntryBehavior), 0);

        public int MaxChars
        {
            get => (int)GetValue(MaxCharsProperty);
            set => SetValue(MaxCharsProperty, value);
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // char.IsDigit accepts any Unicode decimal digit, not only 0-9.
            var text = new string((e.NewTextValue ?? string.Empty).Where(char.IsDigit).ToArray());
            if (MaxChars > 0 && text.Length > MaxChars)
            {
                text = text.Substring(0, MaxChars);
            }

            // Writing back only when the text differs ends the loop: the write raises TextChanged
            // again, and that pass finds nothing to change. For example, "a12b" with MaxChars 1
            // becomes "1".
            if (text != (e.NewTextValue ?? string.Empty))
            {
                entry.Text = text;
            }
        }
    }
}
