/*
 * Rebuilds a child view for each session of the bound view model whenever the binding context
 * changes to a non-null value.
 */
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CinemaSessionItemView : StackLayout
    {
        /// <summary>
        /// A non-null binding context of another type makes this cast throw.
        /// </summary>
        public CinemaSessionItemViewModel ViewModel => (CinemaSessionItemViewModel)BindingContext;

        public CinemaSessionItemView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                FillSessions();
            }
        }

        private void FillSessions()
        {
            // Clearing first keeps rebinding from stacking old session cells under the new ones.
            SessionsList.Children.Clear();
            var sessions = ViewModel?.Sessions;
            if (sessions != null)
            {
                foreach (var sessionItem in sessions)
                {
                    // Each cell binds to its own session item.
                    var sessionCell = new SessionItemViewCell { BindingContext = sessionItem };
                    SessionsList.Children.Add(sessionCell);
                }
            }
        }
    }
}
