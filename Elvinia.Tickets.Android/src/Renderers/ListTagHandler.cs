/*
 * Html tag handler that renders custom list tags. ulc and olc open and close a list level. lic
 * starts each item on its own line, indented two spaces per enclosing level, with a bullet or the
 * next number.
 */
using System.Collections.Generic;
using Android.Text;
using Org.Xml.Sax;

namespace Elvinia.Tickets.Renderers
{
    public class ListTagHandler : Java.Lang.Object, Html.ITagHandler
    {
        // One entry per open list: 0 for a bulleted list, else the next item's number.
        private readonly Stack<int> _lists = new Stack<int>();

        public void HandleTag(bool opening, string tag, IEditable output, IXMLReader xmlReader)
        {
            switch (tag)
            {
                case "ulc":
                case "olc":
                    if (opening)
                        _lists.Push(tag == "olc" ? 1 : 0);
                    else if (_lists.Count > 0)
                        _lists.Pop();
                    break;
                case "lic":
                    StartLine(output);
                    if (opening)
                    {
                        // The top entry is swapped for the next number. In an olc list the first
                        // item writes "1. " and leaves 2. The indent counts the levels below the
                        // popped top, so a top-level item is not indented and an item one level
                        // deeper gets 2 spaces.
                        var number = _lists.Count > 0 ? _lists.Pop() : 0;
                        output.Append(new string(' ', 2 * _lists.Count) + (number > 0 ? number + ". " : "• "));
                        _lists.Push(number > 0 ? number + 1 : 0);
                    }
                    break;
            }
        }

        private static void StartLine(IEditable output)
        {
            if (output.Length() > 0 && output.CharAt(output.Length() - 1) != '\n')
                output.Append("\n");
        }
    }
}
