/*
 * Sets up a list repeater showing a movie's cinema sessions, bound to the binding context's
 * "CinemaSessions" property, with each item's cell picked by its type name.
 */
using BaseTools.XamarinForms.UI.Controls;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.MovieDetails
{
    public class MovieDetailsShowTimesView : LongListItemRepeater
    {
        public MovieDetailsShowTimesView()
        {
            ItemsLayout = new StackLayout { Padding = 8, Spacing = 8 };

            // An item's weight is its session or day count plus 1.5, so a cinema with 4 sessions
            // weighs 5.5; any other item type weighs 0.
            WeightMeasuringFunc = item =>
            {
                if (item is CinemaSessionItemViewModel model) return model.Sessions.Count + 1.5;
                else if (item is CinemaSessionsGroupedByDay group) return group.Days.Count + 1.5;
                return 0;
            };

            MinChunkScrollableSize = 1;
            // Tablets get a weight cap of 60, every other idiom 30.
            MaxChunkWeight = Device.Idiom == TargetIdiom.Tablet ? 60 : 30;

            var template = new TypeTemplateSelector();
            template.Mappings.Add(new TemplateMapping(nameof(CinemaSessionItemViewModel), new DataTemplate(() => new CinemaSessionItemViewCell())));
            template.Mappings.Add(new TemplateMapping(nameof(CinemaSessionsGroupedByDay), new DataTemplate(() => new CinemaSessionDaysView())));
            // This type is matched by a string name and shares the days view.
            template.Mappings.Add(new TemplateMapping("CinemaEventSessionsGroupedByDay", new DataTemplate(() => new CinemaSessionDaysView())));
            ItemTemplate = template;

            SetBinding(ItemsRepeater.ItemsSourceProperty, new Binding("CinemaSessions"));
        }
    }
}
