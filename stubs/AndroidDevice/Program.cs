// The start: `dotnet run --project stubs/AndroidDevice` plays an Android phone with the app on it.
// It launches the app, shows the screen as text and reads commands from standard input (typed by
// a person or piped from a script; the end of the input switches the phone off).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AndroidDevice
{
    public static class Program
    {
        private const string Help = @"Commands (a control is its [number] or its label; quote labels with spaces):
  tap <control>                 tap a button, image button, toolbar item, tap gesture, tab, list item, pin, switch
  type <control> <text>         type into an entry or editor (its text becomes <text>)
  pick <control> <item>         choose a picker's item (its text or number)
  set <control> <value>         slider: number; switch/check box: on|off; date: yyyy-mm-dd;
                                carousel: position; map: <latitude> <longitude> [radius km]
  select <item>                 select a list item (as a finger does)
  swipe <item> <swipe item>     use a list item's swipe item; carousel: next|previous|<n>
  scroll <list> up|down         scroll a list to its top or its end
  tab <title|n>                 switch tab
  back                          the back key (closes a dialog or popup, goes back, leaves the app)
  refresh [<control>]           pull to refresh
  answer <text>                 answer the dialog on top (while one waits, any line that is not
                                one of the phone's own commands below answers it)
  location <lat> <lon> | location off       where the phone is
  permission location allow|deny            the location permission, as set in the system settings
  camera on|off                 whether the phone has a camera
  notifications                 the push notifications received
  open [<n>]                    tap a received push notification (the newest by default)
  wait [<text>]                 wait until the app is idle, or until the screen shows <text>
  screen                        show the screen again
  help                          this list
  launch                        launch the app again (after it was left with back)
  quit                          switch the phone off";

        private static readonly HashSet<string> DeviceCommands = new HashSet<string>
        {
            "quit", "exit", "help", "screen", "s", "back", "location", "permission", "camera", "notifications", "open", "wait", "launch",
        };

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            var echo = Console.IsInputRedirected;
            Phone phone;
            try
            {
                phone = Phone.Start(line => Console.WriteLine(line));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app could not be launched: " + e);
                return 1;
            }

            using (phone)
            {
                Console.WriteLine("alvaza is running on the phone. Type 'help' for the commands.");
                Console.WriteLine(phone.ScreenText);
                while (true)
                {
                    Console.Write(phone.Dialog != null ? "answer> " : "> ");
                    var line = Console.ReadLine();
                    if (line == null)
                    {
                        Console.WriteLine();
                        break;
                    }
                    if (echo)
                        Console.WriteLine(line);

                    try
                    {
                        if (!Run(phone, line))
                            break;
                    }
                    catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is TimeoutException)
                    {
                        Console.WriteLine("?? " + e.Message);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs one line; false to quit.
        /// </summary>
        private static bool Run(Phone phone, string line)
        {
            var dialog = phone.Dialog;
            var words = Split(line);
            var command = words.Count > 0 ? words[0].ToLowerInvariant() : string.Empty;

            if (dialog != null)
            {
                // While a dialog waits, a line is its answer, unless it is one of the phone's own
                // commands (and not one of the dialog's buttons). A prompt takes any line.
                var isChoice = dialog.Choices.Any(choice => string.Equals(choice, line.Trim(), StringComparison.OrdinalIgnoreCase));
                if (command == "answer")
                {
                    phone.Answer(Rest(line, 1));
                    Console.WriteLine(phone.ScreenText);
                    return true;
                }
                if (dialog.Kind == DialogKind.Prompt || isChoice || !DeviceCommands.Contains(command))
                {
                    phone.Answer(line.Trim());
                    Console.WriteLine(phone.ScreenText);
                    return true;
                }
            }

            switch (command)
            {
                case "":
                    return true;
                case "quit":
                case "exit":
                    return false;
                case "help":
                    Console.WriteLine(Help);
                    return true;
                case "screen":
                case "s":
                    break;
                case "tap":
                    phone.Tap(Arg(words, 1, "the control to tap"));
                    break;
                case "type":
                    phone.Type(Arg(words, 1, "the entry"), Unquote(Rest(line, 2)));
                    break;
                case "pick":
                    phone.Pick(Arg(words, 1, "the picker"), Unquote(Rest(line, 2)));
                    break;
                case "set":
                    phone.Set(Arg(words, 1, "the control"), Unquote(Rest(line, 2)));
                    break;
                case "select":
                    phone.Select(Arg(words, 1, "the item"));
                    break;
                case "swipe":
                    phone.Swipe(Arg(words, 1, "the item"), words.Count > 2 ? Unquote(Rest(line, 2)) : null);
                    break;
                case "scroll":
                    phone.Scroll(Arg(words, 1, "the list"), words.Count > 2 ? words[2] : "down");
                    break;
                case "tab":
                    phone.SwitchTab(Unquote(Rest(line, 1)));
                    break;
                case "back":
                    phone.Back();
                    break;
                case "launch":
                    phone.Launch();
                    break;
                case "refresh":
                    phone.Refresh(words.Count > 1 ? words[1] : null);
                    break;
                case "answer":
                    phone.Answer(Rest(line, 1));
                    break;
                case "location":
                    if (words.Count == 2 && words[1].ToLowerInvariant() == "off")
                        phone.ClearLocation();
                    else
                        phone.SetLocation(Number(Arg(words, 1, "the latitude")), Number(Arg(words, 2, "the longitude")));
                    return true;
                case "permission":
                    if (Arg(words, 1, "the permission").ToLowerInvariant() != "location")
                        throw new ArgumentException("The phone knows the location permission.");
                    var answer = Arg(words, 2, "allow or deny").ToLowerInvariant();
                    if (answer != "allow" && answer != "deny")
                        throw new ArgumentException("Say allow or deny.");
                    phone.SetLocationPermission(answer == "allow");
                    return true;
                case "camera":
                    Xamarin.Essentials.EssentialsDevice.IsCaptureSupported = Arg(words, 1, "on or off").ToLowerInvariant() == "on";
                    Console.WriteLine("-- the phone " + (Xamarin.Essentials.EssentialsDevice.IsCaptureSupported ? "has" : "has no") + " camera");
                    return true;
                case "notifications":
                    var notifications = phone.Notifications;
                    if (notifications.Count == 0)
                        Console.WriteLine("-- no push notification received");
                    for (var i = 0; i < notifications.Count; i++)
                        Console.WriteLine($"  ({i + 1}) " + string.Join(", ", notifications[i].Select(pair => $"{pair.Key}={pair.Value}")));
                    return true;
                case "open":
                    phone.OpenNotification(words.Count > 1 ? (int)Number(words[1]) : 0);
                    break;
                case "wait":
                    if (words.Count > 1)
                        phone.WaitFor(Unquote(Rest(line, 1)));
                    else if (!phone.WaitUntilIdle())
                        Console.WriteLine("-- the app is still busy");
                    break;
                default:
                    throw new ArgumentException($"Unknown command '{command}'. Type 'help' for the commands.");
            }
            Console.WriteLine(phone.ScreenText);
            return true;
        }

        private static string Arg(IReadOnlyList<string> words, int index, string what)
        {
            if (words.Count <= index)
                throw new ArgumentException($"Say {what}.");
            return words[index];
        }

        private static double Number(string text)
        {
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                throw new ArgumentException($"'{text}' is not a number.");
            return number;
        }

        /// <summary>
        /// Words separated by spaces; "quoted words" are one word.
        /// </summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            var any = false;
            foreach (var c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                        words.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                    any = true;
                }
            }
            if (any)
                words.Add(current.ToString());
            return words;
        }

        /// <summary>
        /// The line after its first n words, as typed.
        /// </summary>
        private static string Rest(string line, int skip)
        {
            var i = 0;
            for (var word = 0; word < skip; word++)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i]))
                    i++;
                var quoted = false;
                while (i < line.Length && (quoted || !char.IsWhiteSpace(line[i])))
                {
                    if (line[i] == '"')
                        quoted = !quoted;
                    i++;
                }
            }
            return line.Substring(Math.Min(i, line.Length)).Trim();
        }

        private static string Unquote(string text)
        {
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
