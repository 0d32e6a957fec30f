/*
 * Builds and handles links whose path carries a single event id.
 */
using Acr.UserDialogs;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Login;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services.DeepLinks
{
    public class EventDetailsLink : DeepLinkMapping
    {
        // Keys
        private const string EventIdParameter = "eventId";
        public EventDetailsLink()
        {
            PathPattern = "deeplinks/event/{eventId}";
        }

        /// <summary>
        /// Produces HostPart plus deeplinks/event/ and the id, with no query string.
        /// </summary>
        public string CreateLink(string eventId)
        {
            var parameters = new QueryParametersCollection();
            parameters[EventIdParameter] = eventId;
            return CreateLink(parameters);
        }

        public override void OnLinkParsed(DeepLinkParsingResult result)
        {
            // The id from the path is passed as init data to EventDetailsViewModel, pushed
            // non-modally with animation; NavigationService must be assigned before parsing.
            var vm = new PushNotificationDetailsViewModel()
            {
                Id = result.Parameters[EventIdParameter]
            };
            NavigationService.CoreMethods.PushPageModel<EventDetailsViewModel>(vm, false, true );
        }
    }
}
