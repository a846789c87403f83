// Stand-in for the phone's screen, keyboard and the user's finger: shows the top of the app as text and acts on it.
// Commands, one a line:
//   tap NAME|TEXT    tap the visible element with that x:Name or text (exact match first, then case-insensitive
//                    part; TEXT#2 is the second match); a button of an open alert; "tap background" taps around a popup
//   type NAME TEXT   type TEXT (may be empty) into the Entry/Editor/SearchBar with that x:Name or placeholder
//   enter NAME       the keyboard's Go key in that Entry/Editor/SearchBar
//   row LIST N       tap row N (from 0) of the ListView/CollectionView/CarouselView/BindableLayout named LIST
//   back             the hardware back key
//   wait SECONDS     let SECONDS pass on the device clock; due timers fire in time order
//   show             print the screen again
//   quit             end the run
// While a prompt is open, "type ANY TEXT" fills it; "back" dismisses an open alert.
// After each command the app settles (main thread idle, no HTTP request in flight, no timer due), then the screen
// is printed: "== title ==" ("== popup title ==" for a popup), then every visible element in layout order: label
// text, [button], [image button], "image: url" for a picture from the web, {name: text} or {name: (placeholder)} for inputs, "web view: url", "(busy)",
// "list NAME:" (with "(scrolled to N)" once the app scrolled a ListView) followed by " N. texts | of | the row"; "* " marks what can be tapped. Then open alerts
// ("ALERT title: message [accept] [cancel]"), native messages ("TOAST text") and what other apps were asked to
// open ("OPENED tel:123"). A page that shows up and goes away during a command is printed too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    /// <summary>
    /// Drives a Xamarin.Forms app as text for a test run, acting as the phone's screen, keyboard
    /// and finger. Start builds the app on the main thread through Phone.Invoke, and Execute parses
    /// one command and runs it there through Do. Finish then calls Settle, which polls Phone's
    /// activity, busy flags and open HTTP requests until the app has been quiet for 300 ms or 20 s
    /// have passed, and prints a new top page once the main thread has been idle for 100 ms. Last,
    /// it renders the screen, skipping it when unchanged, and adds native messages and opened apps
    /// taken from Phone and DeviceState. Walk is the one tree traversal behind printing, finding
    /// tap and type targets, and Sweep. List rows are built from ItemTemplates once per item and
    /// cached in weak tables, so later taps reach the same view and its state. Open dialogs sit in
    /// Phone.Dialogs and are answered by Answer, Back and Close. A crash seen on the phone throws
    /// CrashException carrying the output so far, and Run prints it and exits with code 1.
    /// </summary>
    public class Screen
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300), Brief = TimeSpan.FromMilliseconds(100), Cap = TimeSpan.FromSeconds(20);
        readonly Func<Application> createApp;
        readonly Action back;
        readonly ConditionalWeakTable<Element, Dictionary<object, Element>> rows = new ConditionalWeakTable<Element, Dictionary<object, Element>>();
        readonly ConditionalWeakTable<Element, object[]> rowOf = new ConditionalWeakTable<Element, object[]>();
        readonly ConditionalWeakTable<ScrollView, object> hooked = new ConditionalWeakTable<ScrollView, object>();
        readonly ConditionalWeakTable<ListView, object> scrolled = new ConditionalWeakTable<ListView, object>();
        readonly Dictionary<PromptArguments, string> promptText = new Dictionary<PromptArguments, string>();
        Page top;
        string printed; // the screen last printed during the current command
        int openedSeen;
        bool closed;

        class Target { public Element E; public string Name, Text; public bool Input; }

        class CrashException : Exception
        {
            public CrashException(string printed, Exception crash) : base(printed + "CRASH: " + crash, crash) { }
        }

        // createApp runs on the main thread, as LoadApplication would; back is the head's handling of the back key.
        public Screen(Func<Application> createApp, Action back)
        {
            this.createApp = createApp;
            this.back = back;
        }

        public string Start()
        {
            Phone.Init();
            Phone.Reset();
            lock (DeviceState.Opened) openedSeen = DeviceState.Opened.Count;
            closed = false;
            top = null;
            printed = null;
            var sb = new StringBuilder();
            Phone.Invoke(() => { var app = createApp(); Phone.NewWindowOnMainPage(app); app.SendStart(); return 0; }, true);
            return Finish(sb);
        }

        public string Execute(string commandLine)
        {
            if (closed) return "(app closed)\n";
            printed = null;
            var sb = new StringBuilder();
            var line = commandLine.Trim();
            var sp = line.IndexOf(' ');
            var cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            var arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var words = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (cmd)
            {
                case "tap": Do(() => Tap(arg, sb)); break;
                case "type": Do(() => Type(words.Length > 0 ? words[0] : "", words.Length > 1 ? words[1] : "", sb)); break;
                case "enter": Do(() => Enter(arg, sb)); break;
                case "row":
                    if (words.Length == 2 && int.TryParse(words[1], out var n)) Do(() => Row(words[0], n, sb));
                    else sb.AppendLine("usage: row LIST N");
                    break;
                case "back": Do(Back); break;
                case "wait":
                    if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Wait(seconds, sb);
                    else sb.AppendLine("usage: wait SECONDS");
                    break;
                case "show": break;
                case "quit": return "";
                default: sb.AppendLine("unknown command: " + line + " (tap, type, enter, row, back, wait, show, quit)"); break;
            }
            return Finish(sb);
        }

        public void Run(TextReader input, TextWriter output)
        {
            try
            {
                output.Write(Start());
                output.Flush();
                string line;
                while (!closed && (line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    if (line == "quit") break;
                    if (Console.IsInputRedirected) output.WriteLine("> " + line);
                    output.Write(Execute(line));
                    output.Flush();
                }
            }
            catch (CrashException ex)
            {
                output.WriteLine(ex.Message);
                output.Flush();
                Environment.Exit(1);
            }
        }

        void Do(Action action) => Phone.Invoke(() => { action(); return 0; }, true);

        // Settles, then prints the final screen unless it was just printed.
        string Finish(StringBuilder sb)
        {
            Settle(sb);
            if (Phone.Closed) { closed = true; return sb.Append("(app closed)\n").ToString(); }
            Print(sb);
            return sb.ToString();
        }

        // Prints the screen unless it is what was just printed, then what happened outside the app.
        void Print(StringBuilder sb)
        {
            var screen = Phone.Invoke(Render, false);
            CheckCrash(sb);
            var news = Phone.Invoke(News, false);
            if (screen != printed) sb.Append(screen);
            sb.Append(news);
            printed = screen;
        }

        void CheckCrash(StringBuilder sb)
        {
            if (Phone.Crash != null) throw new CrashException(sb.ToString(), Phone.Crash);
        }

        // Runs until the app has been quiet for a while; prints each new top page once it has been quiet briefly.
        void Settle(StringBuilder sb)
        {
            var clock = Stopwatch.StartNew();
            TimeSpan mainQuiet = TimeSpan.Zero, allQuiet = TimeSpan.Zero;
            long seenMain = -1, swept = -1;
            bool pending = false;
            while (clock.Elapsed < Cap)
            {
                CheckCrash(sb);
                Thread.Sleep(10);
                var now = clock.Elapsed;
                long act = Phone.Activity;
                bool mainBusy = Phone.MainBusy;
                if (mainBusy || act != seenMain) { mainQuiet = now; seenMain = act; }
                if (mainBusy || Phone.Busy || act != swept) allQuiet = now;
                if (!mainBusy && act != swept)
                {
                    swept = act;
                    var t = Phone.Invoke(Sweep, false);
                    if (t != top) { top = t; pending = true; }
                }
                if (pending && now - mainQuiet >= Brief) { pending = false; Print(sb); }
                if (now - allQuiet >= Quiet && !pending) break;
            }
            CheckCrash(sb);
        }

        // As renderers do for the shown page: pending scroll requests finish; returns the top page.
        Page Sweep()
        {
            var page = Phone.Top();
            if (page != null) Walk(page, false, false, new List<string>(), new List<Target>());
            return page;
        }

        void Wait(double seconds, StringBuilder sb)
        {
            var target = Phone.Now + TimeSpan.FromSeconds(seconds);
            for (int i = 0; i < 100000 && Phone.NextDue() is TimeSpan due && due <= target && !Phone.Closed; i++)
            {
                Phone.SkipTo(due);
                Settle(sb);
            }
            Phone.SkipTo(target);
        }

        string Render()
        {
            var page = Phone.Top();
            var lines = new List<string>();
            if (page == null) lines.Add("== (no page) ==");
            else
            {
                lines.Add("== " + (page is PopupPage ? "popup " : "") + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
                if (page.IsBusy) lines.Add("(busy)");
                Walk(page, true, false, lines, new List<Target>());
            }
            lock (Phone.Dialogs) lines.AddRange(Phone.Dialogs.Select(DialogText));
            return string.Concat(lines.Select(l => l + "\n"));
        }

        // Native messages and other apps opened since the last print.
        string News()
        {
            var sb = new StringBuilder();
            lock (Phone.Messages) { foreach (var m in Phone.Messages) sb.Append(m + "\n"); Phone.Messages.Clear(); }
            lock (DeviceState.Opened)
            {
                foreach (var o in DeviceState.Opened.Skip(openedSeen)) sb.Append("OPENED " + o + "\n");
                openedSeen = DeviceState.Opened.Count;
            }
            return sb.ToString();
        }

        string DialogText(object d)
        {
            switch (d)
            {
                case AlertArguments a:
                    return "ALERT " + a.Title + ": " + a.Message + (a.Accept == null ? "" : " [" + a.Accept + "]") + " [" + a.Cancel + "]";
                case ActionSheetArguments s:
                    return "ACTIONS " + s.Title + ":" + string.Concat((s.Buttons ?? new string[0]).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null).Select(b => " [" + b + "]"));
                case PromptArguments p:
                    promptText.TryGetValue(p, out var text);
                    return "PROMPT " + p.Title + ": " + p.Message + " {prompt: " + (string.IsNullOrEmpty(text) ? "(" + p.Placeholder + ")" : text) + "} [" + p.Accept + "] [" + p.Cancel + "]";
            }
            return "";
        }

        // Visits e and what it shows, in layout order; adds printed text to parts and visible elements to found.
        void Walk(Element e, bool show, bool tap, List<string> parts, List<Target> found)
        {
            if (e == null) return;
            if (e is ScrollView sv && !hooked.TryGetValue(sv, out _))
            {
                hooked.Add(sv, null);
                // Each scroll request is marked finished at once, and ScrollX and ScrollY are left
                // unchanged, so ScrollToAsync completes without the view ever moving. A platform
                // renderer scrolls first and only then reports the scroll as finished.
                sv.ScrollToRequested += (s, a) => sv.SendScrollFinished();
                sv.SendScrollFinished();
            }
            if (e is VisualElement ve && !ve.IsVisible) show = false;
            bool own = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            tap |= own;
            var mark = tap ? "* " : "";
            string name = e.StyleId, text = null;
            int before = parts.Count;
            var t = new Target { E = e, Name = name };
            if (show) found.Add(t);
            switch (e)
            {
                case Label l:
                    text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    if (show && !string.IsNullOrEmpty(text)) parts.Add(mark + OneLine(text));
                    if (show && l.FormattedText != null) found.AddRange(l.FormattedText.Spans.Select(s => new Target { E = s, Text = s.Text }));
                    break;
                case Button b:
                    text = b.Text;
                    if (show) parts.Add("[" + text + "]" + (b.IsEnabled ? "" : " (disabled)"));
                    break;
                case ImageButton ib:
                    text = FileOf(ib.Source);
                    if (show) parts.Add("[" + (name ?? text) + "]");
                    break;
                case Image img:
                    text = FileOf(img.Source);
                    if (show && img.Source is UriImageSource) parts.Add(mark + "image: " + text);
                    break;
                case InputView iv when iv is Entry || iv is Editor || iv is SearchBar:
                    t.Input = true;
                    text = iv is Entry en ? en.Placeholder : iv is Editor ed ? ed.Placeholder : ((SearchBar)iv).Placeholder;
                    var value = iv.Text;
                    if (!string.IsNullOrEmpty(value) && iv is Entry { IsPassword: true }) value = new string('*', value.Length);
                    if (show) parts.Add("{" + (name == null ? "" : name + ": ") + (!string.IsNullOrEmpty(value) ? OneLine(value) : string.IsNullOrEmpty(text) ? "" : "(" + text + ")") + "}");
                    break;
                case WebView wv:
                    if (show) parts.Add("web view: " + (wv.Source is UrlWebViewSource u ? u.Url : "(html)"));
                    break;
                case ActivityIndicator ai:
                    if (show && ai.IsRunning) parts.Add("(busy)");
                    break;
                case RadioButton rb:
                    text = rb.Content?.ToString();
                    if (show) parts.Add((rb.IsChecked ? "(o) " : "( ) ") + text);
                    t.Text = text;
                    return;
                case TextCell tc:
                    text = tc.Text;
                    if (show) parts.Add(mark + OneLine(tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " " + tc.Detail)));
                    break;
            }
            t.Text = text;
            if (e is ListView lv)
            {
                if (!scrolled.TryGetValue(lv, out _))
                {
                    scrolled.Add(lv, null);
                    // A ScrollTo on a ListView only records the requested item, which Render uses
                    // for the "(scrolled to N)" line; nothing moves. Because the new record
                    // replaces the old one, only the latest request is shown.
                    lv.ScrollToRequested += (s, a) => { scrolled.Remove(lv); scrolled.Add(lv, ((ITemplatedItemsListScrollToRequestedEventArgs)a).Item); };
                    lv.IsPlatformEnabled = true;
                }
                Walk(lv.HeaderElement, show, tap, parts, found);
                var items = Items(lv.ItemsSource);
                scrolled.TryGetValue(lv, out var at);
                List(name + (at == null || !items.Contains(at) ? "" : " (scrolled to " + items.IndexOf(at) + ")"), items.Select(i => RowOf(lv, i)), show, parts, found);
                Walk(lv.FooterElement, show, tap, parts, found);
            }
            else if (e is ItemsView itv)
            {
                var items = Items(itv.ItemsSource);
                if (itv is StructuredItemsView siv) Extra(siv.Header, show, tap, parts, found);
                if (items.Count == 0) Extra(itv.EmptyView, show, tap, parts, found);
                else List(name, items.Select(i => RowOf(itv, i)), show, parts, found);
                if (itv is StructuredItemsView siv2) Extra(siv2.Footer, show, tap, parts, found);
            }
            else if (e is Layout<View> lay && BindableLayout.GetItemsSource(lay) != null)
                List(name, lay.Children.ToList(), show, parts, found);
            else
                foreach (var c in Children(e)) Walk(c, show, tap, parts, found);
            if (show && own && parts.Count == before) parts.Add("* (" + (name ?? FirstImage(e) ?? "tap") + ")");
        }

        void Extra(object o, bool show, bool tap, List<string> parts, List<Target> found)
        {
            if (o is Element el) Walk(el, show, tap, parts, found);
            else if (show && o != null) parts.Add(OneLine(o.ToString()));
        }

        void List(string name, IEnumerable<Element> rowViews, bool show, List<string> parts, List<Target> found)
        {
            if (show) parts.Add("list " + name + ":");
            int i = 0;
            foreach (var r in rowViews.ToList())
            {
                var rowParts = new List<string>();
                Walk(r, show, false, rowParts, found);
                if (show) parts.Add(" " + i + ". " + string.Join(" | ", rowParts));
                i++;
            }
        }

        static List<Element> Children(Element e)
        {
            if (e is ViewCell vc) return new List<Element> { vc.View };
            IEnumerable<Element> kids = ((IElementController)e).LogicalChildren;
            if (e is Grid) kids = kids.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
            return kids.Where(c => c != null).ToList();
        }

        static List<object> Items(IEnumerable source) => source == null ? new List<object>() : source.Cast<object>().ToList();

        // The row shown for item: a ListView's own cell, or an ItemTemplate's content with the item as BindingContext,
        // made once per item and kept, so taps and state hit the same view.
        Element RowOf(ItemsView<Cell> lv, object item)
        {
            var cell = lv.TemplatedItems[Items(lv.ItemsSource).IndexOf(item)];
            rowOf.AddOrUpdate(cell, new[] { lv, item });
            return cell;
        }

        /// <summary>
        /// A row view is made for every item in ItemsSource, not only the ones that would fit on
        /// screen, so all rows are printed and can be tapped. A platform CollectionView realizes
        /// views only for visible items.
        /// </summary>
        Element RowOf(ItemsView iv, object item) => Row(iv, item, () =>
        {
            var template = iv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, iv) : iv.ItemTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.Parent = iv;
            return view;
        });

        Element Row(Element list, object item, Func<Element> make)
        {
            var cache = rows.GetOrCreateValue(list);
            var key = item ?? "(null)";
            if (!cache.TryGetValue(key, out var row))
            {
                cache[key] = row = make();
                rowOf.AddOrUpdate(row, new[] { list, item });
            }
            return row;
        }

        static string FileOf(ImageSource source) => source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString() : null;

        static string FirstImage(Element e) => e is Image i ? FileOf(i.Source) : Children(e).Select(FirstImage).FirstOrDefault(s => s != null);

        static string OneLine(string s) => s.Replace("\r", "").Replace("\n", " ");

        // The visible elements of the top page, in layout order.
        List<Target> Visible()
        {
            var found = new List<Target>();
            var page = Phone.Top();
            if (page != null) Walk(page, true, false, new List<string>(), found);
            return found;
        }

        // Exact x:Name or text first, then a case-insensitive part of either.
        static Target Find(List<Target> targets, string arg)
        {
            if (arg.Length > 2 && arg.StartsWith("[") && arg.EndsWith("]")) arg = arg.Substring(1, arg.Length - 2);
            if (arg.StartsWith("* ")) arg = arg.Substring(2);
            int nth = 0, hash = arg.LastIndexOf('#');
            if (hash > 0 && int.TryParse(arg.Substring(hash + 1), out nth)) arg = arg.Substring(0, hash);
            nth = Math.Max(nth - 1, 0);
            if (arg.Length == 0) return null;
            var hit = targets.Where(t => t.Name == arg || t.Text == arg).Skip(nth).FirstOrDefault();
            if (hit != null) return hit;
            foreach (var t in targets)
                if (NameScope.GetNameScope(t.E)?.FindByName(arg) is Element named && targets.FirstOrDefault(x => x.E == named) is Target x2) return x2;
            return targets.Where(t => (t.Name?.Contains(arg, StringComparison.OrdinalIgnoreCase) ?? false)
                || (t.Text?.Contains(arg, StringComparison.OrdinalIgnoreCase) ?? false)).Skip(nth).FirstOrDefault();
        }

        void Tap(string arg, StringBuilder sb)
        {
            if (Answer(arg, sb)) return;
            var page = Phone.Top();
            if (arg == "background" && page is PopupPage popup) { popup.SendBackgroundClick(); return; }
            var hit = Find(Visible(), arg);
            if (hit == null) { sb.AppendLine("not found: " + arg); return; }
            switch (hit.E)
            {
                case Button b: b.SendClicked(); return;
                case ImageButton ib: ib.SendClicked(); return;
                case RadioButton rb: if (rb.IsEnabled) rb.IsChecked = true; return;
                case Span span when span.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var label = Ancestors(span).OfType<View>().First();
                    foreach (var g in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(label);
                    return;
            }
            if (!Press(hit.E)) sb.AppendLine("(nothing happens)");
        }

        static IEnumerable<Element> Ancestors(Element e)
        {
            for (var x = e; x != null && !(x is Page); x = x.Parent) yield return x;
        }

        // A finger on e: the nearest tap gesture up the tree, else the list row it is in. A disabled input passes the
        // touch on to what holds it.
        bool Press(Element e)
        {
            foreach (var x in Ancestors(e))
            {
                if (x is VisualElement ve && !ve.IsEnabled && !(x == e && x is InputView)) return false;
                if (x is View v && !v.InputTransparent && FireTap(v, false)) return true;
                if (x is Cell cell && cell.Parent is ListView lv) { lv.NotifyRowTapped(Items(lv.ItemsSource).IndexOf(cell.BindingContext), cell); return true; }
                if (rowOf.TryGetValue(x, out var r) && r[0] is ItemsView iv) { Select(iv, r[1]); return true; }
            }
            return false;
        }

        // Fires v's single-tap gestures (or, when deep, those of the first view inside v that has one).
        static bool FireTap(View v, bool deep)
        {
            var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired <= 1).ToList();
            if (taps.Count > 0 && v.IsVisible && v.IsEnabled)
            {
                foreach (var g in taps) g.SendTapped(v);
                return true;
            }
            return deep && v.IsVisible && Children(v).OfType<View>().Any(c => FireTap(c, true));
        }

        static void Select(ItemsView iv, object item)
        {
            if (iv is SelectableItemsView s)
            {
                if (s.SelectionMode == SelectionMode.Single) s.SelectedItem = item;
                else if (s.SelectionMode == SelectionMode.Multiple && !s.SelectedItems.Remove(item)) s.SelectedItems.Add(item);
            }
            else if (iv is CarouselView cv) cv.CurrentItem = item;
        }

        void Row(string listName, int n, StringBuilder sb)
        {
            var list = Visible().FirstOrDefault(t => t.Name == listName && (t.E is ListView || t.E is ItemsView || t.E is Layout<View>))?.E;
            if (list == null) { sb.AppendLine("not found: list " + listName); return; }
            var items = list is ListView lv0 ? Items(lv0.ItemsSource) : list is ItemsView iv0 ? Items(iv0.ItemsSource) : ((Layout<View>)list).Children.Cast<object>().ToList();
            if (n < 0 || n >= items.Count) { sb.AppendLine("no row " + n + " in " + listName + " (" + items.Count + " rows)"); return; }
            if (list is ListView lv) lv.NotifyRowTapped(n, (Cell)RowOf(lv, items[n]));
            else if (list is ItemsView iv) { if (!FireTap((View)RowOf(iv, items[n]), true)) Select(iv, items[n]); }
            else if (!FireTap((View)items[n], true)) sb.AppendLine("(nothing happens)");
        }

        void Type(string name, string text, StringBuilder sb)
        {
            lock (Phone.Dialogs)
                if (Phone.Dialogs.LastOrDefault() is PromptArguments p) { promptText[p] = text; return; }
            var input = Input(name, sb);
            if (input == null) return;
            if (!input.IsEnabled || input.IsReadOnly) { sb.AppendLine("(read-only)"); return; }
            input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
        }

        void Enter(string name, StringBuilder sb)
        {
            switch (Input(name, sb))
            {
                case Entry en: en.SendCompleted(); break;
                case Editor ed: ed.SendCompleted(); break;
                case SearchBar s: ((ISearchBarController)s).OnSearchButtonPressed(); break;
            }
        }

        InputView Input(string name, StringBuilder sb)
        {
            var hit = Find(Visible().Where(x => x.Input).ToList(), name);
            if (hit == null) sb.AppendLine("not found: input " + name);
            return hit?.E as InputView;
        }

        void Back()
        {
            object d;
            lock (Phone.Dialogs) d = Phone.Dialogs.LastOrDefault();
            if (d != null) Close(d, null);
            else back();
        }

        // Answers the top alert when arg names one of its buttons.
        bool Answer(string arg, StringBuilder sb)
        {
            object d;
            lock (Phone.Dialogs) d = Phone.Dialogs.LastOrDefault();
            if (d == null) return false;
            var buttons = d is AlertArguments a ? new[] { a.Accept, a.Cancel }
                : d is ActionSheetArguments s ? (s.Buttons ?? new string[0]).Concat(new[] { s.Destruction, s.Cancel }).ToArray()
                : new[] { ((PromptArguments)d).Accept, ((PromptArguments)d).Cancel };
            var hit = buttons.FirstOrDefault(b => b == arg) ?? buttons.FirstOrDefault(b => b != null && arg.Length > 0 && b.Contains(arg, StringComparison.OrdinalIgnoreCase));
            if (hit == null) { sb.AppendLine("not found: " + arg + " (an alert is open)"); return true; }
            Close(d, hit);
            return true;
        }

        void Close(object d, string button)
        {
            lock (Phone.Dialogs) Phone.Dialogs.Remove(d);
            switch (d)
            {
                case AlertArguments a: a.SetResult(button != null && button == a.Accept); break;
                case ActionSheetArguments s: s.SetResult(button); break;
                case PromptArguments p:
                    promptText.TryGetValue(p, out var text);
                    promptText.Remove(p);
                    p.SetResult(button != null && button == p.Accept ? text ?? p.InitialValue ?? "" : null);
                    break;
            }
        }
    }
}
