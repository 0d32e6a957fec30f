using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Essentials;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Shown when a card payment failed or was not confirmed. Error and OutOfTime mean it failed;
    /// any other status means it may still go through.
    /// </summary>
    public class OrderFailedViewModel : ViewModelBase
    {
        private PaymentType _paymentType;
        private OrderStatus _orderStatus;

        public OrderFailedViewModel()
        {
            ContactElviniaCommand = new ActionCommand(ContactElvinia);
        }

        public ActionCommand ContactElviniaCommand { get; }

        public string TitleText => StringResources.Payment_Payment;

        public OrderStatus OrderStatus
        {
            get => _orderStatus;
            private set
            {
                if (SetProperty(ref _orderStatus, value))
                {
                    OnPropertyChanged(nameof(ErrorTitleText));
                    OnPropertyChanged(nameof(ErrorDetailsText));
                }
            }
        }

        private bool IsFailed => OrderStatus == OrderStatus.Error || OrderStatus == OrderStatus.OutOfTime;

        public string ErrorTitleText => IsFailed ? StringResources.Failed_PaymentFailedTitle : StringResources.Failed_PaymentPendingTitle;

        public string ErrorDetailsText => IsFailed ? StringResources.Failed_PaymentFailedDetails : StringResources.Failed_PaymentPendingDetails;

        public bool CanSendEmail => !string.IsNullOrEmpty(Config.SupportEmail);

        public override void Init(object initData)
        {
            base.Init(initData);

            var parameters = (OrderFailedParameters)initData;
            _paymentType = parameters.PaymentType;
            OrderStatus = parameters.OrderStatus;
        }

        /// <summary>
        /// The payment page is dropped. A ticket purchase returns to the session details, since
        /// its order can't be paid again; the other flows return to where the payment started.
        /// </summary>
        public override void GoBack(bool isModal = false)
        {
            CoreMethods.RemoveFromNavigation<PaymentViewModel>();
            if (_paymentType == PaymentType.Purchase)
            {
                CoreMethods.RemoveFromNavigation<CheckoutViewModel>();
                CoreMethods.RemoveFromNavigation<SeatPlanViewModel>();
                CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();
            }

            this.ResetPreviousModel();
            CoreMethods.PopPageModel(new ReverseInitNavigationParameters());
        }

        private async Task ContactElvinia()
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = ErrorTitleText,
                    To = new List<string> { Config.SupportEmail },
                });
            }
            catch (Exception)
            {
                // Without a mail client nothing happens.
            }
        }
    }
}
