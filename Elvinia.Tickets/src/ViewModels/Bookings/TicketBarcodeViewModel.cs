/*
 * Shows the code page for a booking and lets the user share it. Init must run with a Booking
 * before Share, since both read the description it fills. Unpaid bookings are shared as a
 * screenshot of a rendered template control, and paid bookings as text built by the description.
 */
using System.Threading.Tasks;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Bookings;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class TicketBarcodeViewModel : ViewModelBase
    {
        private readonly ViewScreenshotUtility ScreenshotUtility;

        private readonly ISharingService SharingService;

        public TicketBarcodeViewModel(ViewScreenshotUtility screenshotUtility, ISharingService sharingService)
        {
            this.ScreenshotUtility = screenshotUtility;
            this.SharingService = sharingService;

            Description = new TicketDescriptionViewModel();

            this.ShareCommand = new ActionCommand<object>(Share);

        }


        public TicketDescriptionViewModel Description { get; private set; }

        public string TicketDateTime { get; set; }

        public ActionCommand<object> ShareCommand { get; set; }

        public override void Init(object initData)
        {
            base.Init(initData);
            this.Description.Init((Data.Models.Booking)initData);

            // The date part is the local date in short culture format. The time part formats the
            // start value in its own offset as 24-hour HH:mm.
            TicketDateTime = this.Description.Booking!.SessionStartDate.LocalDateTime.ToShortDateString() +
                             " " + this.Description.Booking.SessionStartDate.ToString("HH:mm");
        }

        public async Task Share(object shareButton)
        {
            await ExecuteActionSafe(async () =>
            {
                // The anchor built from the pressed button is passed to the sharing service on
                // both branches.
                var options = new SharingOptions
                {
                    VisualAnchor = new VisualAnchor(shareButton)
                };


                if (!Description.Booking.IsPaid)
                {
                    var sharingViewModel = new SharingImageTemplateViewModel(Description.Booking, Description);
                    // The template control is created here, bound to the sharing view model, and
                    // captured as an image by the screenshot utility.
                    var sharingControl = new SharingTemplateControl();
                    sharingControl.BindingContext = sharingViewModel;


                    // The file name includes the booking id, so each booking gets its own image
                    // file.
                    string imageName = string.Format("Ticket_{0}.png", Description.Booking.Id);

                    var imagePath = await this.ScreenshotUtility.SaveScreenshot(sharingControl, imageName);
                    await this.SharingService.ShareImage(imagePath, options: options);
                }
                else
                {
                    var sharingDescription = await Description.CreateSharingDescription();
                    await this.SharingService.Share(sharingDescription, options: options);
                }

            });

        }
    }
}
