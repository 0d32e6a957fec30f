/*
 * Blank list row; its Height is fixed at construction and stays 0 with the parameterless
 * constructor.
 */
using Elvinia.Tickets.ViewModels.Common;
using System.Collections.Generic;

namespace Elvinia.Tickets.ViewModels.List
{
    public class EmptyListItemViewModel : IListItemViewModel
    {
        public double Height { get; }

        public EmptyListItemViewModel() { }

        public EmptyListItemViewModel(double height)
        {
            this.Height = height;
        }
    }
}
