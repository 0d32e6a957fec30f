/*
 * Enumerates an Android view tree breadth-first, yielding the root first and then each level of
 * children in turn. Children come from the ViewGroup child list and, for a ListView, also from
 * header and footer views that the adapter builds. A recursive, callback-based variant visits the
 * same children depth-first and calls the action on each view after its descendants.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace Elvinia.Tickets.Helpers
{
    public static class AndroidVisualTreeHelper
    {
        public static IEnumerable<View> GetVisualDescendants(this View root)
        {
            yield return root;

            // Holds lazy child sequences rather than views; each sequence is walked only when it
            // is dequeued, which gives the level-by-level order.
            var toDo = new Queue<IEnumerable<View>>();
            toDo.Enqueue(GetVisualChildren(root));

            while (toDo.Count > 0)
            {
                var children = toDo.Dequeue();
                foreach (var child in children)
                {
                    yield return child;
                    // Enqueued during iteration, so a child's own children are reached only after
                    // all of its siblings.
                    toDo.Enqueue(GetVisualChildren(child));
                }
            }
        }

        private static IEnumerable<View> GetVisualChildren(this View view)
        {
            if (view is ViewGroup viewGroup)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    var child = viewGroup.GetChildAt(i);
                    yield return child;
                }
            }

            // A ListView is also a ViewGroup, so its attached children were already yielded above;
            // its headers and footers are added here through the adapter.
            if (view is ListView listView)
            {
                if (listView.HeaderViewsCount > 0)
                {
                    for (int i = 0; i < listView.HeaderViewsCount; i++)
                    {
                        // Passing null as the convert view makes the adapter build the view at
                        // position i.
                        var child = listView.Adapter.GetView(i, null, listView);
                        yield return child;
                    }
                }
                if (listView.FooterViewsCount > 0)
                {
                    var count = listView.Adapter.Count;

                    for (int i = 0; i < listView.FooterViewsCount; i++)
                    {
                        // Counts back from the last adapter position. With 10 items and 2 footers,
                        // positions 9 and then 8 are requested.
                        var child = listView.Adapter.GetView(count - 1 - i, null, listView);
                        yield return child;
                    }
                }
            }
        }

        private static void GetVisualDescendantsInternal(View view, System.Action<View> itemAction)
        {
            if (view is ViewGroup viewGroup)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    var child = viewGroup.GetChildAt(i);
                    GetVisualDescendantsInternal(child, itemAction);
                }
            }

            if (view is ListView listView)
            {
                if (listView.HeaderViewsCount > 0)
                {
                    for (int i = 0; i < listView.HeaderViewsCount; i++)
                    {
                        var child = listView.Adapter.GetView(i, null, listView);
                        GetVisualDescendantsInternal(child, itemAction);
                    }
                }
                if (listView.FooterViewsCount > 0)
                {
                    var count = listView.Adapter.Count;

                    for (int i = 0; i < listView.FooterViewsCount; i++)
                    {
                        var child = listView.Adapter.GetView(count - 1 - i, null, listView);
                        GetVisualDescendantsInternal(child, itemAction);
                    }
                }
            }

            // Runs after every child has been visited, so the action sees views in post-order and
            // the root last.
            itemAction(view);
        }
    }
}
