/*
 * Gives a Span or a Label link styling and tap feedback. A tap switches to the clicked style,
 * waits the given milliseconds, then restores the normal link style; both styles are looked up by
 * key in the application resources.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Helpers
{
	using System.Threading.Tasks;

	public static class LinkHelper
	{
		public const int DefaultAnimation = 250;

		public static TapGestureRecognizer SetLinkAnimation(this Span span, int animation = DefaultAnimation)
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += async (sender, args) =>
			{
                span.Style = (Style)Application.Current.Resources["SpanLinkClickedStyle"];
                await Task.Delay(animation);
                span.Style = (Style)Application.Current.Resources["SpanLinkStyle"];
			};
			// The recognizer is also returned, so callers can attach their own Tapped handler or
			// command to it.
			span.GestureRecognizers.Add(tap);
			span.Style = (Style)Application.Current.Resources["SpanLinkStyle"];
            return tap;
		}

		public static TapGestureRecognizer SetLinkAnimation(this Label span, int animation = DefaultAnimation)
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += async (sender, args) =>
			{
                span.Style = (Style)Application.Current.Resources["LabelLinkClickedStyle"];
                await Task.Delay(animation);
                span.Style = (Style)Application.Current.Resources["LabelLinkStyle"];
			};
			span.GestureRecognizers.Add(tap);
			span.Style = (Style)Application.Current.Resources["LabelLinkStyle"];
			return tap;
		}
    }
}
