using System;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// Represents visual item that contains available dates for cinema session days as well as expandable sessions for the selected day
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CinemaSessionDaysView : Frame
    {
        #region Constructors
        /// <summary>
        /// Initializes new instance of <see cref="CinemaSessionDaysView"/> class.
        /// </summary>
        public CinemaSessionDaysView()
        {
            InitializeComponent();
        }
        #endregion
        
        #region Event handling
        /// <summary>
        /// Scrolls down when expand button is tapped.
        /// </summary>
        private void OnExpandRequested(object sender, EventArgs e)
        {
            var anchor = bottomAnchor;
            // With no enclosing ScrollView the result is null, and the tap only runs
            // ShowMoreDaysCommand.
            var parentScrollView = daysPanel.FindAncestor<ScrollView>();
            // bottomAnchor is the card's last child, so MakeVisible brings the card's end into
            // view; the animated scroll is not awaited.
            parentScrollView?.ScrollToAsync(anchor, ScrollToPosition.MakeVisible, true);
        }
        #endregion
    }
}
