/*
 * StackLayout that, when a child is added or removed, invalidates only its own measure instead of
 * letting the base layout react.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.Views.Controls
{
    public class PerformanceEditingStackLayout : StackLayout
    {
        public PerformanceEditingStackLayout()
        {
        }

        /// <summary>
        /// Returning false skips the base class's own invalidation, since the measure was already
        /// invalidated here.
        /// </summary>
        protected override bool ShouldInvalidateOnChildAdded(View child)
        {
            InvalidateMeasureNonVirtual(InvalidationTrigger.MeasureChanged);

            return false;
        }

        protected override bool ShouldInvalidateOnChildRemoved(View child)
        {
            InvalidateMeasureNonVirtual(InvalidationTrigger.MeasureChanged);

            return false;
        }
    }
}
