/*
 * Page view model for editing a SearchFiltersViewModel that it receives as init data. Leaving the
 * page by back navigation throws away the edited filters. The apply command commits the edits
 * first and then navigates back.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.ViewModels.Common;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Search
{
    public class SearchFiltersPageViewModel : ViewModelBase
    {
        public SearchFiltersPageViewModel()
        {
            ApplyFiltersCommand = new ActionCommand(ApplyFilters);
        }

        public override void GoBack(bool isModal = false)
        {
            HandleBackNavigation();
            base.GoBack(isModal);
        }

        public override void HandleBackNavigation()
        {
            Filters.DenyEditedFiltersCommand.InvokeSafe();
        }

        public ICommand ApplyFiltersCommand { get; set; }

        private SearchFiltersViewModel _filters;
        public SearchFiltersViewModel Filters
        {
            get => _filters;
            private set => SetProperty(ref _filters, value);
        }

        public override void Init(object initData)
        {
            // The cast throws if the init data is of any other type.
            Filters = (SearchFiltersViewModel)initData;
            ChildrenViewModels.Add(Filters);
            base.Init(initData);
        }

        private void ApplyFilters()
        {
            Filters.ApplyEditedFiltersCommand.InvokeSafe();
            // Calls base.GoBack directly, skipping this class's override, so the filters just
            // applied are not denied straight afterwards.
            base.GoBack(isModal: false);
        }
    }
}
