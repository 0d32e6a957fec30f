using Elvinia.Tickets.ViewModels.List;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// The heading row of a list (GroupListItemViewModel.Text); it takes no taps.
    /// </summary>
    public class GroupListItemViewCell : ExtendedViewCell
    {
        public GroupListItemViewCell()
        {
            IsClickable = false;
            var item = new GroupListItem();
            item.SetBinding(GroupListItem.TextProperty, "Text");
            View = item;
        }
    }

    /// <summary>
    /// A row of explanatory text (DescriptionListItemViewModel.Text); it takes no taps.
    /// </summary>
    public class DescriptionListItemViewCell : ExtendedViewCell
    {
        public DescriptionListItemViewCell()
        {
            IsClickable = false;
            var item = new DescriptionListItem();
            item.SetBinding(DescriptionListItem.TextProperty, "Text");
            View = item;
        }
    }

    /// <summary>
    /// A switch row (SwitchListItemViewModel): a tap flips the item's IsChecked.
    /// </summary>
    public class SwitchListItemViewCell : ExtendedViewCell
    {
        public SwitchListItemViewCell()
        {
            IsClickable = false;
            var item = new SwitchListItem();
            item.SetBinding(SwitchListItem.TextProperty, "Text");
            item.SetBinding(SwitchListItem.IsCheckedProperty, "IsChecked");
            View = item;
        }
    }

    /// <summary>
    /// An empty spacer row as high as EmptyListItemViewModel.Height (0 by default).
    /// </summary>
    public class EmptyListItemViewCell : ExtendedViewCell
    {
        public EmptyListItemViewCell()
        {
            IsClickable = false;
            View = new ContentView();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var height = (BindingContext as EmptyListItemViewModel)?.Height ?? 0;
            Height = height;
            View.HeightRequest = height;
        }
    }
}
