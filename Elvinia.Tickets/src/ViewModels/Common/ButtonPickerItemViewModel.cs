using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// A picker row that runs its command, e.g. "show more dates".
    /// </summary>
    public class ButtonPickerItemViewModel : IPickerItemViewModel
    {
        public ButtonPickerItemViewModel(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public ICommand Command { get; set; }
    }
}
