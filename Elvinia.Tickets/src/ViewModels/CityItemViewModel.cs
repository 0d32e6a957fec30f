/*
 * A bindable city entry with a selection flag. Nume reads through Model, which only the model
 * constructor sets.
 */
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class CityItemViewModel : ObservableObject
    {
        private bool _isSelected;

        public CityItem Model { get; }
        public string Nume => Model.Nume;
        public string LocalityName { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }


        public CityItemViewModel(CityItem model)
        {
            Model = model;
        }

        public CityItemViewModel() { }
    }
}
