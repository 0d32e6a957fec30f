/*
 * Exposes one movie with its sessions for display. Title, poster, rating and counts are read from
 * the model, and genres and run time are formatted through helper extensions. The sessions list
 * and both commands are set from outside after construction.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using System.Collections.Generic;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
    public class MovieSessionItemViewModel
    {
        public MovieSessions Model { get; }

        public string MovieTitle => Model.Title;

        public string PosterUrl => Model.PosterImage;

        /// <summary>
        /// A missing rating or rating count shows as 0.
        /// </summary>
        public double Rating => Model.RatingAverageScore.GetValueOrDefault();

        public int RatingCount => Model.RatingCount.GetValueOrDefault();

        public string Genres => Model.Genres.ToCommaString();

        public string Duration => Model.RunTime.ToDurationString();

        public ICommand ViewMovieDetailsCommand { get; set; }

        public List<SessionItemViewModel> Sessions { get; set; }

        public ICommand ShareCommand { get; set; }

        public MovieSessionItemViewModel(MovieSessions model)=>Model = model;
    }
}
