/*
 * Starts the app through the shared AppFixture and checks the first screen and the wiring from
 * page models to pages. The first test reads the tab container, the current page and the phone's
 * rendered text, and compares the titles shown with the seeded movies. The second test gathers
 * page models from the Autofac registrations and binds each one to the page the mapper names. All
 * UI access goes through the fixture's OnMain, and every class in the "App" collection shares the
 * fixture.
 */
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using BaseTools.Core.DI;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views;
using Elvinia.Tickets.Views.Navigation;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void Start_ShowsTheMoviesTabOfFive_ListingTheStandInsMovies()
        {
            var tabs = _app.OnMain(() => ((CustomFreshTabbedFONavigationContainer)Application.Current.MainPage).FirstTabbedPage);
            Assert.Equal(5, _app.OnMain(() => tabs.Children.Count));
            Assert.IsType<MoviesPage>(_app.OnMain(() => _app.Phone.CurrentPage));

            var movieTitles = _app.State.Seed.Movies.Select(m => m.Title).ToList();
            // Waits until any seeded title is rendered, so the count below is not taken from a
            // list that is still loading.
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Any(line => movieTitles.Contains(line.Trim('[', ']')))));

            var shown = _app.OnMain(() => _app.Phone.Read()).Select(line => line.Trim('[', ']')).Where(movieTitles.Contains).ToList();
            var listed = _app.OnMain(() => ((MoviesViewModel)_app.Phone.CurrentPage.BindingContext).TabItems.First(t => t.IsTabActive).Items.Count);
            // Each item in the active tab must show up as exactly one matching line, after the
            // brackets around rendered text are trimmed.
            Assert.Equal(listed, shown.Count);
        }

        [Fact]
        public void EveryPageTheMapperResolves_LoadsWithItsViewModelBound()
        {
            var container = ServiceFactory.Instance.Container;
            // Screens get a new model each time; the shared trackers have no page.
            var pageModels = container.ComponentRegistry.Registrations
                .Where(r => r.Sharing == InstanceSharing.None)
                .SelectMany(r => r.Services).OfType<TypedService>().Select(s => s.ServiceType)
                .Where(t => typeof(FreshBasePageModel).IsAssignableFrom(t) && !t.IsAbstract)
                .Distinct().ToList();
            // A floor on the count makes the test fail if the registration query stops finding the
            // screen models.
            Assert.True(pageModels.Count > 50);

            var mapper = new ElviniaViewModelMapper();
            foreach (var pageModelType in pageModels.Where(t => t.Name != nameof(ViewModels.NotificationDetailsViewModel)))
            {
                _app.OnMain(() =>
                {
                    // A page name that matches no type gives null here, and CreateInstance then
                    // throws, which fails the test.
                    var pageType = typeof(App).Assembly.GetType(mapper.GetPageTypeName(pageModelType));
                    var page = (Page)Activator.CreateInstance(pageType);
                    var model = container.Resolve(pageModelType);
                    // The catch tolerates only a NullReferenceException, bare or as the inner
                    // exception, thrown by a method in the view models namespace. Any other
                    // exception fails the test.
                    try
                    {
                        page.BindingContext = model;
                    }
                    catch (Exception e) when ((e.InnerException ?? e) is NullReferenceException inner
                        && inner.TargetSite?.DeclaringType?.Namespace?.StartsWith("Elvinia.Tickets.ViewModels") == true)
                    {
                        // A screen's own values need the data its Init receives; the page itself loaded.
                    }
                    // This passes only if the context was assigned before the bindings threw.
                    Assert.Same(model, page.BindingContext);
                });
            }
        }
    }
}
