/*
 * Routes an incoming deep-link URI to the first of three link mappings that can parse it. Before
 * any parsing, the constructor gives every mapping the same navigation and account service
 * instances.
 */
using System;
using System.Collections.Generic;

namespace Elvinia.Tickets.Services.DeepLinks
{
    public class DeepLinkService
    {
        public List<DeepLinkMapping> Mappings { get; private set; }

        public MovieDetailsLink MovieDetailsLink { get; private set; }

        public EventDetailsLink EventDetailsLink { get; private set; }

        public RegistrationLink RegistrationLink { get; private set; }

        public DeepLinkService(NavigationService navigationService, IAccountService accountService)
        {
            MovieDetailsLink = new MovieDetailsLink();
            EventDetailsLink = new EventDetailsLink();
            RegistrationLink = new RegistrationLink();

            Mappings = new List<DeepLinkMapping>
            {
                MovieDetailsLink, EventDetailsLink, RegistrationLink
            };

            // Every mapping needs both services in place before ProcessLink runs, so they are
            // assigned here, right after the list is built.
            foreach (var linkMapping in Mappings)
            {
                linkMapping.NavigationService = navigationService;
                linkMapping.AccountService = accountService;
            }
        }

        public bool ProcessLink(Uri link)
        {
            foreach (var linkMapping in Mappings)
            {
                // List order (movie, event, registration) decides which mapping wins when more
                // than one could parse the link. If none succeeds, the result is false.
                if (linkMapping.TryParse(link).Success)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
