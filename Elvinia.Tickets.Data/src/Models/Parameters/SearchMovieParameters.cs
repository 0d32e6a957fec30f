/*
 * Movie search filters with non-null defaults: an empty term, a new LocationCinema, and empty
 * technology and version lists. Date stays null until set.
 */
using BaseTools.Core.Utility;
using System;
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class SearchMovieParameters
    {
        #region -- Public properties --

        public string SearchTerm { get; set; } = string.Empty;

        public LocationCinema Location { get; set; } = new LocationCinema();

        public DateTime? Date { get; set; }

        public List<ExtendedFilterItem> Technologies { get; set; } = new List<ExtendedFilterItem>();

        public List<ExtendedFilterItem> Versions { get; set; } = new List<ExtendedFilterItem>();

        #endregion


        #region -- Public methods --

        /// <summary>
        /// The copy gets new lists, so adding or removing filters on it leaves the original's lists
        /// alone. Location and the filter items are assigned as they are, not cloned.
        /// </summary>
        public SearchMovieParameters Clone()
        {
            return new SearchMovieParameters()
            {
                SearchTerm = this.SearchTerm,
                Date = this.Date,
                Location = this.Location,
                Technologies = new List<ExtendedFilterItem>(this.Technologies),
                Versions = new List<ExtendedFilterItem>(this.Versions)
            };
        }

        #endregion
    }
}
