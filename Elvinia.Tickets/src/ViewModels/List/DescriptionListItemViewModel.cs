/*
 * List row holding only text, passed through to GroupListItemViewModel.
 */
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.List
{
    public class DescriptionListItemViewModel : GroupListItemViewModel
    {
        public DescriptionListItemViewModel(string text) : base(text)
        {

        }
    }
}
