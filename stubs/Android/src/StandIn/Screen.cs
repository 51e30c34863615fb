// Stand-in: the phone's screen as Xamarin.Forms.Platform.Android drives it. It shows the pages of the
// loaded application, keeps a renderer (with its Android view) for each element on screen, created from
// the registered [ExportRenderer]s, lays the shown page out to the screen's size, and shows the app's
// alerts, action sheets and prompts until the touchscreen answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace StandIn
{
    public static class Screen
    {
        private static readonly List<IVisualElementRenderer> renderers = new List<IVisualElementRenderer>();
        private static readonly List<Page> appeared = new List<Page>();
        private static bool idleHooked;

        /// <summary>The activity showing the application.</summary>
        public static FormsAppCompatActivity Activity { get; private set; }

        private static Application Application { get; set; }

        /// <summary>The view the pages' renderers sit in (inside the window's decor view).</summary>
        private static FrameLayout Content { get; set; }

        /// <summary>The alerts, action sheets and prompts shown, oldest first; the last is on top.</summary>
        public static List<Alert> Alerts { get; } = new List<Alert>();

        public static Alert Alert => Alerts.LastOrDefault();

        /// <summary>Shows the application (FormsAppCompatActivity.LoadApplication).</summary>
        public static void Show(FormsAppCompatActivity activity, Application application)
        {
            if (Activity != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(Activity, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Activity, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(Activity, Page.PromptSignalName);
            }
            Activity = activity;
            Application = application;
            modals.Clear();
            Popups.Clear();
            Alerts.Clear();
            application.NavigationProxy.Inner = new ModalNavigation();
            application.PropertyChanged += MainPageChanged;
            Content = new FrameLayout(activity);
            activity.Window.DecorView.AddView(Content);
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, args) => Alerts.Add(new Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, args) => Alerts.Add(new Alert(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(activity, Page.PromptSignalName, (page, args) => Alerts.Add(new Alert(args)));
            if (!idleHooked)
            {
                idleHooked = true;
                MainLoop.Idle += Sync;
            }
            Sync();
        }

        /// <summary>Android's platform drops the modal pages when the application's main page is replaced.</summary>
        private static void MainPageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender == Application && e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
            {
                modals.Clear();
                MainLoop.Post(Sync);
            }
        }

        /// <summary>The page the user sees and touches: the main page, or the top modal page over it, or the top popup.</summary>
        public static IEnumerable<Page> Pages => Layers.Reverse().Take(1);

        /// <summary>The popups shown (Rg.Plugins.Popup), bottom first. They lie over the page, which stays shown under them.</summary>
        public static List<Page> Popups { get; } = new List<Page>();

        /// <summary>The pages shown: the main page or the top modal page, and the popups over it.</summary>
        private static IEnumerable<Page> Layers
        {
            get
            {
                if (Application?.MainPage != null)
                {
                    yield return modals.Count > 0 ? modals[modals.Count - 1] : Application.MainPage;
                    foreach (var popup in Popups)
                    {
                        yield return popup;
                    }
                }
            }
        }

        /// <summary>The page the user sees on top (inside navigation and tabs).</summary>
        public static Page CurrentPage => Shown(Pages.LastOrDefault()).LastOrDefault();

        /// <summary>The page and the pages shown inside it (a navigation page's top page, a tabbed page's current tab...).</summary>
        private static IEnumerable<Page> Shown(Page page)
        {
            while (page != null)
            {
                yield return page;
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case TabbedPage tabs:
                        page = tabs.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
        }

        /// <summary>The application's modal pages, bottom first (the platform's side of Navigation.PushModalAsync).</summary>
        public static IReadOnlyList<Page> ModalStack => modals;

        private static readonly List<Page> modals = new List<Page>();

        private class ModalNavigation : INavigation
        {
            public IReadOnlyList<Page> ModalStack => modals;

            public IReadOnlyList<Page> NavigationStack => new Page[0];

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                page.Parent = Application;
                modals.Add(page);
                MainLoop.Post(Sync);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = modals.LastOrDefault() ?? throw new InvalidOperationException("No modal page to pop.");
                modals.Remove(page);
                MainLoop.Post(Sync);
                return Task.FromResult(page);
            }

            private static Exception Global() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public Task PushAsync(Page page) => throw Global();

            public Task PushAsync(Page page, bool animated) => throw Global();

            public Task<Page> PopAsync() => throw Global();

            public Task<Page> PopAsync(bool animated) => throw Global();

            public Task PopToRootAsync() => throw Global();

            public Task PopToRootAsync(bool animated) => throw Global();

            public void InsertPageBefore(Page page, Page before) => throw Global();

            public void RemovePage(Page page) => throw Global();
        }

        /// <summary>The elements on screen under root, in order (parents before children): inside navigation and
        /// tabs only the shown page, and in a list view its rows (group headers and cells). With hidden, also the
        /// elements that are not visible (they have renderers all the same).</summary>
        public static IEnumerable<Element> Elements(Element root, bool hidden = false)
        {
            yield return root;
            IEnumerable<Element> children;
            switch (root)
            {
                case NavigationPage navigation:
                    children = new Element[] { navigation.CurrentPage };
                    break;
                case TabbedPage tabs:
                    children = new Element[] { tabs.CurrentPage };
                    break;
                case FlyoutPage flyout:
                    children = flyout.IsPresented ? new Element[] { flyout.Flyout, flyout.Detail } : new Element[] { flyout.Detail };
                    break;
                case ListView list:
                    children = Rows(list);
                    break;
                default:
                    children = ((IElementController)root).LogicalChildren;
                    // A page's title view is on screen too, in the navigation bar above the page.
                    if (root is Page page && NavigationPage.GetTitleView(page) is Xamarin.Forms.View titleView)
                    {
                        children = new Element[] { titleView }.Concat(children);
                    }
                    break;
            }
            foreach (var child in children.Where(c => c != null).ToList())
            {
                if (child is VisualElement visual && !visual.IsVisible && !hidden)
                {
                    continue;
                }
                foreach (var element in Elements(child, hidden))
                {
                    yield return element;
                }
            }
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, List<Cell>> recycledCells = new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, List<Cell>>();

        private static IEnumerable<Element> Rows(ListView list)
        {
            var rows = new List<Element>();
            if (list.Header is Element header)
            {
                rows.Add(header);
            }
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    rows.Add(group.HeaderContent);
                    for (int i = 0; i < group.Count; i++)
                    {
                        rows.Add(group[i]);
                    }
                }
            }
            else if (list.CachingStrategy == ListViewCachingStrategy.RecycleElement)
            {
                // Forms keeps no cell here: the platform makes one per row once and binds it to the row's item.
                var cells = recycledCells.GetOrCreateValue(list);
                for (int i = 0; i < items.Count; i++)
                {
                    if (i == cells.Count)
                    {
                        cells.Add(items[i]);
                    }
                    cells[i].BindingContext = items.ListProxy[i];
                    rows.Add(cells[i]);
                }
                cells.RemoveRange(items.Count, cells.Count - items.Count);
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    rows.Add(items[i]);
                }
            }
            if (list.Footer is Element footer)
            {
                rows.Add(footer);
            }
            return rows;
        }

        /// <summary>Brings the screen up to date with the app: lays the shown pages out to the screen, creates the
        /// registered renderer for each element that came on screen (hidden ones too, as on Android), disposes those
        /// whose element left the app's pages, places the renderers' views, ends the layout pass, and tells pages
        /// that came on or went off screen (Appearing, Disappearing). Runs whenever the main loop goes idle.</summary>
        public static void Sync()
        {
            if (Activity == null)
            {
                return;
            }
            double width = Phone.WidthPixels / Phone.Density;
            double height = (Phone.HeightPixels - Phone.StatusBarHeightPixels) / Phone.Density;
            var shown = new HashSet<VisualElement>();
            foreach (var page in Layers.ToList())
            {
                page.IsPlatformEnabled = true;
                if (page.Bounds.Width != width || page.Bounds.Height != height)
                {
                    page.Layout(new Rectangle(0, 0, width, height));
                }
                foreach (var element in Elements(page, true).OfType<VisualElement>())
                {
                    shown.Add(element);
                    element.IsPlatformEnabled = true;
                    if (element is Page inner && (inner.Bounds.Width <= 0 || inner.Bounds.Height <= 0))
                    {
                        inner.Layout(new Rectangle(0, 0, width, height));
                    }
                    if (Platform.GetRenderer(element) == null)
                    {
                        var renderer = Platform.CreateRendererWithContext(element, Activity);
                        if (renderer != null)
                        {
                            renderers.Add(renderer);
                            Container(element).AddView(renderer.View);
                        }
                    }
                }
            }
            foreach (var renderer in renderers.ToList())
            {
                if (!shown.Contains(renderer.Element) && !InApp(renderer.Element))
                {
                    renderers.Remove(renderer);
                    renderer.View.Parent?.RemoveView(renderer.View);
                    renderer.Dispose();
                }
                else if (renderer.Element != null)
                {
                    var bounds = renderer.Element.Bounds;
                    float density = Phone.Density;
                    renderer.View.Layout((int)(bounds.X * density), (int)(bounds.Y * density), (int)(bounds.Right * density), (int)(bounds.Bottom * density));
                }
            }
            Activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
            var pages = Layers.SelectMany(Shown).ToList();
            foreach (var page in appeared.Except(pages).ToList())
            {
                appeared.Remove(page);
                page.SendDisappearing();
            }
            foreach (var page in pages.Except(appeared).ToList())
            {
                appeared.Add(page);
                page.SendAppearing();
            }
        }

        /// <summary>The view the element's renderer goes in: that of the nearest ancestor with a renderer, else the content view.</summary>
        private static ViewGroup Container(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is VisualElement visual && Platform.GetRenderer(visual) is IVisualElementRenderer renderer)
                {
                    return (renderer as IRendererViews)?.ChildContainer ?? Content;
                }
            }
            return Content;
        }

        /// <summary>True while the element still belongs to one of the app's pages (a page kept in a navigation,
        /// modal or tab stack keeps its renderers while another is shown).</summary>
        private static bool InApp(Element element)
        {
            Element top = element;
            while (top?.Parent != null && !(top.Parent is Application))
            {
                top = top.Parent;
            }
            if (top == null)
            {
                return false;
            }
            return top == Application?.MainPage || modals.Contains(top as Page);
        }

        /// <summary>A finger's tap on the element, through its renderer's views (the control on top first).
        /// False when the element has no renderer or none of its views takes taps.</summary>
        public static bool Tap(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            return renderer != null && (Control(renderer)?.PerformClick() == true || renderer.View.PerformClick());
        }

        /// <summary>A long press on the element, through its renderer's views, as Tap.</summary>
        public static bool Hold(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            return renderer != null && (Control(renderer)?.PerformLongClick() == true || renderer.View.PerformLongClick());
        }

        private static Android.Views.View Control(IVisualElementRenderer renderer)
        {
            var control = (renderer as IRendererViews)?.ControlView;
            return control == renderer.View ? null : control;
        }
    }

    /// <summary>An alert, action sheet or prompt on screen, until answered.</summary>
    public class Alert
    {
        private readonly Action<string> answer;

        internal Alert(AlertArguments args)
        {
            Kind = "alert";
            Title = args.Title;
            Message = args.Message;
            Buttons = new[] { args.Cancel, args.Accept }.Where(b => b != null).ToList();
            answer = text => args.SetResult(text == args.Accept);
        }

        internal Alert(ActionSheetArguments args)
        {
            Kind = "actionsheet";
            Title = args.Title;
            Buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
            answer = text => args.SetResult(text);
        }

        internal Alert(PromptArguments args)
        {
            Kind = "prompt";
            Title = args.Title;
            Message = args.Message;
            Buttons = new[] { args.Cancel, args.Accept }.Where(b => b != null).ToList();
            answer = text => args.SetResult(text == args.Cancel ? null : text);
        }

        /// <summary>"alert", "actionsheet" or "prompt".</summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public List<string> Buttons { get; }

        /// <summary>Presses a button (a prompt takes the typed text, or its cancel button) and closes the alert.</summary>
        public void Answer(string text)
        {
            if (Kind != "prompt" && !Buttons.Contains(text))
            {
                throw new ArgumentException("The " + Kind + " has no button " + text);
            }
            Screen.Alerts.Remove(this);
            answer(text);
        }
    }
}
