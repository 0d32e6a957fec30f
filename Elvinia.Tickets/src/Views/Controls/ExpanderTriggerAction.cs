/*
 * Animates a target view's HeightRequest open or closed when the trigger fires, using the sender's
 * checked state to pick the direction. Invoke raises the matching Before event, computes the
 * target height, and runs a 250 ms animation. The animation's completion callback raises the
 * matching After event.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class ExpanderTriggerAction : TriggerAction<View>
    {
        public View ExpandableView { get; set; }

        public double ExpandedHeight { get; set; }

        public double CollapsedHeight { get; set; }

        public event EventHandler BeforeExpanding;

        public event EventHandler BeforeCollapsing;

        public event EventHandler AfterExpanded;

        public event EventHandler AfterCollapsed;

        protected override void Invoke(View sender)
        {
            var checkedView = sender as ICheckedView;

            // Senders that do not implement ICheckedView are ignored, and no events are raised.
            if (checkedView == null)
                return;

            var expanded = checkedView.IsChecked;

            if (expanded)
                OnBeforeExpanding();
            else
                OnBeforeCollapsing();

            // Collapsing uses CollapsedHeight. Expanding uses ExpandedHeight when it is positive.
            // Otherwise a ScrollView target uses its content height, and any other view falls back
            // to ExpandedHeight. For example, with ExpandedHeight 0 and scroll content 320 high,
            // the view expands to 320.
            var height = !expanded ? CollapsedHeight : !(ExpandedHeight > 0) ? (ExpandableView as ScrollView)?.ContentSize.Height ?? ExpandedHeight : ExpandedHeight;

            // ExpandableView must be set before the trigger fires. The animation starts from the
            // current rendered Height and updates every 16 ms.
            ExpandableView.Animate("ExpandableAnimation", (d) => ExpandableView.HeightRequest = d, ExpandableView.Height, height, 16, 250, Easing.SinIn,
                                   (finalValue, couldFade) =>
                                   {
                                       if (expanded)
                                           OnAfterExpanded();
                                       else
                                           OnAfterCollapsed();
                                   });
        }

        protected virtual void OnBeforeExpanding()
        {
            BeforeExpanding?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnBeforeCollapsing()
        {
            BeforeCollapsing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnAfterExpanded()
        {
            AfterExpanded?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnAfterCollapsed()
        {
            AfterCollapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
