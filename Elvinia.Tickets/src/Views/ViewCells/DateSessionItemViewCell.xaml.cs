/*
 * Rebuilds the SessionsList children each time the binding context becomes a
 * DateSessionItemViewModel, adding one CinemaSessionItemView per session bound to that session.
 */
using Elvinia.Tickets.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
	public partial class DateSessionItemViewCell : StackLayout
	{
		/// <summary>
		/// The direct cast throws if BindingContext holds any other non-null type.
		/// </summary>
		public DateSessionItemViewModel ViewModel => (DateSessionItemViewModel)BindingContext;

		public DateSessionItemViewCell ()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
        {
			base.OnBindingContextChanged();
			if(BindingContext is DateSessionItemViewModel viewModel)
            {
				FillSessions();
            }
        }

        private void FillSessions()
        {
			// Clearing first keeps a rebind from stacking old session views under new ones.
			SessionsList.Children.Clear();
			var sessions = ViewModel?.Sessions;
			if (sessions != null)
            {
				foreach (var session in sessions)
                {
					var view = new CinemaSessionItemView()
					{
						BindingContext = session
					};
					SessionsList.Children.Add(view);
                }
            }
        }
	}
}
