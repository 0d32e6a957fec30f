/*
 * Renders an HtmlLabel as a TextView that shows parsed HTML, including lists. It can then turn
 * web, e-mail, map and date text into tappable links. Every text update runs link detection again,
 * because the old spans are replaced. Date links use a custom scheme: DateParser filters and
 * parses them, and SpanTouchListener opens the calendar for a date link or runs the span's own
 * click for any other link. LinkSpan saves the links defined in the HTML so they survive Linkify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Util;
using Android.Widget;
using Elvinia.Tickets.Views.Controls;
using Java.Lang;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;
using TextView = Android.Widget.TextView;

namespace Elvinia.Tickets.Renderers
{
    [Android.Runtime.Preserve(AllMembers = true)] // Make Linker not strip/hide renderer
    public class HtmlLabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
    {
        /// <summary>
        /// Prefix that Linkify puts on date links; the touch listener strips it off to get back the
        /// date text.
        /// </summary>
        internal const string CustomDateScheme = "linkifydate:";
        private static List<Java.Util.Regex.Pattern> _datePatterns = new List<Java.Util.Regex.Pattern>();
        private static readonly DateParser _dateParser = new DateParser();

        /// <summary>
        /// The patterns are compiled once per process and shared by all renderer instances.
        /// </summary>
        static HtmlLabelRenderer()
        {
            InitDatePatterns();
        }

        public HtmlLabelRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
                return;

            UpdateText();
            UpdateLinkColor();
            UpdateDetectLinks();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Any change that rebuilds the text drops its link spans, so link detection runs again
            // afterwards.
            if (e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.FontAttributesProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.FontFamilyProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.FontSizeProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.HorizontalTextAlignmentProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Label.TextColorProperty.PropertyName)
            {
                UpdateText();
                UpdateDetectLinks();
            }
            else if (e.PropertyName == HtmlLabel.LinkColorProperty.PropertyName)
            {
                UpdateLinkColor();
            }
            else if (e.PropertyName == HtmlLabel.DetectLinksProperty.PropertyName)
            {
                UpdateDetectLinks();
            }
        }

        private bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            // Detaches the touch listener set by UpdateDetectLinks before the native view is
            // released.
            Control?.SetOnTouchListener(null);
            _isDisposed = true;

            base.Dispose(disposing);
        }

        private void UpdateText()
        {
            // Returns early while the native view has no text yet, even if HtmlText is set.
            if (string.IsNullOrEmpty(Control?.Text))
                return;

            var label = Element as HtmlLabel;
            if (label == null)
                return;
            
            // Renames the list tags so that Html.FromHtml passes them to ListTagHandler. Both the
            // opening and closing forms end in these letters, so "<li>a</li>" becomes
            // "<lic>a</lic>".
            string html = label.HtmlText.Replace("ul>", "ulc>").Replace("ol>", "olc>").Replace("li>", "lic>");
            
            // Drops the font's extra top and bottom padding, so the text box fits the glyphs.
            Control.SetIncludeFontPadding(false);
            
            var text = CreateSpannableString(html);
            Control.SetText(text, TextView.BufferType.Spannable);
            Control.MovementMethod = null;
        }

        private static void InitDatePatterns()
        {
            // The last two patterns match shorter day-and-month or month-and-year forms.
            // DateParser decides which of the matches become links.
            _datePatterns = new List<Java.Util.Regex.Pattern>
            {
                Java.Util.Regex.Pattern.Compile(@"\d{1,2}\.\d{1,2}\.\d{4}"),
                Java.Util.Regex.Pattern.Compile(@"\d{1,2}\/\d{1,2}\/\d{4}"),
                Java.Util.Regex.Pattern.Compile(@"\d{1,2}[\s\.]*\w+\s*\d{4}"),
                Java.Util.Regex.Pattern.Compile(@"\d{4}\.\d{1,2}\.\d{1,2}"),
                Java.Util.Regex.Pattern.Compile(@"\d{4}\/\d{1,2}\/\d{1,2}"),
                Java.Util.Regex.Pattern.Compile(@"\d{1,2}[\.\/]\d{4}"),
                Java.Util.Regex.Pattern.Compile(@"\d{1,2}[\s\.]*\w+")
            };
        }

        private void UpdateDetectLinks()
        {
            var detectLinks = (bool)Element.GetValue(HtmlLabel.DetectLinksProperty);

            // Any failure while linking is swallowed, and the text is left as it was after the
            // step that failed.
            try
            {
                if (detectLinks)
                {
                    LinkSpan[] urlSpans = null;

                    // Anchors from the HTML are already URLSpans at this point. Their URLs and
                    // ranges are saved here because Linkify.AddLinks replaces existing URL spans.
                    var text = Control.TextFormatted;
                    if (text is ISpanned spanned)
                        urlSpans = spanned.GetSpans(0, text.Length(), Java.Lang.Class.FromType(typeof(URLSpan)))
                                          .Select((it) => new LinkSpan(it, spanned.GetSpanStart(it), spanned.GetSpanEnd(it))).ToArray();

                    Linkify.AddLinks(Control, MatchOptions.WebUrls | MatchOptions.EmailAddresses | MatchOptions.MapAddresses);

                    // Each pattern adds date links whose URL is the scheme plus the matched text,
                    // but only where _dateParser accepts the match.
                    foreach (var datePattern in _datePatterns)
                        Linkify.AddLinks(Control, datePattern, CustomDateScheme, _dateParser, null);

                    // Puts the saved HTML anchors back over their original ranges, so they stay
                    // clickable next to the detected links.
                    if (urlSpans?.Length > 0)
                    {
                        var spannable = Control.TextFormatted as SpannableString;
                        if (spannable != null)
                        {
                            foreach (var urlSpan in urlSpans)
                            {
                                spannable.SetSpan(new URLSpan(urlSpan.Url), urlSpan.Start, urlSpan.End, SpanTypes.ExclusiveExclusive);
                            }
                            Control.TextFormatted = spannable;
                        }
                    }

                    Control.MovementMethod = null;
                    // Taps are handled by SpanTouchListener, so date links can be sent to the
                    // calendar.
                    Control.SetOnTouchListener(new SpanTouchListener());
                }
                else
                {
                    // Passes an empty mask, so no new links are detected.
                    Linkify.AddLinks(Control, 0);

                    Control.MovementMethod = null;
                    Control.SetOnTouchListener(null);
                }
            }
            catch
            {
            }
        }

        private void UpdateLinkColor()
        {
            var color = (Xamarin.Forms.Color)Element.GetValue(HtmlLabel.LinkColorProperty);
   
            // Default means no link color was set, so the TextView keeps its own link color.
            if (color == Xamarin.Forms.Color.Default)
                return;

            Control.SetLinkTextColor(color.ToAndroid());
        }

        private static ISpanned CreateSpannableString(string html)
        {
            // From Android N on, compact mode is used, which puts fewer blank lines between block
            // elements; older versions use the legacy overload. In both cases unknown tags go to
            // ListTagHandler.
            ISpanned text = Build.VERSION.SdkInt >= BuildVersionCodes.N ? Html.FromHtml(html, FromHtmlOptions.ModeCompact, null, new ListTagHandler()) : Html.FromHtml(html, null, new ListTagHandler());
            var length = text.Length();
            var spannableStringBuilder = new SpannableStringBuilder(text);
            if (length > 0 && text.CharAt(length - 1) == '\n')
            {
                // Removes a final line break, e.g. "<p>Hi</p>" gives "Hi\n" and becomes "Hi".
                // Empty results are left as they are.
                spannableStringBuilder.Delete(length - 1, length);
            }
            return spannableStringBuilder;
        }
    }

    /// <summary>
    /// Linkify match filter for the date patterns. A match becomes a link only if it parses as a
    /// date and is bounded by non-word characters or by the edges of the text. The static
    /// TryParseDate also reads the date back when a date link is tapped.
    /// </summary>
    public class DateParser : Java.Lang.Object, Linkify.IMatchFilter
    {
        /// <summary>
        /// Matches one character that is not a letter, digit or underscore; it is used to test the
        /// characters around a match.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex NextSymbolRegex = 
            new System.Text.RegularExpressions.Regex(@"[^\w]");

        /// <summary>
        /// Every format puts the day before the month, so "5/3/2024" is 5 March; the year-first
        /// forms are read as year, day, month.
        /// </summary>
        private static readonly string[] DatePattens =
        {
            "d.M.yyyy",
            "d/M/yyyy",
            "d MMMM yyyy",
            "d. MMMM yyyy",
            "d MMM yyyy",
            "d. MMM yyyy",
            "yyyy.d.M",
            "yyyy/d/M",
            "d MMMM",
            "d MMM",
            "d. MMMM",
            "d. MMM"
        };

        /// <summary>
        /// Tries the device culture first, so that localized month names parse, and then falls back
        /// to the invariant culture.
        /// </summary>
        public static DateTime? TryParseDate(string text)
        {
            var result = TryParseDate(text, System.Globalization.CultureInfo.CurrentCulture);
            if (result != null)
            {
                return result;
            }

            result = TryParseDate(text, System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }

        private static DateTime? TryParseDate(string text, IFormatProvider formatProvider)
        {
            if (text == null)
                return null;

            if (DateTime.TryParseExact(text, DatePattens, formatProvider, DateTimeStyles.AllowWhiteSpaces, out var dateTime))
            {
                return dateTime;
            }
            return null;
        }

        public bool AcceptMatch(Java.Lang.ICharSequence s, int start, int end)
        {
            var date = TryParseDate(s.SubSequence(start, end));

            if (date == null)
            {
                return false;
            }

            // Rejects matches joined to a word before them, such as "x5.3.2024".
            if (!IsWordSeparator(s, start - 1))
            {
                return false;
            }

            if (!IsWordSeparator(s, end))
            {
                return false;
            }

            var nextChar = ' ';
            if (s.Length() > end)
            {
                nextChar = s.CharAt(end);
            }
            return NextSymbolRegex.IsMatch(nextChar.ToString());
        }

        private bool IsWordSeparator(Java.Lang.ICharSequence s, int symbolIndex)
        {
            var symbol = ' ';

            // Positions outside the text, such as -1 for a match at the very start, count as a
            // separator.
            if (symbolIndex >= 0 && symbolIndex < s.Length())
                symbol = s.CharAt(symbolIndex);

            return NextSymbolRegex.IsMatch(symbol.ToString());
        }
    }

    /// <summary>
    /// Touch handler that makes link spans tappable without a movement method: pressing selects the
    /// span's text, and releasing runs the link.
    /// </summary>
    internal class SpanTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
    {
        public bool OnTouch(Android.Views.View v, Android.Views.MotionEvent e)
        {
            var tv = (TextView)v;
            var text = tv.TextFormatted as ISpannable;
            if (text == null)
            {
                return false;
            }

            var x = (int)e.GetX();
            var y = (int)e.GetY();

            var action = e.Action;

            if (action != Android.Views.MotionEventActions.Up && action != Android.Views.MotionEventActions.Down)
            {
                return false;
            }

            // Converts the touch point into text layout coordinates: subtract the padding, add the
            // scroll, then find the line and the character offset under the point.
            x -= tv.TotalPaddingLeft;
            y -= tv.TotalPaddingTop;

            x += tv.ScrollX;
            y += tv.ScrollY;

            var layout = tv.Layout;
            var line = layout.GetLineForVertical(y);
            var off = layout.GetOffsetForHorizontal(line, x);

            // Looks up the clickable spans at that character; if several overlap, the first one
            // returned is used.
            var spans = text.GetSpans(off, off, Java.Lang.Class.FromType(typeof(ClickableSpan)));

            if (spans.Length == 0)
                return false;

            var span = spans[0].JavaCast<ClickableSpan>();

            switch (action)
            {
                case Android.Views.MotionEventActions.Up:
                    TryHandleCustomClick(tv, span);
                    break;
                case Android.Views.MotionEventActions.Down:
                    Android.Text.Selection.SetSelection(text, text.GetSpanStart(span), text.GetSpanEnd(span));
                    break;
            }

            return true;
        }

        private void TryHandleCustomClick(TextView view, ClickableSpan link)
        {
            if (link is URLSpan urlSpan)
            {
                var url = urlSpan.URL ?? string.Empty;
                // Date links carry the custom scheme before the matched text, as in
                // "linkifydate:5.3.2024".
                if (url.StartsWith(HtmlLabelRenderer.CustomDateScheme))
                {
                    var dateStr = url.Substring(HtmlLabelRenderer.CustomDateScheme.Length);
                    var date = DateParser.TryParseDate(dateStr);
                    var intent = new Intent(Intent.ActionInsert);
                    intent.SetData(Android.Provider.CalendarContract.Events.ContentUri);
                    if (date != null)
                    {
                        // Java calendar months start at zero, so March (3) becomes 2.
                        var startTime = new Java.Util.GregorianCalendar(date.Value.Year, date.Value.Month - 1, date.Value.Day).TimeInMillis;
                        intent.PutExtra("beginTime", startTime);
                    }
                    // Started from the current activity even when the date did not parse; in that
                    // case the calendar opens without a start time.
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
                    return;
                }
            }

            // Any other span, including web, e-mail and map links, runs its own click behavior.
            link.OnClick(view);
        }
    }

    /// <summary>
    /// Plain copy of a URLSpan's URL and range, kept so it can be applied again after Linkify
    /// changes the spans in the text.
    /// </summary>
    internal class LinkSpan
    {
        public LinkSpan(Java.Lang.Object urlSpan, int start, int end)
        {
            Url = ((URLSpan)urlSpan).URL;
            Start = start;
            End = end;
        }

        public string Url { get; }
        public int Start { get; }
        public int End { get; }
    }
}
