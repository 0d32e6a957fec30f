/*
 * Backs a compiled XAML page whose item-tap handler calls OpenPopup on the picker named in its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.BonusCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BonusCardRechargePage : ContentPage
    {
        public BonusCardRechargePage()
        {
            // Builds the XAML tree and assigns named fields, so the picker is set before any tap
            // handler uses it.
            InitializeComponent();
        }

        internal void OnBonusCardRechargeItemTapped(object sender, System.EventArgs e)
        {
            BonusCardRechargeItemPicker.OpenPopup();
        }
    }
}
