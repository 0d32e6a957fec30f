/*
 * Handles a parameterless registration link: logged-in users get an alert, others are sent to
 * account creation.
 */
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels.Login;

namespace Elvinia.Tickets.Services.DeepLinks
{
    public class RegistrationLink : DeepLinkMapping
    {
        public RegistrationLink()
        {
            PathPattern = "deeplinks/registration";
        }

        public override void OnLinkParsed(DeepLinkParsingResult result)
        {
            // AccountService must be assigned before a link is parsed, or this line throws.
            if(AccountService.IsLoggedIn)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(StringResources.Info_YouAreAlreadyRegistered);
            }
            else
            {
                NavigationService.CurrentViewModel.CoreMethods.PushPageModel<CreateAccountMandatoryViewModel>(true);
            }
        }
    }
}
