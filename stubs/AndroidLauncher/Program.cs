// The stand-in phone's screen and touch (no Android counterpart): starts the app installed next to
// it (MobileDiagnosticApp.Droid) as a tap on its icon does, prints the page the app shows (type,
// title, the texts of its labels, buttons and entries), then the popup over it, and again whenever
// that changes, and takes a person's taps from stdin. Headless, nothing renders a Shell, so this builds the page of the
// Shell's current content as the Shell renderer would.
//
//   dotnet run --project stubs/AndroidLauncher [-- --seconds N]
//
// Commands: tap <text> | type <placeholder>=<text> | go <route> | back | show | quit. Without
// --seconds it runs until stdin closes (then until the screen stays still for 3 s) or "quit".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Android.StandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var seconds = args.Length == 2 && args[0] == "--seconds" ? double.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : (double?)null;
            if (args.Length > 0 && seconds == null)
            {
                Console.Error.WriteLine("usage: AndroidLauncher [--seconds N]");
                return 2;
            }

            Assembly.Load("Auth"); // the sign-in stand-in, found by DependencyService
            var activity = Launcher.Start(Assembly.Load("MobileDiagnosticApp.Droid"));

            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();
            var quit = false;
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit = true; };

            var deadline = seconds.HasValue ? DateTime.UtcNow.AddSeconds(seconds.Value) : DateTime.MaxValue;
            var screen = new Screen();
            var lastChange = DateTime.UtcNow;
            while (!quit && DateTime.UtcNow < deadline)
            {
                if (screen.Refresh())
                    lastChange = DateTime.UtcNow;
                if (commands.TryTake(out var command, 200))
                    quit = !screen.Run(command.Trim());
                else if (commands.IsCompleted)
                {
                    // No one at the keyboard: stay until the time is up, else until the screen stays still.
                    if (seconds == null && DateTime.UtcNow - lastChange > TimeSpan.FromSeconds(3))
                        break;
                    Thread.Sleep(200);
                }
            }

            Launcher.Finish(activity);
            return 0;
        }
    }

    /// <summary>What the phone's screen shows: the page on top, as text.</summary>
    sealed class Screen
    {
        string _shown;
        Page _page;
        Rg.Plugins.Popup.Pages.PopupPage _popup;
        readonly Dictionary<ShellContent, Exception> _failed = new Dictionary<ShellContent, Exception>();

        /// <summary>Prints the page on top if it or its texts changed since the last call; true if so.</summary>
        public bool Refresh()
        {
            string text;
            try
            {
                var page = Top();
                if (page != _page)
                {
                    // A page comes on screen: the renderer's part, as the page is attached to the window.
                    _page?.SendDisappearing();
                    _page = page;
                    _page?.SendAppearing();
                }
                // A popup sits in its own layer over the page, which is not told that it comes or goes.
                _popup = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
                text = Describe(page) + (_popup == null ? "" : Describe(_popup));
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NullReferenceException)
            {
                // The app changed its pages while they were read: read again next time.
                return false;
            }
            if (text == _shown)
                return false;
            _shown = text;
            Console.Write(text);
            return true;
        }

        /// <summary>Runs one command; false when it ends the session.</summary>
        public bool Run(string command)
        {
            var verb = command.Split(' ')[0];
            var arg = command.Length > verb.Length ? command.Substring(verb.Length + 1).Trim() : "";
            try
            {
                switch (verb)
                {
                    case "quit":
                        return false;
                    case "show":
                        _shown = null;
                        return true;
                    case "tap":
                        if (!Tap(arg))
                            Console.WriteLine("[screen] nothing to tap named \"" + arg + "\"");
                        return true;
                    case "type":
                        var parts = arg.Split('=', 2);
                        var entry = Views(Touched).OfType<Entry>().FirstOrDefault(e => Same(e.Placeholder, parts[0].Trim()));
                        if (entry == null || parts.Length < 2)
                            Console.WriteLine("[screen] no entry \"" + parts[0] + "\"");
                        else
                            entry.Text = parts[1].Trim();
                        return true;
                    case "go":
                        if (Shell.Current == null)
                            Console.WriteLine("[screen] the app shows no Shell");
                        Report(Shell.Current?.GoToAsync(arg));
                        return true;
                    case "back":
                        Back();
                        return true;
                    default:
                        Console.WriteLine("[screen] commands: tap <text> | type <placeholder>=<text> | go <route> | back | show | quit");
                        return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[screen] " + verb + " failed: " + ex.Message);
                return true;
            }
        }

        /// <summary>What a touch reaches: the popup on top, else the page.</summary>
        Page Touched => (Page)_popup ?? _page;

        /// <summary>The page on top, under any popup: the last modal, else the main page, down to the page it shows.</summary>
        Page Top()
        {
            var main = Application.Current?.MainPage;
            return Shown(main?.Navigation.ModalStack.LastOrDefault() ?? main);
        }

        Page Shown(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section == null)
                        return shell;
                    if (section.Stack.Count > 1)
                        return Shown(section.Stack.Last());
                    var content = section.CurrentItem;
                    if (content == null || _failed.ContainsKey(content))
                        return shell;
                    try
                    {
                        return Shown(((IShellContentController)content).GetOrCreateContent());
                    }
                    catch (Exception ex)
                    {
                        // Not built again: the Shell is shown, with the error.
                        _failed[content] = ex;
                        return shell;
                    }
                case NavigationPage navigation:
                    return Shown(navigation.CurrentPage);
                case TabbedPage tabs:
                    return Shown(tabs.CurrentPage);
                case CarouselPage carousel:
                    return Shown(carousel.CurrentPage);
                case FlyoutPage flyout:
                    return Shown(flyout.Detail);
                default:
                    return page;
            }
        }

        string Describe(Page page)
        {
            var sb = new StringBuilder();
            sb.Append("[screen] ").Append(page == null ? "(none)" : page.GetType().Name);
            if (!string.IsNullOrEmpty(page?.Title))
                sb.Append(" \"").Append(page.Title).Append('"');
            sb.AppendLine();
            if (page == null)
                return sb.ToString();
            if (page is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is ShellContent content && _failed.TryGetValue(content, out var error))
                sb.AppendLine("  error   " + content.Title + " page failed: " + error);
            foreach (var item in page.ToolbarItems)
                sb.AppendLine("  toolbar [" + item.Text + "]");
            foreach (var view in Views(page))
            {
                switch (view)
                {
                    case Label label:
                        var text = label.Text ?? label.FormattedText?.ToString();
                        if (!string.IsNullOrWhiteSpace(text))
                            sb.AppendLine("  label   " + text.Replace("\n", " / "));
                        break;
                    case Button button:
                        sb.AppendLine("  button  [" + button.Text + "]");
                        break;
                    case Entry entry:
                        sb.AppendLine("  entry   " + entry.Placeholder + "=" + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text));
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>The page's visible views, in order.</summary>
        static IEnumerable<Element> Views(Element element)
        {
            if (element == null)
                yield break;
            foreach (var child in element.LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var inner in Views(child))
                    yield return inner;
            }
            // A list's rows, as its renderer makes them for the items.
            if (element is ListView list)
                foreach (var cell in list.TemplatedItems)
                    foreach (var inner in Views(cell))
                        yield return inner;
        }

        /// <summary>A navigation that fails later says so.</summary>
        static void Report(System.Threading.Tasks.Task navigation) =>
            navigation?.ContinueWith(t => Console.WriteLine("[screen] failed: " + t.Exception.GetBaseException().Message), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);

        /// <summary>A tap on the button, toolbar item, tappable view or flyout entry that shows the text.</summary>
        bool Tap(string text)
        {
            var page = Touched;
            var item = page?.ToolbarItems.FirstOrDefault(t => Same(t.Text, text));
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return true;
            }
            var views = Views(page).ToList();
            var button = views.OfType<Button>().FirstOrDefault(b => b.IsEnabled && Same(b.Text, text));
            if (button != null)
            {
                ((IButtonController)button).SendClicked();
                return true;
            }
            // A label (or an image's neighbour) inside a view with a tap gesture, or inside a list's
            // row: the nearest such view or row.
            foreach (var label in views.OfType<Label>().Where(l => Same(l.Text ?? l.FormattedText?.ToString(), text)))
            {
                for (Element e = label; e != null && e != page; e = e.Parent)
                {
                    if (e is Cell cell && cell.Parent is ListView list)
                    {
                        list.NotifyRowTapped(list.TemplatedItems.IndexOf(cell), cell);
                        return true;
                    }
                    var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped((View)e);
                        return true;
                    }
                }
            }
            // The Shell's flyout, opened for the tap: one of its entries or menu items by its title.
            var flyout = _popup == null ? (Application.Current.MainPage as Shell)?.Items.FirstOrDefault(i => i.FlyoutItemIsVisible && Same(i.Title, text)) : null;
            if (flyout == null)
                return false;
            if (flyout.GetType().GetProperty("MenuItem")?.GetValue(flyout) is MenuItem menu)
                ((IMenuItemController)menu).Activate();
            else
                Shell.Current.CurrentItem = flyout;
            return true;
        }

        /// <summary>The back key: closes the popup on top, else the modal on top, else goes back a page.</summary>
        void Back()
        {
            var main = Application.Current.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                Report(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync());
            else if (modal != null)
                Report(main.Navigation.PopModalAsync());
            else if (_page?.Navigation.NavigationStack.Count > 1)
                Report(_page.Navigation.PopAsync());
            else
                Console.WriteLine("[screen] nothing to go back to");
        }
    }
}
