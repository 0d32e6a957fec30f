using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.List;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.DataTemplateSelectors
{
    /// <summary>
    /// Chooses the row of a picker list by the item's type: dates, months, the "all cinemas" and
    /// "all locations" entries and button rows have their own cells, a year heading shows as a
    /// group row, other selectable items as a plain row and anything else as an action row.
    /// </summary>
    public class PickerItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; } = new DataTemplate(typeof(PickerItemViewCell));

        public DataTemplate DateItemTemplate { get; } = new DataTemplate(typeof(DatePickerItemViewCell));

        public DataTemplate MonthItemTemplate { get; } = new DataTemplate(typeof(MonthPickerItemViewCell));

        public DataTemplate AllCinemasItemTemplate { get; } = new DataTemplate(typeof(AllCinemasPickerItemViewCell));

        public DataTemplate AllLocationsItemTemplate { get; } = new DataTemplate(typeof(AllLocationsPickerItemViewCell));

        public DataTemplate ButtonItemTemplate { get; } = new DataTemplate(typeof(ButtonPickerItemViewCell));

        public DataTemplate GroupItemTemplate { get; } = new DataTemplate(typeof(GroupListItemViewCell));

        public DataTemplate ActionItemTemplate { get; } = new DataTemplate(typeof(ActionPickerItemViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case DatePickerItemViewModel _:
                    return DateItemTemplate;
                case MonthPickerItemViewModel _:
                    return MonthItemTemplate;
                case AllCinemasPickerItemViewModel _:
                    return AllCinemasItemTemplate;
                case AllLocationsPickerItemViewModel _:
                    return AllLocationsItemTemplate;
                case PickerItemViewModel _:
                    return ItemTemplate;
                case ButtonPickerItemViewModel _:
                    return ButtonItemTemplate;
                case GroupPickerItemViewModel _:
                    return GroupItemTemplate;
                default:
                    return ActionItemTemplate;
            }
        }
    }
}
