// The example plays the phone: it launches the app's MainActivity on the device stand-in, shows
// the current screen as text and takes typed lines. Start the API stand-in first (see README).
using System;
using Android.StandIn;

namespace Elvinia.Tickets.Example
{
    public static class Program
    {
        private const string Help = "tap <text> | type <field> = <text> | swipe | back | link <url> | push <type> [<subject>] | show | quit";

        public static int Main(string[] args)
        {
            // The API address comes from the first command-line argument if there is one, else
            // from the variable already set, else from the local default, and it is written back
            // to the environment before MainActivity is launched.
            Environment.SetEnvironmentVariable("ELVINIA_API_ADDRESS",
                args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ELVINIA_API_ADDRESS") ?? "http://127.0.0.1:5080/");

            // The phone has a mail app, a wallet app that opens passes and a maps app.
            AndroidDevice.InstalledActivities.Add(new Android.Content.PM.ResolveInfo(Android.Content.Intent.ActionSendto, "mailto"));
            AndroidDevice.InstalledActivities.Add(new Android.Content.PM.ResolveInfo(Android.Content.Intent.ActionView, "geo"));
            AndroidDevice.InstalledActivities.Add(new Android.Content.PM.ResolveInfo(Android.Content.Intent.ActionView, mimeType: "application/vnd.apple.pkpass"));
            // This makes the console thread the main thread before the launch, so Launch does not
            // prepare one of its own.
            MainThread.Prepare();
            AndroidDevice.Launch<MainActivity>();

            var phone = new Phone();
            phone.Pump(3000);
            Show(phone);
            Console.WriteLine(Help);

            string line;
            // ReadLine gives null at the end of input, and then the loop ends with exit code 0,
            // the same as quit.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // The first space splits the verb from the rest. For example, "tap Buy now" gives
                // verb "tap" and rest "Buy now", while a line with no space, such as "swipe",
                // gives rest "".
                var space = line.IndexOf(' ');
                var verb = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

                // Verbs match in any case, but the rest keeps its case for the texts and fields it
                // names.
                switch (verb.ToLowerInvariant())
                {
                    case "quit":
                        return 0;
                    case "tap":
                        if (!phone.Tap(rest))
                            Console.WriteLine($"nothing shows \"{rest}\"");
                        break;
                    case "type":
                        // With a count of 2, only the first '=' splits. "type Note = a=b" gives
                        // field "Note" and text "a=b". Without an '=', parts holds only the rest,
                        // and that is what the message prints.
                        var parts = rest.Split(new[] { '=' }, 2);
                        if (parts.Length < 2 || !phone.Type(parts[0].Trim(), parts[1].Trim()))
                            Console.WriteLine($"no field \"{parts[0].Trim()}\"");
                        break;
                    case "swipe":
                        if (!phone.Swipe())
                            Console.WriteLine("nothing to swipe");
                        break;
                    case "back":
                        phone.Back();
                        break;
                    case "link":
                        if (!phone.OpenLink(rest))
                            Console.WriteLine($"the app takes no link \"{rest}\"");
                        break;
                    case "push":
                        // The first word is the push type and the remainder, if any, is the
                        // subject. An empty rest gives no parts, and Push returning null means the
                        // backend sent nothing.
                        var push = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                        if (push.Length == 0 || phone.Push(push[0], push.Length > 1 ? push[1] : null) == null)
                            Console.WriteLine("the backend sent no push to this phone");
                        break;
                    // Show does nothing itself and falls through to the pump and redraw that
                    // follow the switch.
                    case "show":
                        break;
                    // An unknown verb, including the empty one from a blank line, prints the help
                    // and skips the pump and redraw.
                    default:
                        Console.WriteLine(Help);
                        continue;
                }

                // Every handled command except quit pumps and redraws, even one whose action
                // failed.
                phone.Pump(1500);
                Show(phone);
            }
            return 0;
        }

        /// <summary>
        /// A blank line comes first, then each text that Read gives, one per line.
        /// </summary>
        private static void Show(Phone phone)
        {
            Console.WriteLine();
            foreach (var text in phone.Read())
                Console.WriteLine(text);
        }
    }
}
