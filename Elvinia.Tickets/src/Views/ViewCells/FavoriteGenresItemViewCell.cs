using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// A genre row with its favourite check box (FavoriteGenresItemViewModel Text and IsChecked);
    /// the list's item click toggles it.
    /// </summary>
    public class FavoriteGenresItemViewCell : ExtendedViewCell
    {
        public FavoriteGenresItemViewCell()
        {
            var item = new CheckBoxListItem { Padding = new Thickness(16, 0, 14, 0), HeightRequest = 48, InputTransparent = true };
            item.SetBinding(CheckBoxListItem.TextProperty, "Text");
            item.SetBinding(CheckBoxListItem.IsCheckedProperty, "IsChecked", BindingMode.OneWay);
            View = item;
        }
    }
}
