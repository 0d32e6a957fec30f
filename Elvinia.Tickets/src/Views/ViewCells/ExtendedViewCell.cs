using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// A list cell that can be made not clickable (IsClickable false): the platform then lets the
    /// row's own views take the taps and shows no row selection.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty IsClickableProperty = BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(ExtendedViewCell), true);

        public bool IsClickable
        {
            get => (bool)GetValue(IsClickableProperty);
            set => SetValue(IsClickableProperty, value);
        }
    }
}
