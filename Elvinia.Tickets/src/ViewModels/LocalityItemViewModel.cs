using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// A selectable locality row. The selection lives here, not on the model.
    /// </summary>
    public class LocalityItemViewModel : ObservableObject
    {
        private bool _isSelected;

        public LocalityItem Model { get; }
        public string Nume => Model.Nume;
        public string Cod => Model.Cod;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public LocalityItemViewModel(LocalityItem model)
        {
            Model = model;
        }
    }
}
