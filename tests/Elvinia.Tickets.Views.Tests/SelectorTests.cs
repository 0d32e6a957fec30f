/*
 * Checks that the data template selectors map each row or media view model to the expected
 * template. The picker and media selectors return one of their own template properties, compared
 * by reference. List rows are checked through the static GetTemplateKey, which returns the
 * template's resource key.
 */
using System;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.List;
using Elvinia.Tickets.Views.DataTemplateSelectors;
using Xunit;

namespace Elvinia.Tickets.Views.Tests
{
    public class SelectorTests
    {
        [Fact]
        public void PickerRows_AreChosenByItemType()
        {
            var selector = new PickerItemDataTemplateSelector();

            // Assert.Same checks for the exact template instance the selector exposes, so a
            // different template with equal content would still fail.
            Assert.Same(selector.DateItemTemplate, selector.SelectTemplate(new DatePickerItemViewModel(new DateTime(2020, 3, 5)), null));
            Assert.Same(selector.MonthItemTemplate, selector.SelectTemplate(new MonthPickerItemViewModel(new DateTime(2020, 3, 1)), null));
            Assert.Same(selector.AllCinemasItemTemplate, selector.SelectTemplate(new AllCinemasPickerItemViewModel(), null));
            Assert.Same(selector.AllLocationsItemTemplate, selector.SelectTemplate(new AllLocationsPickerItemViewModel(), null));
            Assert.Same(selector.ItemTemplate, selector.SelectTemplate(new PickerItemViewModel("Tirana"), null));
            Assert.Same(selector.ButtonItemTemplate, selector.SelectTemplate(new ButtonPickerItemViewModel("More"), null));
            Assert.Same(selector.GroupItemTemplate, selector.SelectTemplate(new GroupPickerItemViewModel("2020"), null));
        }

        [Fact]
        public void ListRows_TakeTheTemplateOfTheirMostSpecificType()
        {
            // Each key is the view model's class name with ViewModel replaced by Template; for
            // example, MenuListItemViewModel gives MenuListItemTemplate.
            Assert.Equal("MenuListItemTemplate", ListItemDataTemplateSelector.GetTemplateKey(new MenuListItemViewModel(MenuItem.MyAccountHistory)));
            Assert.Equal("DescriptionListItemTemplate", ListItemDataTemplateSelector.GetTemplateKey(new DescriptionListItemViewModel("About")));
            Assert.Equal("GroupListItemTemplate", ListItemDataTemplateSelector.GetTemplateKey(new GroupListItemViewModel("Info")));
            Assert.Equal("SwitchListItemTemplate", ListItemDataTemplateSelector.GetTemplateKey(new SwitchListItemViewModel("Push")));
            Assert.Equal("CheckBoxListItemTemplate", ListItemDataTemplateSelector.GetTemplateKey(new CheckBoxListItemViewModel("Action", true)));
            Assert.Equal("EmptyListItemTemplate", ListItemDataTemplateSelector.GetTemplateKey(new EmptyListItemViewModel(16)));
        }

        [Fact]
        public void MediaItems_ShowTrailersAsTrailersAndEverythingElseAsImages()
        {
            var movie = new MovieMediaItemDataTemplateSelector();
            // The trailer items are built with null, so only the item's type decides the template,
            // and both trailer kinds share TrailerTemplate.
            Assert.Same(movie.TrailerTemplate, movie.SelectTemplate(new MovieMainTrailerItemViewModel(null), null));
            Assert.Same(movie.TrailerTemplate, movie.SelectTemplate(new MovieTrailerItemViewModel(null), null));
            Assert.Same(movie.ImageTemplate, movie.SelectTemplate(new ImageMediaItemViewModel("poster.jpg"), null));

            var cinema = new CinemaMediaItemDataTemplateSelector();
            // The cinema selector is checked only for images.
            Assert.Same(cinema.ImageTemplate, cinema.SelectTemplate(new ImageMediaItemViewModel("hall.jpg"), null));
        }
    }
}
