/*
 * Lists every SimulationMode value for selection and keeps the DataSimulator singleton's Mode in
 * step with the selected index, starting from the simulator's current mode.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class DataSimulatorViewModel : ObservableObject
    {
        public SimulationMode _mode;
        private DataSimulator _fakeDataService;
        private int _selectedIndex;

        /// <summary>
        /// Maps the selected index to a mode; an index outside AvailableModes throws.
        /// </summary>
        public SimulationMode SimulationMode { get { return this.AvailableModes[this._selectedIndex]; } }

        public int SelectedModeIndex
        {
            get { return this._selectedIndex; }
            set
            {
                // The simulator is only updated when the index actually changes.
                if (SetProperty(ref _selectedIndex, value))
                    this._fakeDataService.Mode = SimulationMode;
            }
        }

        public List<SimulationMode> AvailableModes { get; private set; }

        public DataSimulatorViewModel()
        {
            _fakeDataService = DataSimulator.Instance;
            this.AvailableModes = Enum.GetValues(typeof(SimulationMode)).Cast<SimulationMode>().ToList();
            SelectedModeIndex = AvailableModes.IndexOf(_fakeDataService.Mode);
        }
    }
}
