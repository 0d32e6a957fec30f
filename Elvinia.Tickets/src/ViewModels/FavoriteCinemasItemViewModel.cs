/*
 * Wraps a FavoriteCinema for display: name, phone and address come straight from the model, the
 * description combines the model text with technology titles, and IsFavorite writes through to the
 * model.
 */
using System;
using System.Linq;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.ViewModels
{
    public class FavoriteCinemasItemViewModel : ObservableObject
    {
        public FavoriteCinema Model { get; }
        public string Name => Model.Name;
        public string PhoneNumber => Model.PhoneNumber;
        public string Description
        {
            get
            {
                // The model description comes first with the technologies on a new line; either
                // part alone is used when the other is empty, e.g. no description gives just the
                // technology titles.
                var techs = Model.Technologies.Select(t => t.Title).ToCommaString();
                var description = Model.Description;
                if (string.IsNullOrEmpty(description)) description = techs;
                else if (!string.IsNullOrEmpty(techs)) description += $"{Environment.NewLine}{techs}";
                return description;
            }
        }

        /// <summary>
        /// Both address lines are joined with ToCommaString.
        /// </summary>
        public string AddressLine => new string[] { Model.Address1, Model.Address2 }.ToCommaString();

        public bool IsFavorite
        {
            get => Model.IsFavorite;
            set
            {
                // Writes straight to the model without an equality check, so a notification is
                // raised on every set.
                Model.IsFavorite = value;
                OnPropertyChanged();
            }
        }

        public FavoriteCinemasItemViewModel(FavoriteCinema model)
        {
            Model = model;
        }


    }
}
