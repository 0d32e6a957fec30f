// The phone's part in the example: it reads the app's current screen as text and acts on it as a
// person would (tap, type, answer a dialog, open a notification, go back); another app opens links
// and the push service delivers pushes. It holds no logic of the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Android.StandIn;
using Plugin.PushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Elvinia.Tickets.Example
{
    public class Phone
    {
        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

        private int _startedShown;

        public UserDialogsImpl Dialogs => UserDialogs.Instance as UserDialogsImpl;

        public Page CurrentPage
        {
            get
            {
                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null)
                    return popup;

                Page page = Application.Current?.MainPage;
                page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
                while (page != null)
                {
                    if (page is NavigationPage navigation && navigation.CurrentPage != null)
                        page = navigation.CurrentPage;
                    else if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                        page = tabbed.CurrentPage;
                    else if (page is FlyoutPage flyout)
                        page = flyout.Detail;
                    else
                        break;
                }
                return page;
            }
        }

        /// <summary>
        /// The tab bar, while the current page is one of its tabs.
        /// </summary>
        public TabbedPage Tabs
        {
            get
            {
                var page = CurrentPage;
                return page?.Parent is TabbedPage tabbed && tabbed.Navigation.ModalStack.Count == 0 ? tabbed : null;
            }
        }

        /// <summary>
        /// A tab shows its title, or else its icon, named here by the icon's file.
        /// </summary>
        public static string TabName(Page tab)
        {
            if (!string.IsNullOrWhiteSpace(tab.Title))
                return tab.Title;

            var icon = (tab.IconImageSource as FileImageSource)?.File ?? string.Empty;
            return System.IO.Path.GetFileNameWithoutExtension(icon).Replace("ic_tapbar_", string.Empty);
        }

        /// <summary>
        /// Runs what the app posted to its main thread until it settles.
        /// </summary>
        public void Pump(int milliseconds = 300)
        {
            MainThread.RunUntil(() => false, TimeSpan.FromMilliseconds(milliseconds));
        }

        public bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            return MainThread.RunUntil(condition, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// The visible elements of the page in reading order, with the rows of its lists.
        /// </summary>
        public IEnumerable<Element> Elements(Element root = null)
        {
            root = root ?? CurrentPage;
            if (root == null || root is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
                yield break;

            yield return root;
            foreach (var child in Children(root))
            {
                foreach (var element in Elements(child))
                    yield return element;
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView list)
            {
                if (((IListViewController)list).HeaderElement is Element header)
                    yield return header;
                var cells = list.TemplatedItems;
                for (int i = 0; i < Math.Min(cells.Count, 50); i++)
                {
                    if (cells[i] is ViewCell viewCell && viewCell.View != null)
                        yield return viewCell.View;
                    // A grouped list shows each group's rows under its header.
                    foreach (var row in list.IsGroupingEnabled ? ((ITemplatedItemsList<Cell>)cells).GetGroup(i).OfType<ViewCell>().Take(50) : Enumerable.Empty<ViewCell>())
                    {
                        if (row.View != null)
                            yield return row.View;
                    }
                }
                yield break;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                yield return child;
        }

        public static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label when label.TextType == TextType.Html:
                    return BaseTools.Core.Utility.HtmlSanitizer.RemoveHtmlFromString(label.Text);
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Button button when string.IsNullOrEmpty(button.Text) && button.ImageSource is FileImageSource icon:
                    return IconName(icon.File);
                case Button button:
                    return button.Text;
                case Entry entry:
                    return entry.Text;
                case Editor editor:
                    return editor.Text;
                case Page page:
                    return page.Title;
                case Image image when image.Source is FileImageSource file && file.File?.StartsWith("ic_checkbox") == true:
                    return IconName(file.File);
                case ImageButton icon when icon.Source is FileImageSource file:
                    return IconName(file.File);
                case BaseTools.XamarinForms.UI.Controls.ImageButton icon when icon.Source is FileImageSource file:
                    return IconName(file.File);
                case Xamarin.Forms.CarouselView carousel:
                    var shown = carousel.ItemsSource?.Cast<object>().ElementAtOrDefault(carousel.Position);
                    return shown is string url ? FileOf(url) : PictureName(shown);
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                    && !view.LogicalChildren.OfType<Label>().Any():
                    return IconsOf(view) ?? PictureName(view.GetType().GetProperty("CommandParameter")?.GetValue(view)) ?? PictureName(view.BindingContext);
                default:
                    return null;
            }
        }

        /// <summary>
        /// What an icon shows, named by its file: a check box as on or off.
        /// </summary>
        private static string IconName(string file)
        {
            if (file.StartsWith("ic_checkbox"))
                return file.Contains("active") ? "checkbox on" : "checkbox off";
            return System.IO.Path.GetFileNameWithoutExtension(file).Replace("ic_", string.Empty);
        }

        /// <summary>
        /// The icons of a tappable view that shows nothing but icons (or is one).
        /// </summary>
        private static string IconsOf(View view)
        {
            var shown = view is Image ? new List<Element> { view } : view.LogicalChildren.Where(c => !(c is VisualElement v) || v.IsVisible).ToList();
            return shown.Count > 0 && shown.All(c => c is Image image && image.Source is FileImageSource)
                ? string.Join(" ", shown.Select(c => IconName(((FileImageSource)((Image)c).Source).File)))
                : null;
        }

        private static string FileOf(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? System.IO.Path.GetFileName(uri.AbsolutePath) : null;

        /// <summary>
        /// What a tappable picture without text shows, such as a poster: its item's title or name.
        /// </summary>
        private static string PictureName(object item)
        {
            foreach (var source in new[] { item, item?.GetType().GetProperty("Model")?.GetValue(item), item?.GetType().GetProperty("Movie")?.GetValue(item) })
            {
                foreach (var name in new[] { "Title", "Name", "MovieTitle" })
                {
                    if (source?.GetType().GetProperty(name)?.GetValue(source) is string text && !string.IsNullOrWhiteSpace(text))
                        return text;
                }
            }
            // A picture with no title shows as its file, e.g. a gallery picture.
            return item?.GetType().GetProperty("Url")?.GetValue(item) is string url ? FileOf(url) : null;
        }

        /// <summary>
        /// The screen as lines: the title, then labels, fields, buttons, list rows and a web page's
        /// text; a snackbar (~~) and an open dialog (!!) last. Another app's screen (an activity the
        /// app started, such as its video player) shows instead while it covers the app.
        /// </summary>
        public List<string> Read()
        {
            var lines = new List<string>();
            var activity = TopActivity;
            if (activity != null && !(activity is FormsAppCompatActivity))
                return new List<string> { $"== {activity.GetType().Name} ==", activity.Intent?.Data?.ToString() };

            var page = CurrentPage;
            if (page == null)
                return lines;

            lines.Add($"== {page.Title ?? page.GetType().Name} ==");
            foreach (var element in Elements(page).Skip(1))
            {
                switch (element)
                {
                    case Label label when !string.IsNullOrWhiteSpace(TextOf(label)):
                        lines.Add(TextOf(label).Trim());
                        break;
                    case Button button when !string.IsNullOrWhiteSpace(TextOf(button)):
                        lines.Add($"[{TextOf(button).Trim()}]");
                        break;
                    case Entry entry:
                        lines.Add($"<{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}>");
                        break;
                    case Editor editor:
                        lines.Add($"<{editor.Placeholder}: {editor.Text}>");
                        break;
                    case Xamarin.Forms.Maps.Map map:
                        lines.AddRange(map.Pins.Select(pin => FormattableString.Invariant($"(pin {pin.Label} {pin.Position.Latitude}, {pin.Position.Longitude})")));
                        break;
                    case View picture when TextOf(picture) != null && lines.Last() != $"[{TextOf(picture).Trim()}]":
                        lines.Add($"[{TextOf(picture).Trim()}]");
                        break;
                    case Switch toggle:
                        lines.Add($"({(toggle.IsToggled ? "on" : "off")})");
                        break;
                    case ScrollView scroll when BaseTools.XamarinForms.UI.Extensions.ScrollViewExtension.GetScrolledToEndCommand(scroll) != null:
                        // A list that shows more as it is scrolled to its end is scrolled on by a screen, as when it is read through.
                        ((IScrollViewController)scroll).SetScrolledPosition(scroll.ScrollX, scroll.ScrollY + Device.Info.ScaledScreenSize.Height);
                        break;
                    case ListView list when !list.IsGroupingEnabled:
                        // The rows on the screen appear, as when the list is scrolled through.
                        foreach (var cell in list.TemplatedItems.Take(50).ToList())
                            ((IListViewController)list).SendCellAppearing(cell);
                        break;
                    case WebView web when WebViews.PageOf(web) != null:
                        lines.AddRange(WebViews.PageOf(web).Lines);
                        break;
                }
            }

            lock (AndroidDevice.StartedActivities)
            {
                // What the app handed to the device since the last look: a share sheet, a mail or wallet app.
                foreach (var intent in AndroidDevice.StartedActivities.Skip(_startedShown).Where(i => i.ComponentType == null))
                {
                    var target = intent.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent ?? intent;
                    var to = target.GetStringArrayExtra(Android.Content.Intent.ExtraEmail);
                    var extras = new[] { to == null ? null : string.Join(", ", to), target.GetStringExtra(Android.Content.Intent.ExtraSubject), target.GetStringExtra(Android.Content.Intent.ExtraText) };
                    lines.Add($">> {target.Action} {target.Data?.ToString() ?? target.Type} {string.Join(" | ", extras.Where(e => !string.IsNullOrEmpty(e)))}".Trim());
                }
                _startedShown = AndroidDevice.StartedActivities.Count;
            }

            var tabs = Tabs;
            if (tabs != null)
            {
                // The tab bar marks the account tab with a dot (here *) while the app shows its indicator.
                var marked = App.GetMyAccountIndicator(tabs) ? tabs.Children[App.UserAccountTabIndex] : null;
                lines.Add("tabs: " + string.Join(" ", tabs.Children.Select(t => (t == page ? $"({TabName(t)})" : TabName(t)) + (t == marked ? "*" : string.Empty))));
            }

            var snackbar = (BaseTools.Core.DI.ServiceFactory.Instance?.Resolve<Services.ISnackbarService>() as Services.DroidSnackbarService)?.CurrentText;
            if (snackbar != null)
                lines.Add($"~~ {snackbar}");

            foreach (var dialog in Dialogs?.OpenDialogs ?? new List<OpenDialog>())
            {
                lines.Add($"!! {dialog.Title} {dialog.Message} {string.Join(" ", dialog.Buttons.Select(b => $"[{b}]"))}".Trim());
            }

            lock (AndroidDevice.Notifications)
                lines.AddRange(AndroidDevice.Notifications.Select(n => $"** [{n.Title}] {n.Text}".Trim()));
            return lines;
        }

        public static Android.App.Activity TopActivity
        {
            get
            {
                lock (AndroidDevice.Activities)
                    return AndroidDevice.Activities.LastOrDefault();
            }
        }

        public Element Find(string text)
        {
            return FindAll(text).FirstOrDefault();
        }

        /// <summary>
        /// The elements showing the text exactly, then those showing it within a longer text.
        /// </summary>
        public IEnumerable<Element> FindAll(string text)
        {
            var elements = Elements().ToList();
            return elements.Where(e => string.Equals(Spaced(TextOf(e))?.Trim(), text, StringComparison.OrdinalIgnoreCase))
                .Concat(elements.Where(e => Spaced(TextOf(e))?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// The text as typed: the no-break spaces of formatted times and prices as plain spaces.
        /// </summary>
        private static string Spaced(string text) => text?.Replace('\u202F', ' ').Replace('\u00A0', ' ');

        /// <summary>
        /// A view in a grid cell without a tap of its own lets the tap through to a tappable view
        /// beneath it in the same cell.
        /// </summary>
        private static View TappableBeneath(View view)
        {
            // A layout on top covers what lies beneath it (a swipeable row's hidden actions).
            if (!(view.Parent is Grid grid) || view is Layout)
                return null;
            return grid.Children.TakeWhile(c => c != view).Reverse().FirstOrDefault(c => c.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && Grid.GetRow(c) <= Grid.GetRow(view) && Grid.GetRow(view) < Grid.GetRow(c) + Grid.GetRowSpan(c)
                && Grid.GetColumn(c) <= Grid.GetColumn(view) && Grid.GetColumn(view) < Grid.GetColumn(c) + Grid.GetColumnSpan(c));
        }

        /// <summary>
        /// Taps the element showing the text: a button, or the nearest tappable element around it,
        /// or the list row that holds it.
        /// </summary>
        public bool Tap(string text)
        {
            var dialog = Dialogs?.OpenDialogs.LastOrDefault();
            if (dialog != null && dialog.Buttons.Contains(text, StringComparer.OrdinalIgnoreCase))
            {
                dialog.Press(dialog.Buttons.First(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase)));
                return true;
            }

            (string Title, string Text, Action Open) notification;
            lock (AndroidDevice.Notifications)
            {
                notification = AndroidDevice.Notifications.LastOrDefault(n => string.Equals(n.Title, text, StringComparison.OrdinalIgnoreCase));
                AndroidDevice.Notifications.Remove(notification);
            }
            if (notification.Open != null)
            {
                notification.Open();
                return true;
            }

            var tab = Tabs?.Children.FirstOrDefault(t => string.Equals(TabName(t), text, StringComparison.OrdinalIgnoreCase));
            if (tab != null)
            {
                // A tab whose content opens modally opens it on touch, as the tab bar renderer does.
                if (tab is Elvinia.Tickets.Views.Navigation.ITabBarModalContainerPage modalTab)
                    modalTab.ShowModalPage();
                else
                    Tabs.CurrentPage = tab;
                return true;
            }

            var web = Elements().OfType<WebView>().FirstOrDefault(w => WebViews.PageOf(w)?.Links.ContainsKey(text) == true);
            if (web != null)
                return WebViews.Follow(web, text);

            var element = Find(text);
            if (element == null)
                return false;

            // A link inside a text: the span showing the text, with its own tap.
            var spanTap = (element as Label)?.FormattedText?.Spans.Where(span => Matches(Spaced(span.Text), text))
                .SelectMany(span => span.GestureRecognizers.OfType<TapGestureRecognizer>()).FirstOrDefault();
            if (spanTap?.Command != null)
            {
                spanTap.Command.Execute(spanTap.CommandParameter);
                return true;
            }

            // A title without a tappable part of its own: the field under it is tapped; else the
            // next element showing the text that takes a tap.
            var elements = Elements().ToList();
            return TapAt(element) || element is Label
                && TapAt(elements.Skip(elements.IndexOf(element)).OfType<InputView>().FirstOrDefault())
                || FindAll(text).Skip(1).Any(TapAt);
        }

        /// <summary>
        /// Taps an element of the screen: it, or the nearest tappable element around it.
        /// </summary>
        public bool Tap(Element element) => TapAt(element);

        private static bool TapAt(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is Button button)
                {
                    button.SendClicked();
                    return true;
                }

                if (current is ImageButton imageButton)
                {
                    ((IButtonController)imageButton).SendClicked();
                    return true;
                }

                if (current is View view)
                {
                    view = view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? view : TappableBeneath(view) ?? view;
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                            ?.Invoke(tap, new object[] { view });
                        return true;
                    }
                }

                if (current is Cell cell && cell.Parent is ListView list)
                {
                    var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    var group = items.FindIndex(g => list.IsGroupingEnabled && g is IEnumerable rows && rows.Cast<object>().Contains(cell.BindingContext));
                    if (group >= 0)
                        list.NotifyRowTapped(group, ((IEnumerable)items[group]).Cast<object>().ToList().IndexOf(cell.BindingContext), cell);
                    else
                        list.NotifyRowTapped(items.IndexOf(cell.BindingContext), cell);
                    return true;
                }

                var command = current.GetType().GetProperty("Command")?.GetValue(current) as System.Windows.Input.ICommand;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(current.GetType().GetProperty("CommandParameter")?.GetValue(current));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Types into the field whose placeholder, or the label just before it, shows the name.
        /// </summary>
        public bool Type(string field, string value)
        {
            var elements = Elements().ToList();
            InputView input = elements.OfType<Entry>().FirstOrDefault(e => Matches(e.Placeholder, field))
                ?? (InputView)elements.OfType<Editor>().FirstOrDefault(e => Matches(e.Placeholder, field));
            if (input == null)
            {
                var label = elements.FindIndex(e => e is Label && Matches(TextOf(e), field));
                // The label names the field after it, or else one drawn over the field before it.
                input = label < 0 ? null : elements.Skip(label).OfType<InputView>().FirstOrDefault() ?? elements.Take(label).OfType<InputView>().LastOrDefault();
            }
            if (input == null)
                return false;

            input.Text = value;
            return true;
        }

        private static bool Matches(string shown, string name)
        {
            return shown != null && shown.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Swipes right to left across the first view that follows a finger, or else moves the
        /// first picture carousel on to its next picture.
        /// </summary>
        public bool Swipe()
        {
            var panned = Elements().OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any());
            if (panned != null)
            {
                IPanGestureController pan = panned.GestureRecognizers.OfType<PanGestureRecognizer>().First();
                pan.SendPanStarted(panned, 1);
                pan.SendPan(panned, -200, 0, 1);
                pan.SendPanCompleted(panned, 1);
                return true;
            }

            var carousel = Elements().OfType<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>()
                .FirstOrDefault(c => c.Position + 1 < (c.ItemsSource?.Cast<object>().Count() ?? 0));
            if (carousel == null)
                return false;
            carousel.Position++;
            return true;
        }

        /// <summary>
        /// Another app, such as the browser, opens the link; false when the app takes no such link.
        /// </summary>
        public bool OpenLink(string url)
        {
            return AndroidDevice.SendFromAnotherApp(new Android.Content.Intent(Android.Content.Intent.ActionView)
                .SetData(Android.Net.Uri.Parse(url)).AddCategory(Android.Content.Intent.CategoryBrowsable));
        }

        /// <summary>
        /// The backend sends a notification of the type about the subject to this phone's push token,
        /// and the push service delivers the push; its title, or null when the backend knows no such
        /// device.
        /// </summary>
        public string Push(string type, string subject)
        {
            var body = System.Text.Json.JsonSerializer.Serialize(new { token = CrossPushNotification.Current.Token, type, subject });
            var address = Environment.GetEnvironmentVariable("ELVINIA_API_ADDRESS") + "pushes/send";
            using var response = Http.PostAsync(address, new System.Net.Http.StringContent(body, System.Text.Encoding.UTF8, "application/json")).Result;
            if (!response.IsSuccessStatusCode)
                return null;
            var push = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(response.Content.ReadAsStringAsync().Result);
            CrossPushNotification.Current.ReceiveNotification(push.ToDictionary(p => p.Key, p => (object)p.Value));
            return push["title"];
        }

        public void Back()
        {
            var activity = TopActivity;
            if (activity != null && !(activity is FormsAppCompatActivity))
            {
                activity.Finish();
                return;
            }

            var page = CurrentPage;
            if (page == null)
                return;

            if (!page.SendBackButtonPressed())
            {
                if (page.Navigation.ModalStack.Contains(page))
                    page.Navigation.PopModalAsync();
                else if (page.Navigation.NavigationStack.Count > 1)
                    page.Navigation.PopAsync();
                else if (page.Parent is NavigationPage root && root.Navigation.ModalStack.Contains(root))
                    root.Navigation.PopModalAsync();
            }
        }
    }
}
