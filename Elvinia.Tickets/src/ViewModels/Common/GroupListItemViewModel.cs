/*
 * Plain list item that carries one text, set at construction and never changed afterwards.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    public class GroupListItemViewModel : IListItemViewModel
    {
        #region Properties

        public string Text { get; }

        #endregion



        #region Constructor

        public GroupListItemViewModel(string text)
        {
            Text = text;
        }

        #endregion
    }
}
