/*
 * Keeps focus on an input when a nearby view is tapped. Setting IsFocusTarget subscribes to the
 * element's Unfocused event, which stamps the UTC time into a private attached property. Setting
 * ShouldKeepFocus adds a tagged tap recognizer. On a tap, the handler searches outward from the
 * tapped view for a focus target. It calls Focus on that target if the target lost focus within
 * the last second.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// A tap on an element marked ShouldKeepFocus gives the focus back to the nearest element
    /// marked IsFocusTarget when that lost it just before the tap (so the keyboard stays up).
    /// </summary>
    public static class FocusManager
    {
        /// <summary>
        /// ClassId tags the recognizers added here, so turning ShouldKeepFocus off or on again
        /// removes only these and leaves the view's other recognizers alone.
        /// </summary>
        private const string RecognizerId = "FocusManager.ShouldKeepFocus";
        /// <summary>
        /// Only an unfocus shortly before the tap counts. For example, a target unfocused 0.3 s
        /// earlier is refocused, while one unfocused 2 s earlier is not.
        /// </summary>
        private static readonly TimeSpan RefocusWindow = TimeSpan.FromSeconds(1);

        public static readonly BindableProperty IsFocusTargetProperty = BindableProperty.CreateAttached("IsFocusTarget", typeof(bool), typeof(FocusManager), false,
            propertyChanged: (b, o, n) =>
            {
                var element = (VisualElement)b;
                // The handler is removed before it is added, so repeated true values leave one
                // handler per element; removing a handler that was never added does nothing.
                element.Unfocused -= OnTargetUnfocused;
                if ((bool)n)
                {
                    element.Unfocused += OnTargetUnfocused;
                }
            });

        public static readonly BindableProperty ShouldKeepFocusProperty = BindableProperty.CreateAttached("ShouldKeepFocus", typeof(bool), typeof(FocusManager), false,
            propertyChanged: (b, o, n) =>
            {
                var view = (View)b;
                foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.ClassId == RecognizerId).ToList())
                {
                    view.GestureRecognizers.Remove(recognizer);
                }

                if ((bool)n)
                {
                    var recognizer = new TapGestureRecognizer { ClassId = RecognizerId };
                    recognizer.Tapped += OnKeepFocusTapped;
                    view.GestureRecognizers.Add(recognizer);
                }
            });

        /// <summary>
        /// The default is DateTime.MinValue, so a target that has never lost focus falls far
        /// outside the window and is not refocused.
        /// </summary>
        private static readonly BindableProperty LastUnfocusedProperty = BindableProperty.CreateAttached("LastUnfocused", typeof(DateTime), typeof(FocusManager), DateTime.MinValue);

        public static bool GetIsFocusTarget(BindableObject element) => (bool)element.GetValue(IsFocusTargetProperty);

        public static void SetIsFocusTarget(BindableObject element, bool value) => element.SetValue(IsFocusTargetProperty, value);

        public static bool GetShouldKeepFocus(BindableObject element) => (bool)element.GetValue(ShouldKeepFocusProperty);

        public static void SetShouldKeepFocus(BindableObject element, bool value) => element.SetValue(ShouldKeepFocusProperty, value);

        private static void OnTargetUnfocused(object sender, FocusEventArgs e)
        {
            ((BindableObject)sender).SetValue(LastUnfocusedProperty, DateTime.UtcNow);
        }

        private static void OnKeepFocusTapped(object sender, EventArgs e)
        {
            var target = FindFocusTarget(sender as Element);
            // The handler skips a target that still has focus and one whose last unfocus is older
            // than RefocusWindow.
            if (target != null && !target.IsFocused && DateTime.UtcNow - (DateTime)target.GetValue(LastUnfocusedProperty) < RefocusWindow)
            {
                target.Focus();
            }
        }

        private static VisualElement FindFocusTarget(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                // Each step up searches that ancestor's whole subtree, so the tapped view's own
                // subtree is searched before any sibling's; within a subtree, the first marked
                // element in descendant order wins.
                var target = current.GetVisualDescendants().OfType<VisualElement>().FirstOrDefault(GetIsFocusTarget);
                if (target != null)
                {
                    return target;
                }
            }

            return null;
        }
    }
}
