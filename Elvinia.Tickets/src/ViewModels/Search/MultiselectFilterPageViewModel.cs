/*
 * Edits a MultiselectFilterViewModel received as navigation data and logs the screen under that
 * filter's name.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Search
{
	public class MultiselectFilterPageViewModel : ViewModelBase
	{
		private MultiselectFilterViewModel _filterEditor;
		public MultiselectFilterViewModel FilterEditor
		{
			get => _filterEditor;
			set => SetProperty(ref _filterEditor, value);
		}

		public override void Init(object initData)
		{
			base.Init(initData);
			// The cast throws InvalidCastException if the init data is not a
			// MultiselectFilterViewModel.
			FilterEditor = (MultiselectFilterViewModel)initData;
		}

		protected override void LogCurrentScreen(string parameter = null, string overrideScreenName = null)
		{
			base.LogCurrentScreen(FilterEditor?.FilterName, overrideScreenName);
		}
	}
}
