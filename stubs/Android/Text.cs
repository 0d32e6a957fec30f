// Stand-in for the Android device/SDK surface (Android.Text, Android.Text.Style, Android.Text.Util): text with
// spans, HTML turned into such text (paragraphs and line breaks become new lines, links become URLSpans, tags it
// does not know go to the caller's tag handler; styles are not drawn, so they leave no span), Linkify finding web
// addresses, e-mail addresses and the caller's patterns (the device knows no map addresses), and a text layout of
// lines and equal-width characters at the text size, as the device draws no glyphs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }

    public interface ISpanned : ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Class type);

        int GetSpanStart(Java.Lang.Object tag);

        int GetSpanEnd(Java.Lang.Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);

        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable
    {
        IEditable Append(string text);
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 0x21
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 0x3f
    }

    // Text and its spans (start, end); the spans move with the text when it is edited.
    public abstract class SpannableStringInternal : Java.Lang.Object, ISpannable
    {
        private readonly List<(Java.Lang.Object Span, int Start, int End)> _spans = new List<(Java.Lang.Object, int, int)>();

        protected SpannableStringInternal(ICharSequence source)
        {
            Text = new StringBuilder(source?.ToString() ?? string.Empty);
            if (source is ISpanned spanned)
            {
                foreach (var span in spanned.GetSpans(0, source.Length(), Class.FromType(typeof(Java.Lang.Object))))
                {
                    _spans.Add((span, spanned.GetSpanStart(span), spanned.GetSpanEnd(span)));
                }
            }
        }

        protected StringBuilder Text { get; }

        public char CharAt(int index)
        {
            return Text[index];
        }

        public int Length()
        {
            return Text.Length;
        }

        public Java.Lang.Object[] GetSpans(int start, int end, Class type)
        {
            // A span that only touches the range, ending at start or starting at end, is returned
            // here; Android leaves such a span out when neither it nor the range is empty.
            return _spans.Where(s => type.Type.IsInstanceOfType(s.Span) && s.Start <= end && s.End >= start).Select(s => s.Span).ToArray();
        }

        public int GetSpanStart(Java.Lang.Object tag)
        {
            return _spans.FirstOrDefault(s => s.Span == tag, (null, -1, -1)).Start;
        }

        public int GetSpanEnd(Java.Lang.Object tag)
        {
            return _spans.FirstOrDefault(s => s.Span == tag, (null, -1, -1)).End;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Flags are ignored and start and end are not checked; Android throws
            // IndexOutOfBoundsException for a span beyond the text.
            RemoveSpan(what);
            _spans.Add((what, start, end));
        }

        public void RemoveSpan(Java.Lang.Object what)
        {
            _spans.RemoveAll(s => s.Span == what);
        }

        protected void Remove(int start, int end)
        {
            Text.Remove(start, end - start);
            // A span lying wholly inside the deleted range is kept as an empty span at start;
            // Android's SpannableStringBuilder drops a span flagged ExclusiveExclusive once a
            // deletion empties it.
            int Move(int i) => i <= start ? i : System.Math.Max(start, i - (end - start));
            for (var i = 0; i < _spans.Count; i++)
            {
                _spans[i] = (_spans[i].Span, Move(_spans[i].Start), Move(_spans[i].End));
            }
        }

        public override string ToString()
        {
            return Text.ToString();
        }
    }

    public class SpannableString : SpannableStringInternal
    {
        public SpannableString(ICharSequence source)
            : base(source)
        {
        }
    }

    public class SpannableStringBuilder : SpannableStringInternal, IEditable
    {
        public SpannableStringBuilder(ICharSequence text = null)
            : base(text)
        {
        }

        public IEditable Append(string text)
        {
            Text.Append(text);
            return this;
        }

        public SpannableStringBuilder Delete(int start, int end)
        {
            Remove(start, end);
            return this;
        }
    }

    public static class Selection
    {
        private static readonly Java.Lang.Object SelectionStart = new Java.Lang.Object();
        private static readonly Java.Lang.Object SelectionEnd = new Java.Lang.Object();

        public static void SetSelection(ISpannable text, int start, int stop)
        {
            text.SetSpan(SelectionStart, start, start, SpanTypes.ExclusiveExclusive);
            text.SetSpan(SelectionEnd, stop, stop, SpanTypes.ExclusiveExclusive);
        }
    }

    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            private TruncateAt()
            {
            }

            public static TruncateAt Start { get; } = new TruncateAt();

            public static TruncateAt Middle { get; } = new TruncateAt();

            public static TruncateAt End { get; } = new TruncateAt();
        }
    }

    // Lines split at new lines, each as high as 1.2 times the text size; characters half the text size wide.
    public class Layout : Java.Lang.Object
    {
        private readonly string[] _lines;
        private readonly float _textSize;

        internal Layout(string text, float textSize)
        {
            _lines = text.Split('\n');
            _textSize = textSize;
        }

        public int GetLineForVertical(int vertical)
        {
            return System.Math.Clamp((int)(vertical / (_textSize * 1.2f)), 0, _lines.Length - 1);
        }

        public int GetOffsetForHorizontal(int line, float horiz)
        {
            var start = _lines.Take(line).Sum(l => l.Length + 1);
            return start + System.Math.Clamp((int)System.Math.Round(horiz / (_textSize / 2)), 0, _lines[line].Length);
        }
    }

    public static class Html
    {
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*?)/?>");
        private static readonly Regex Href = new Regex(@"href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> Blocks = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "blockquote" };
        private static readonly HashSet<string> Styles = new HashSet<string> { "b", "strong", "i", "em", "u", "span", "font", "small", "big", "sub", "sup", "html", "body", "head" };

        public static ISpanned FromHtml(string source, FromHtmlOptions flags, IImageGetter imageGetter, ITagHandler tagHandler)
        {
            var output = new SpannableStringBuilder();
            var blockEnd = flags == FromHtmlOptions.ModeCompact ? "\n" : "\n\n";
            var links = new Stack<(int Start, string Url)>();
            var index = 0;
            foreach (Match match in Tag.Matches(source))
            {
                output.Append(WebUtility.HtmlDecode(Regex.Replace(source.Substring(index, match.Index - index), @"\s+", " ")));
                index = match.Index + match.Length;
                var closing = match.Groups[1].Length > 0;
                var name = match.Groups[2].Value.ToLowerInvariant();
                if (name == "br")
                {
                    output.Append("\n");
                }
                else if (name == "a" && !closing)
                {
                    var href = Href.Match(match.Groups[3].Value);
                    links.Push((output.Length(), href.Success ? WebUtility.HtmlDecode(href.Groups[1].Value) : null));
                }
                else if (name == "a")
                {
                    var link = links.Count > 0 ? links.Pop() : (0, null);
                    if (link.Url != null)
                    {
                        output.SetSpan(new URLSpan(link.Url), link.Start, output.Length(), SpanTypes.ExclusiveExclusive);
                    }
                }
                else if (Blocks.Contains(name))
                {
                    if (output.Length() > 0 && !output.ToString().EndsWith("\n"))
                    {
                        output.Append(closing ? blockEnd : "\n");
                    }
                }
                else if (!Styles.Contains(name))
                {
                    // The image getter is never used, so an img tag reaches the tag handler as an
                    // unknown tag, and xmlReader is null; Android turns img into an image span
                    // through the getter and passes its parser's XMLReader.
                    tagHandler?.HandleTag(!closing, name, output, null);
                }
            }
            output.Append(WebUtility.HtmlDecode(Regex.Replace(source.Substring(index), @"\s+", " ")));
            return output;
        }

        public static ISpanned FromHtml(string source, IImageGetter imageGetter, ITagHandler tagHandler)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy, imageGetter, tagHandler);
        }

        public interface IImageGetter : Android.Runtime.IJavaObject
        {
        }

        public interface ITagHandler : Android.Runtime.IJavaObject
        {
            void HandleTag(bool opening, string tag, IEditable output, Org.Xml.Sax.IXMLReader xmlReader);
        }
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(View widget);
    }

    // A tap opens the link, as a view intent started from the view's context.
    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }

        public override void OnClick(View widget)
        {
            // Android's URLSpan also puts the app's package name in the intent as
            // Browser.EXTRA_APPLICATION_ID and catches ActivityNotFoundException; neither happens
            // here.
            widget.Context.StartActivity(new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(URL)));
        }
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 0x1,
        EmailAddresses = 0x2,
        PhoneNumbers = 0x4,
        MapAddresses = 0x8,
        All = 0xf
    }

    public static class Linkify
    {
        private static readonly Regex WebUrl = new Regex(@"\b(?:https?://|www\.)[^\s<>""]+[^\s<>"".,;:!?)]", RegexOptions.IgnoreCase);
        private static readonly Regex Email = new Regex(@"\b[\w.+-]+@[\w-]+(?:\.[\w-]+)+\b");

        // Replaces the text's URL spans with the links found; false when there are none.
        public static bool AddLinks(TextView text, MatchOptions mask)
        {
            if (mask == 0)
            {
                return false;
            }
            var spannable = new SpannableString(text.TextFormatted);
            foreach (var span in spannable.GetSpans(0, spannable.Length(), Class.FromType(typeof(URLSpan))))
            {
                spannable.RemoveSpan(span);
            }
            var found = false;
            // PhoneNumbers in the mask finds nothing here; Android links phone numbers with tel:
            // URLs.
            if (mask.HasFlag(MatchOptions.WebUrls))
            {
                found |= AddLinks(spannable, WebUrl, m => m.Value.Contains("://") ? m.Value : "http://" + m.Value);
            }
            if (mask.HasFlag(MatchOptions.EmailAddresses))
            {
                found |= AddLinks(spannable, Email, m => "mailto:" + m.Value);
            }
            // The view gets no movement method here; Android gives it a LinkMovementMethod when
            // links were added.
            text.TextFormatted = spannable;
            return found;
        }

        public static void AddLinks(TextView text, Java.Util.Regex.Pattern pattern, string scheme, IMatchFilter matchFilter, ITransformFilter transformFilter)
        {
            var spannable = new SpannableString(text.TextFormatted);
            // transformFilter is ignored, so each link is the scheme followed by the matched text.
            AddLinks(spannable, pattern.Regex, m => scheme + m.Value, m => matchFilter == null || matchFilter.AcceptMatch(spannable, m.Index, m.Index + m.Length));
            text.TextFormatted = spannable;
        }

        private static bool AddLinks(SpannableString text, Regex regex, Func<Match, string> url, Func<Match, bool> accept = null)
        {
            var found = false;
            foreach (Match match in regex.Matches(text.ToString()))
            {
                if (accept == null || accept(match))
                {
                    text.SetSpan(new URLSpan(url(match)), match.Index, match.Index + match.Length, SpanTypes.ExclusiveExclusive);
                    found = true;
                }
            }
            return found;
        }

        public interface IMatchFilter : Android.Runtime.IJavaObject
        {
            bool AcceptMatch(ICharSequence s, int start, int end);
        }

        public interface ITransformFilter : Android.Runtime.IJavaObject
        {
        }
    }
}
