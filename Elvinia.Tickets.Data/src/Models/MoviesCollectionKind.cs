/*
 * Two movie collections, each tagged with a string through EnumValue.
 */
using BaseTools.Core.Attributes;

namespace Elvinia.Tickets.Data.Models
{
    public enum MoviesCollectionKind
    {
        [EnumValue("top")]
        TopMovies,

        [EnumValue("coming-soon")]
        Upcoming
    }
}
