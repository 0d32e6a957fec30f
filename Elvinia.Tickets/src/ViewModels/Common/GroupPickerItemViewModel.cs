/*
 * Picker item holding one fixed text; unlike PickerItemViewModel it has no selection state or
 * change notification.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    public class GroupPickerItemViewModel : IPickerItemViewModel
    {
        #region Properties

        public string Text { get; }

        #endregion



        #region Constructor

        public GroupPickerItemViewModel(string text)
        {
            Text = text;
        }

		#endregion
	}
}
