using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.List;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.DataTemplateSelectors
{
    /// <summary>
    /// Chooses a menu or settings row's template from the application resources (Templates.xaml)
    /// by the item's type; a subtype is checked before its base type.
    /// </summary>
    public class ListItemDataTemplateSelector : DataTemplateSelector
    {
        public static string GetTemplateKey(object item)
        {
            switch (item)
            {
                case MenuListItemViewModel _:
                    return "MenuListItemTemplate";
                case DescriptionListItemViewModel _:
                    return "DescriptionListItemTemplate";
                case GroupListItemViewModel _:
                    return "GroupListItemTemplate";
                case SwitchListItemViewModel _:
                    return "SwitchListItemTemplate";
                case CheckBoxListItemViewModel _:
                    return "CheckBoxListItemTemplate";
                default:
                    return "EmptyListItemTemplate";
            }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return (DataTemplate)Application.Current.Resources[GetTemplateKey(item)];
        }
    }
}
