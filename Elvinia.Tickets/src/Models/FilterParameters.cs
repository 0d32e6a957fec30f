/*
 * Carries movie and cinema ids plus flags choosing which filters apply. Every filter-enabled flag
 * defaults to true; coming-soon and top-movies default to false.
 */
namespace Elvinia.Tickets.Models
{
	public class FilterParameters
	{
		public string MovieId { get; set; }
		public string CinemaId { get; set; }
		public bool IsLocationFilterEnabled { get; set; } = true;
		public bool IsDateFilterEnabled { get; set; } = true;
		public bool IsTopDateFilterEnabled { get; set; } = true;
		public bool IsComingSoon { get; set; }
		public bool IsTopMovies { get; set; }
		public bool IsMovieMonthFilterEnabled { get; set; } = true;
		public bool IsEventMonthFilterEnabled { get; set; } = true;
	}
}
