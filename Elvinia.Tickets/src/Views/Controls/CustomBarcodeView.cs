/*
 * Subclasses the ZXing barcode image view without adding any members.
 */
using ZXing.Net.Mobile.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class CustomBarcodeView : ZXingBarcodeImageView
    {
    }

}
