/*
 * A switch list item that reuses CheckBoxListItemViewModel's text and checked state unchanged.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    public class SwitchListItemViewModel : CheckBoxListItemViewModel
    {
        public SwitchListItemViewModel(string text, bool isChecked = false) : base(text, isChecked)
        {
        }
    }
}
