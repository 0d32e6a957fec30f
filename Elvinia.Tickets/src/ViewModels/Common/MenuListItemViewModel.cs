/*
 * Menu entry whose text and icon are looked up once from MenuHelper for the given MenuItem. Only
 * Counter is observable and may change later.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class MenuListItemViewModel : ObservableObject, IListItemViewModel
    {
        #region Fields

        private int? _counter;

        #endregion

        #region Properties

        public MenuItem MenuItem { get; }

        public string Text { get; }

        public string Icon { get; }

        public int? Counter
        {
            get => _counter;
            set => SetProperty(ref _counter, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// counter defaults to null; assigning Counter later updates bindings through
        /// PropertyChanged.
        /// </summary>
        public MenuListItemViewModel(MenuItem menuItem, int? counter = null)
        {
            MenuItem = menuItem;

            Text = MenuHelper.GetText(menuItem);
            Icon = MenuHelper.GetIcon(menuItem);

            Counter = counter;
        }

        #endregion
    }
}
