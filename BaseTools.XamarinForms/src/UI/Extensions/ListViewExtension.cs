/*
 * Attached commands for a ListView: one runs for each tapped item, and another runs when the
 * appearing item is the last one of ItemsSource. Each property change unhooks the shared static
 * handler and hooks it again only for a non-null command, so a list is subscribed at most once and
 * is unsubscribed when the command is cleared. The handlers read the command back from the sender
 * when the event fires.
 */
using System.Collections;
using System.Windows.Input;
using BaseTools.Core.Utility;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// ItemClickedCommand runs with the tapped item and clears the selection; ScrolledToEndCommand
    /// runs when the last item of ItemsSource appears.
    /// </summary>
    public static class ListViewExtension
    {
        public static readonly BindableProperty ItemClickedCommandProperty = BindableProperty.CreateAttached("ItemClickedCommand", typeof(ICommand), typeof(ListViewExtension), null,
            propertyChanged: (b, o, n) =>
            {
                var listView = (ListView)b;
                // Removing first keeps repeated sets from subscribing twice. Removing a handler
                // that was never added has no effect.
                listView.ItemTapped -= OnItemTapped;
                if (n != null)
                {
                    listView.ItemTapped += OnItemTapped;
                }
            });

        public static readonly BindableProperty ScrolledToEndCommandProperty = BindableProperty.CreateAttached("ScrolledToEndCommand", typeof(ICommand), typeof(ListViewExtension), null,
            propertyChanged: (b, o, n) =>
            {
                var listView = (ListView)b;
                listView.ItemAppearing -= OnItemAppearing;
                if (n != null)
                {
                    listView.ItemAppearing += OnItemAppearing;
                }
            });

        public static ICommand GetItemClickedCommand(BindableObject listView) => (ICommand)listView.GetValue(ItemClickedCommandProperty);

        public static void SetItemClickedCommand(BindableObject listView, ICommand value) => listView.SetValue(ItemClickedCommandProperty, value);

        public static ICommand GetScrolledToEndCommand(BindableObject listView) => (ICommand)listView.GetValue(ScrolledToEndCommandProperty);

        public static void SetScrolledToEndCommand(BindableObject listView, ICommand value) => listView.SetValue(ScrolledToEndCommandProperty, value);

        private static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = (ListView)sender;
            GetItemClickedCommand(listView).InvokeSafe(e.Item);
            // Clearing the selection after the command runs leaves no row marked as selected.
            listView.SelectedItem = null;
        }

        private static void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var listView = (ListView)sender;
            object last = null;
            // An IList gives the last item by index. Any other sequence is walked in full on every
            // appearing item.
            if (listView.ItemsSource is IList list)
            {
                last = list.Count > 0 ? list[list.Count - 1] : null;
            }
            else if (listView.ItemsSource != null)
            {
                foreach (var item in listView.ItemsSource)
                {
                    last = item;
                }
            }

            // A null last item (an empty source or a trailing null entry) never triggers. With
            // items [a, b, c], only c appearing runs the command, and each later appearance of c
            // runs it again.
            if (last != null && Equals(e.Item, last))
            {
                GetScrolledToEndCommand(listView).InvokeSafe();
            }
        }
    }
}
