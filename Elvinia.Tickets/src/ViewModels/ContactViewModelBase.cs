/*
 * Adds an email command to a contact view model. The command composes a message to the contact's
 * address, with its subject line, through Xamarin.Essentials.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;

namespace Elvinia.Tickets.ViewModels
{
    public class ContactViewModelBase : ItemViewModel<ContactInfo>
    {
        public ContactViewModelBase()
        {
            EmailCommand = new Common.ActionCommand(SendEmail);
        }

        #region Properties

        public ICommand EmailCommand { get; }

        #endregion

        /// <summary>
        /// Email here is the Xamarin.Essentials class. Because the method is async void, any
        /// exception from composing is swallowed and nothing is shown to the user.
        /// </summary>
        private async void SendEmail()
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = Data.EmailSubject,
                    To = new List<string>() { Data.Email },
                };

                await Email.ComposeAsync(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
