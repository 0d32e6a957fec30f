using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HistoryDetailsPage : ContentPage
{
}
