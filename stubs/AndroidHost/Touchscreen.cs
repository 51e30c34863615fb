// Stand-in for the finger on the phone's touchscreen and for Android's part in a touch: one method per
// command of the host's standard input (screen, tap, hold, type, pick, pull, answer, back, open, js, wait).
// A tap or long press lands on the element's renderer where 003 has one that takes it, else goes
// through Forms (tap gesture, a link in a label, button, list row); each command then lets the app run
// until it is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App2.Droid;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Touchscreen
    {
        private readonly MainActivity activity;

        public Touchscreen(MainActivity activity)
        {
            this.activity = activity;
        }

        /// <summary>Runs one command line; returns what it prints (null when nothing).</summary>
        public string Run(string line)
        {
            var (command, rest) = Split(line.Trim());
            switch (command)
            {
                case "":
                    return null;
                case "screen":
                    return Screen();
                case "tap":
                    Tap(rest);
                    return null;
                case "hold":
                    Hold(rest);
                    return null;
                case "type":
                    var (input, text) = Split(rest);
                    Type(input, text);
                    return null;
                case "pick":
                    var (picker, item) = Split(rest);
                    Pick(picker, item);
                    return null;
                case "pull":
                    Pull();
                    return null;
                case "answer":
                    Answer(rest);
                    return null;
                case "back":
                    Back();
                    return null;
                case "open":
                    Open(rest);
                    return null;
                case "js":
                    var (name, data) = Split(rest);
                    return Js(name, data == "" ? null : data) is string answer ? "= " + answer : null;
                case "wait":
                    Wait(double.Parse(rest, CultureInfo.InvariantCulture));
                    return null;
                default:
                    throw new ArgumentException("unknown command " + command);
            }
        }

        /// <summary>What the screen shows: the page's title, the tab bar and toolbar, the text of its labels, buttons,
        /// entries, pickers, segments, map pins, list rows and web view in order, and an alert or action sheet on top.</summary>
        public string Screen()
        {
            MainLoop.Attach();
            var page = StandIn.Screen.CurrentPage;
            var lines = new List<string> { "== " + (string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title) + " ==" };
            foreach (var tabs in Ancestors(page).OfType<TabbedPage>())
            {
                lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            }
            var toolbar = Ancestors(page).OfType<Page>().SelectMany(p => p.ToolbarItems).Select(t => t.Text).ToList();
            if (toolbar.Count > 0)
            {
                lines.Add("toolbar: " + string.Join(" | ", toolbar));
            }
            foreach (var element in OnScreen().Where(e => !Ancestors(e).OfType<VisualElement>().Any(v => v.Opacity == 0)))
            {
                string text = Text(element), name = element.StyleId == null ? "" : element.StyleId + " ";
                switch (element)
                {
                    case Button _:
                        lines.Add("  [" + text + "]");
                        break;
                    case InputView input:
                        lines.Add($"  {name}\"{text}\" ({input.Placeholder})");
                        break;
                    case Picker picker:
                        lines.Add($"  {name}({picker.Title}): {text} <{string.Join(" | ", picker.Items)}>");
                        break;
                    case DatePicker _:
                    case TimePicker _:
                        lines.Add($"  {name}\"{text}\"");
                        break;
                    case Plugin.Segmented.Control.SegmentedControl segments:
                        lines.Add("  " + string.Join(" | ", segments.Children.Select((s, i) => i == segments.SelectedSegment ? "[" + s.Text + "]" : s.Text)));
                        break;
                    case Xamarin.Forms.Maps.Map map:
                        lines.AddRange(map.Pins.Select(p => "  pin: " + p.Label + " — " + p.Address));
                        break;
                    case Xamarin.Forms.WebView web:
                        var control = (Platform.GetRenderer(web) as WebViewRenderer)?.Control;
                        lines.Add("  web: " + (control?.Url ?? (web.Source as UrlWebViewSource)?.Url));
                        // What the app said to a page whose script talks with it, shortened.
                        if (control?.JavascriptInterfaces.Count > 0)
                        {
                            lines.AddRange(control.Scripts.Select(m => "    page ran: " + (m.Length > 120 ? m.Substring(0, 120) + "…" : m)));
                        }
                        // A page the app wrote itself (HTML from markdown): its text.
                        string pageText = control?.Html == null ? "" : System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(control.Html, "(?s)<head>.*?</head>|<script\\b.*?</script>|</?(strong|em|code|a)\\b[^>]*>", ""), "<[^>]+>", " "), @"\s+", " ").Trim();
                        if (pageText != "")
                        {
                            lines.Add("    page: " + System.Net.WebUtility.HtmlDecode(pageText));
                        }
                        break;
                    case View view when string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(AutomationProperties.GetName(view)):
                        // A view known by its accessible name only (a box or row that takes taps, an icon).
                        lines.Add("  <" + Clean(AutomationProperties.GetName(view)) + ">");
                        break;
                    default:
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            lines.Add("  " + text);
                        }
                        break;
                }
            }
            foreach (var alert in StandIn.Screen.Alerts)
            {
                lines.Add($"{alert.Kind} \"{alert.Title}\": {alert.Message} " + string.Concat(alert.Buttons.Select(b => "[" + b + "]")));
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>A tap on the element whose text or x:Name is `text` (a tab or toolbar item by its title, a segment
        /// by its text, a map pin's info window by the pin's label).</summary>
        public void Tap(string text)
        {
            Touch(text, false);
        }

        /// <summary>A long press, found and delivered as a tap.</summary>
        public void Hold(string text)
        {
            Touch(text, true);
        }

        /// <summary>Types the text into the entry, editor or search bar with this x:Name or placeholder.</summary>
        public void Type(string name, string text)
        {
            MainLoop.Attach();
            var input = (InputView)(OnScreen().FirstOrDefault(e => e is InputView input && (e.StyleId == name || input.Placeholder == name))
                // A placeholder that is a label laid over the input: the finger lands on the input under it.
                ?? OnScreen().OfType<InputView>().LastOrDefault(i => Bounds(i).Contains(Bounds(Find(name, e => e is Label && Text(e) == name)).Center))
                ?? Find(name, e => false));
            SetFocus(input, true);
            input.Text = text;
            MainLoop.RunUntilIdle();
        }

        /// <summary>Opens the picker with this x:Name or title (a date picker, yyyy-MM-dd, or time picker, HH:mm, by
        /// x:Name), chooses the item and closes it.</summary>
        public void Pick(string name, string item)
        {
            MainLoop.Attach();
            // A date or time picker shown only as its dialog is picked while the dialog is open.
            var view = (View)(StandIn.Screen.Pages.SelectMany(p => StandIn.Screen.Elements(p, true)).FirstOrDefault(e => e.StyleId == name && e is View v && v.IsFocused && (e is DatePicker || e is TimePicker))
                ?? Find(name, e => e.StyleId == name && (e is DatePicker || e is TimePicker) || e is Picker p && (e.StyleId == name || p.Title == name)));
            if (!view.IsEnabled)
            {
                throw new InvalidOperationException(name + " is disabled");
            }
            Action choose;
            switch (view)
            {
                case DatePicker date:
                    var day = DateTime.ParseExact(item, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // The dialog offers no day outside the picker's range.
                    if (day < date.MinimumDate.Date || day > date.MaximumDate)
                    {
                        throw new InvalidOperationException(name + " offers no day " + item);
                    }
                    choose = () => date.Date = day;
                    break;
                case TimePicker time:
                    var clock = DateTime.ParseExact(item, "HH:mm", CultureInfo.InvariantCulture).TimeOfDay;
                    choose = () => time.Time = clock;
                    break;
                default:
                    var picker = (Picker)view;
                    int index = picker.Items.IndexOf(item);
                    if (index < 0)
                    {
                        throw new InvalidOperationException(name + " has no item " + item);
                    }
                    choose = () => picker.SelectedIndex = index;
                    break;
            }
            SetFocus(view, true);
            choose();
            SetFocus(view, false);
            MainLoop.RunUntilIdle();
        }

        /// <summary>A finger's pull on the list on screen that refreshes by one, as Android's refresh layout starts it.</summary>
        public void Pull()
        {
            MainLoop.Attach();
            var list = (IListViewController)OnScreen().OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled && ((IListViewController)l).RefreshAllowed)
                ?? throw new InvalidOperationException("no list on screen refreshes by a pull");
            list.SendRefreshing();
            MainLoop.RunUntilIdle();
        }

        /// <summary>Presses the button of the shown alert or action sheet (or answers a prompt with the text).</summary>
        public void Answer(string text)
        {
            MainLoop.Attach();
            (StandIn.Screen.Alert ?? throw new InvalidOperationException("no alert is shown")).Answer(text);
            MainLoop.RunUntilIdle();
        }

        public void Back()
        {
            MainLoop.Attach();
            Lifecycle.Back(activity);
            MainLoop.RunUntilIdle();
        }

        /// <summary>A link opened on the phone that leads to the app (OnNewIntent).</summary>
        public void Open(string url)
        {
            MainLoop.Attach();
            Lifecycle.NewIntent(activity, Lifecycle.ViewIntent(url));
            MainLoop.RunUntilIdle();
        }

        /// <summary>The page in the web view on screen calls the app's script bridge: as invoke4USAppFunction(name, data)
        /// does, and where the app has no such function (its answer is empty), as invoke4USAppAction(name, data) does.
        /// Returns the function's answer as the page reads it (decoded), or null for an action.</summary>
        public string Js(string name, string data)
        {
            MainLoop.Attach();
            // A page's scripts run also while its web view is hidden (a checkout still loading).
            var web = StandIn.Screen.Pages.SelectMany(p => StandIn.Screen.Elements(p, true)).OfType<Xamarin.Forms.WebView>().Select(w => (Platform.GetRenderer(w) as WebViewRenderer)?.Control)
                .FirstOrDefault(c => c != null && c.JavascriptInterfaces.ContainsKey("jsBridge"))
                ?? throw new InvalidOperationException("no web page with the app's script bridge is shown");
            string call = System.Text.Json.JsonSerializer.Serialize(new { name, args = data });
            // The app logs a miss of the probe for a function; that line is no call of the page's, so it is not shown.
            var log = Console.Out;
            Console.SetOut(System.IO.TextWriter.Null);
            string answer;
            try
            {
                answer = web.CallJavascriptInterface("jsBridge", "invokeFunction", call);
            }
            finally
            {
                Console.SetOut(log);
            }
            if (answer == "")
            {
                web.CallJavascriptInterface("jsBridge", "invokeAction", call);
            }
            MainLoop.RunUntilIdle();
            return answer == "" ? null : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(answer));
        }

        public void Wait(double seconds)
        {
            MainLoop.Run(TimeSpan.FromSeconds(seconds));
            MainLoop.RunUntilIdle();
        }

        private void Touch(string text, bool hold)
        {
            MainLoop.Attach();
            var tabs = Ancestors(StandIn.Screen.CurrentPage).OfType<TabbedPage>().FirstOrDefault(t => t.Children.Any(c => c.Title == text));
            var item = Ancestors(StandIn.Screen.CurrentPage).OfType<Page>().SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == text);
            var segments = OnScreen().OfType<Plugin.Segmented.Control.SegmentedControl>().FirstOrDefault(s => s.Children.Any(c => c.Text == text));
            var pin = OnScreen().OfType<Xamarin.Forms.Maps.Map>().SelectMany(m => m.Pins).FirstOrDefault(p => p.Label == text);
            if (tabs != null && !hold)
            {
                tabs.CurrentPage = tabs.Children.First(c => c.Title == text);
            }
            else if (item != null && !hold)
            {
                ((IMenuItemController)item).Activate();
            }
            else if (segments != null && !hold)
            {
                segments.SelectedSegment = segments.Children.IndexOf(segments.Children.First(c => c.Text == text));
            }
            else if (pin != null && !hold)
            {
                pin.SendInfoWindowClick();
            }
            else
            {
                var element = OnScreen().FirstOrDefault(e => Text(e) == text || e.StyleId == text || AutomationProperties.GetName(e) == text)
                    // A row known by a name or text of several lines (a title and its description) is found by one of them.
                    ?? Find(text, e => (AutomationProperties.GetName(e) ?? Text(e) ?? "").Split('\n').Any(l => l.Trim() == text));
                // A view that lets touches through: the finger lands on what lies under its middle.
                var bounds = Bounds(element);
                var top = OnScreen().OfType<View>().LastOrDefault(v => !Ancestors(v).OfType<VisualElement>().Any(a => a.InputTransparent) && Bounds(v).Contains(bounds.Center));
                if (Ancestors(element).OfType<VisualElement>().Any(v => v.InputTransparent))
                {
                    element = top ?? element;
                }
                // A link in a label's text: the finger lands on its span.
                var spanTaps = (element as Label)?.FormattedText?.Spans.Where(s => s.Text == text).SelectMany(s => s.GestureRecognizers.OfType<TapGestureRecognizer>()).ToList();
                if (!hold && spanTaps?.Count > 0)
                {
                    spanTaps.ForEach(t => t.SendTapped((View)element));
                }
                // A view that takes no touch itself, under one that does (a row's tap layer): the finger lands on that.
                else if (!Press(element, hold) && (top == null || !Press(top, hold)))
                {
                    throw new InvalidOperationException("nothing takes the " + (hold ? "long press" : "tap") + " on " + text);
                }
            }
            MainLoop.RunUntilIdle();
        }

        /// <summary>Delivers the touch to the element or, when it doesn't take it, to the nearest parent that does.</summary>
        private static bool Press(Element element, bool hold)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled)
                {
                    return false;
                }
                if (e is VisualElement touched && (hold ? StandIn.Screen.Hold(touched) : StandIn.Screen.Tap(touched)))
                {
                    return true;
                }
                if (hold)
                {
                    continue;
                }
                var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps?.Count > 0)
                {
                    taps.ForEach(t => t.SendTapped((View)e));
                    return true;
                }
                if (e is Button button)
                {
                    ((IButtonController)button).SendClicked();
                    return true;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    var (group, index) = list.IsGroupingEnabled ? items.GetGroupAndIndexOfItem(cell.BindingContext).ToValueTuple() : (-1, items.GetGlobalIndexOfItem(cell.BindingContext));
                    if (index >= 0)
                    {
                        if (group >= 0)
                        {
                            list.NotifyRowTapped(group, index, cell);
                        }
                        else
                        {
                            list.NotifyRowTapped(index, cell);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private static IEnumerable<Element> OnScreen()
        {
            return StandIn.Screen.Pages.SelectMany(p => StandIn.Screen.Elements(p)).ToList();
        }

        /// <summary>The first element on screen that fits, else throws; like a finger, it waits a few seconds for
        /// the element to show.</summary>
        private static Element Find(string text, Func<Element, bool> fits)
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            Element found;
            while ((found = OnScreen().FirstOrDefault(fits)) == null && waited.Elapsed < TimeSpan.FromSeconds(5))
            {
                MainLoop.Run(TimeSpan.FromMilliseconds(100));
            }
            return found ?? throw new InvalidOperationException("nothing on screen is called " + text);
        }

        private static IEnumerable<Element> Ancestors(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                yield return e;
            }
        }

        /// <summary>The element's place on the page, in device-independent units.</summary>
        private static Rectangle Bounds(Element element)
        {
            var view = (VisualElement)element;
            double x = 0, y = 0;
            foreach (var v in Ancestors(view).TakeWhile(a => !(a is Page)).OfType<VisualElement>())
            {
                x += v.X + v.TranslationX - ((v.Parent as ScrollView)?.ScrollX ?? 0);
                y += v.Y + v.TranslationY - ((v.Parent as ScrollView)?.ScrollY ?? 0);
            }
            return new Rectangle(x, y, view.Width, view.Height);
        }

        /// <summary>The text the element shows (null for an element that shows none).</summary>
        private static string Text(Element element)
        {
            string text = element switch
            {
                Label label => label.FormattedText?.ToString() ?? label.Text,
                Button button => button.Text ?? "",
                InputView input => input.Text ?? "",
                Picker picker => picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "",
                DatePicker date => date.Date.ToString(date.Format),
                TimePicker time => DateTime.Today.Add(time.Time).ToString(time.Format),
                TextCell cell => string.IsNullOrEmpty(cell.Detail) ? cell.Text : cell.Text + " — " + cell.Detail,
                _ => null,
            };
            return text == null ? null : Clean(text);
        }

        /// <summary>The text without icon-font glyphs, its lines indented.</summary>
        private static string Clean(string text)
        {
            return new string(text.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim().Replace("\n", "\n    ");
        }

        /// <summary>Focus as the view's renderer gives it; without one, as Android's view would.</summary>
        private static void SetFocus(VisualElement view, bool focus)
        {
            if (focus)
            {
                view.Focus();
            }
            else
            {
                view.Unfocus();
            }
            if (view.IsFocused != focus)
            {
                ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
            }
        }

        /// <summary>The first word (or "quoted words") of the line and the rest.</summary>
        private static (string, string) Split(string line)
        {
            if (line.StartsWith("\""))
            {
                int end = line.IndexOf('"', 1);
                return end < 0 ? (line.Substring(1), "") : (line.Substring(1, end - 1), line.Substring(end + 1).Trim());
            }
            int space = line.IndexOf(' ');
            return space < 0 ? (line, "") : (line.Substring(0, space), line.Substring(space + 1).Trim());
        }
    }
}
