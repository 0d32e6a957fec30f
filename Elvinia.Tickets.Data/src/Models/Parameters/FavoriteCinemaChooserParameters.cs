/*
 * Chooser options that default to logged-in mode with an empty, non-null list of selected ids.
 */
using System.Collections.Generic;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class FavoriteCinemaChooserParameters
    {
        public bool IsLoggedInMode { get; set; } = true;

        public List<string> SelectedIds { get; set; } = new List<string>();
    }
}
