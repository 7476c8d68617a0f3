// Part of stubs/Phone, the phone stand-in: a started app on the headless platform, its main loop (the UI thread's
// queue pumped and the virtual clock moved in real time), the page at the front, and a user's hands: tap, type,
// answer a dialog. The program and the tests drive the app through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class PhoneSession : IDisposable
    {
        public HeadlessPlatform Platform { get; }
        public PhoneDevice Device { get; }
        public Application App { get; private set; }
        /// Virtual time per real time: above 1 animations and timers run faster than on a phone.
        public double TimeScale { get; set; } = 1;

        DateTime last = DateTime.UtcNow;
        Page front;

        PhoneSession(HeadlessPlatform platform, PhoneDevice device) { Platform = platform; Device = device; }

        /// Starts the headless platform and the device (LocalApplicationData and the Properties store in dataDir),
        /// creates the app with create() and starts it.
        public static PhoneSession Start<T>(Func<T> create, string dataDir, string filesDir = null, HeadlessOptions options = null) where T : Application
        {
            dataDir = System.IO.Path.GetFullPath(dataDir);
            System.IO.Directory.CreateDirectory(dataDir);
            // .NET answers LocalApplicationData from XDG_DATA_HOME on Linux, and only for a folder that exists.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
            // and MyDocuments from XDG_DOCUMENTS_DIR in $XDG_CONFIG_HOME/user-dirs.dirs: the phone's Documents lie there too.
            var config = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dataDir, "config")).FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(config, "user-dirs.dirs"), $"XDG_DOCUMENTS_DIR=\"{System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dataDir, "Documents")).FullName}\"\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            var platform = HeadlessForms.Init(options);
            platform.PropertyStore.FilePath = System.IO.Path.Combine(dataDir, "PropertyStore.forms");
            PhoneDevice device = null;
            platform.Run(() => device = PhoneDevice.Start(platform, dataDir, filesDir));   // the popups it closes run their handlers on the UI thread
            var s = new PhoneSession(platform, device);
            PopupNavigation.Instance.Pushed += s.OnPopup;
            PopupNavigation.Instance.Popped += s.OnPopup;
            s.Guard(() => HeadlessApp.Start(platform, create, app =>
            {
                s.App = app;
                app.PageAppearing += (_, page) => s.Check();   // each page the platform shows, as it shows it
            }));
            s.Check();
            return s;
        }

        void OnPopup(object sender, EventArgs e)
        {
            // A popup is shown by the platform as a page is: its DisplayAlert calls go out.
            if (e is Rg.Plugins.Popup.Events.PopupNavigationEventArgs pushed) HeadlessApp.Attach(pushed.Page);
            Check();
        }

        // ---- the page at the front ----
        /// The page the user sees: the top popup, else the top modal, else the main page's current one
        /// (through NavigationPage, MasterDetailPage's Detail or its open menu, TabbedPage).
        public Page CurrentPage
        {
            get
            {
                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0) return popups[popups.Count - 1];
                var main = App?.MainPage;
                if (main == null) return null;
                var modals = main.Navigation.ModalStack;
                return Inner(modals.Count > 0 ? modals[modals.Count - 1] : main);
            }
        }

        static Page Inner(Page page) => page switch
        {
            NavigationPage n when n.CurrentPage != null => Inner(n.CurrentPage),
            FlyoutPage f when f.IsPresented && f.Flyout != null => Inner(f.Flyout),   // the menu, while it is open
            FlyoutPage f when f.Detail != null => Inner(f.Detail),      // and MasterDetailPage
            TabbedPage t when t.CurrentPage != null => Inner(t.CurrentPage),
            _ => page,
        };

        public static string Describe(Page page)
        {
            if (page == null) return "(none)";
            var chain = new List<string>();
            for (Element e = page; e is Page p; e = e.Parent) chain.Insert(0, p.GetType().Name);
            var title = string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"";
            return $"{page.GetType().FullName}{title}" + (chain.Count > 1 ? $" (in {string.Join(" > ", chain.Take(chain.Count - 1))})" : "");
        }

        /// Records the front page when it changed, and what the app handed the device.
        public void Check()
        {
            var page = CurrentPage;
            if (page != front) { front = page; Device.Record("page: " + Describe(page)); }
            Device.Look();
        }

        // ---- main loop ----
        /// One turn of the main loop: the UI thread's queue, then the virtual clock up to now.
        public void Step()
        {
            var now = DateTime.UtcNow;
            var span = TimeSpan.FromTicks((long)((now - last).Ticks * TimeScale));
            last = now;
            Guard(() => Platform.AdvanceTime(span));
            Check();
        }

        /// Runs the app's code, recording (not throwing) what it throws, as a phone's crash log would.
        void Guard(Action action)
        {
            for (int i = 0; ; i++)
            {
                try { Platform.Run(action); return; }
                catch (Exception e) { Device.RecordError(e); }
                if (i > 100) return;
                action = () => { };                  // the rest of the queue
            }
        }

        /// Pumps the main loop until condition holds; throws TimeoutException naming the front page otherwise.
        public void RunUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (true)
            {
                Step();
                if (condition()) return;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"phone: condition not met; at {Describe(CurrentPage)}; last: {string.Join(" / ", Device.Lines("").TakeLast(5).Select(l => l.Split('\n')[0]))}");
                Thread.Sleep(5);
            }
        }

        /// Runs until a page of type T is at the front.
        public T RunUntilPage<T>(TimeSpan? timeout = null) where T : Page
        {
            RunUntil(() => CurrentPage is T, timeout);
            return (T)CurrentPage;
        }

        public void RunFor(TimeSpan span)
        {
            var end = DateTime.UtcNow + span;
            RunUntil(() => DateTime.UtcNow >= end, span + TimeSpan.FromSeconds(1));
        }

        /// Runs until nothing new was recorded, no loading dialog is open and no work is queued for `quiet`
        /// (at most `max`); returns false when max ran out first.
        public bool RunUntilIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end)
            {
                Step();
                if (QuietFor >= quiet) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        int count = -1;
        DateTime since = DateTime.UtcNow;
        /// How long nothing new was recorded, no loading dialog was open and no work was queued (as of the last Step).
        public TimeSpan QuietFor
        {
            get
            {
                int n = Device.Log.Count;
                if (n != count || Device.LoadingDialogs.Count > 0 || Platform.MainLoop.Pending > 0) { count = n; since = DateTime.UtcNow; }
                return DateTime.UtcNow - since;
            }
        }

        // ---- a user's hands ----
        IEnumerable<Element> Elements(Page page = null)
        {
            page = page ?? CurrentPage;
            if (page == null) return Enumerable.Empty<Element>();
            var all = new Element[] { page }.Concat(page.Descendants()).ToList();
            // A TableView's cells are not its logical children; a renderer shows them all the same.
            foreach (var cell in all.OfType<TableView>().SelectMany(t => t.Root.SelectMany(section => section)).ToList())
                all.AddRange(new Element[] { cell }.Concat(cell.Descendants()));
            return all;
        }

        /// An element of the front page by x:Name (any name scope inside it) or AutomationId; null if none.
        public T Find<T>(string name) where T : Element
        {
            foreach (var e in Elements())
            {
                if (e is T t && (t.AutomationId == name || t.StyleId == name)) return t;
                if (NameScope.GetNameScope(e) is INameScope scope && scope.FindByName(name) is T found) return found;
            }
            return null;
        }

        /// Every element of type T on the front page.
        public IEnumerable<T> All<T>() where T : Element => Elements().OfType<T>();

        /// Taps a button, toolbar item, tappable view or tab, found by x:Name or by its text.
        public void Tap(string nameOrText)
        {
            var page = CurrentPage ?? throw new InvalidOperationException("phone: no page");
            var target = Find<Element>(nameOrText)
                ?? Elements().FirstOrDefault(e => Same(Text(e), nameOrText) && (e is Button || e is ImageButton || Tappable(e) != null))
                ?? Elements().OfType<Label>().FirstOrDefault(l => Same(l.Text, nameOrText) && Tappable(l) != null)
                ?? Elements().OfType<Label>().FirstOrDefault(l => l.FormattedText?.Spans.Any(sp => sp.Text == nameOrText && sp.GestureRecognizers.Count > 0) == true);
            var toolbar = Pages(page).SelectMany(p => p.ToolbarItems).FirstOrDefault(t => Same(t.Text, nameOrText) || t.AutomationId == nameOrText);
            if (target == null && toolbar == null && Row(nameOrText) is (ListView list, int row, Cell cell))
            {
                Device.Record("tap: " + nameOrText);
                Guard(() =>
                {
                    // A FlowListView's row holds several items: the tap goes to the item showing the text.
                    if (list is DLToolkit.Forms.Controls.FlowListView flow
                        && ((ViewCell)cell).View.Descendants().OfType<Label>().FirstOrDefault(l => Same(l.Text, nameOrText)) is Label shown)
                        flow.SendFlowItemTapped(shown.BindingContext);
                    else list.NotifyRowTapped(row, cell);
                });
                Check();
                return;
            }
            if (target == null && toolbar == null && Item(nameOrText) is View item)
                target = item;
            var tabs = Pages(page).OfType<TabbedPage>().FirstOrDefault();
            if (target == null && toolbar == null && tabs?.Children.FirstOrDefault(t => Same(t.Title, nameOrText)) is Page tab)
            {
                Device.Record("tap: " + nameOrText);
                Guard(() => tabs.CurrentPage = tab);          // a tab of the tab bar
                Check();
                return;
            }
            if (target == null && toolbar == null) throw new InvalidOperationException($"phone: nothing to tap named or reading '{nameOrText}' on {Describe(page)}");
            Device.Record("tap: " + nameOrText);
            Guard(() =>
            {
                switch (target)
                {
                    case null: ((IMenuItemController)toolbar).Activate(); break;
                    case Button b: b.SendClicked(); break;
                    case ImageButton ib: ((IButtonController)ib).SendClicked(); break;
                    case Label l when l.FormattedText != null && Tappable(l) == null:
                        var span = l.FormattedText.Spans.First(sp => sp.Text == nameOrText);
                        foreach (var g in span.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(l);
                        break;
                    default:
                        var v = Tappable(target) ?? throw new InvalidOperationException($"phone: '{nameOrText}' is not tappable");
                        foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(v);
                        break;
                }
            });
            Check();
        }

        /// A ListView row showing the text (rows are made from the ListView's template as a renderer would).
        (ListView, int, Cell)? Row(string text)
        {
            foreach (var list in Elements().OfType<ListView>().Where(l => !l.IsGroupingEnabled))
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < rows.Count; i++)
                {
                    var cell = rows[i];
                    var texts = cell is TextCell t ? new[] { t.Text, t.Detail }
                        : (cell as ViewCell)?.View?.Descendants().OfType<Label>().Select(l => l.Text).Append((cell as ViewCell).View is Label v ? v.Text : null);
                    if (texts != null && texts.Any(x => Same(x, text))) return (list, i, cell);
                }
            }
            return null;
        }

        /// A CollectionView item showing the text, its view made from the item template (or template selector) and
        /// bound to the item as a renderer would make it.
        View Item(string text)
        {
            foreach (var list in Elements().OfType<CollectionView>())
                foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
                {
                    var template = list.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, list) : list.ItemTemplate;
                    if (!(template?.CreateContent() is View view)) continue;
                    view.Parent = list;
                    view.BindingContext = item;
                    if (new Element[] { view }.Concat(view.Descendants()).OfType<Label>().Any(l => Same(l.Text, text))) return view;
                    view.Parent = null;
                }
            return null;
        }

        /// Opens the menu of the MasterDetailPage (FlyoutPage) the front page is in, as a swipe from the edge does.
        public void OpenMenu()
        {
            var flyout = Pages(CurrentPage).OfType<FlyoutPage>().FirstOrDefault() ?? throw new InvalidOperationException("phone: no menu here");
            Device.Record("menu");
            Guard(() => flyout.IsPresented = true);
            Check();
        }

        static IEnumerable<Page> Pages(Page page) { for (Element e = page; e is Page p; e = e.Parent) yield return p; }

        /// Texts as the user reads them: a button may show its text in capitals.
        /// A text as shown, its lines read as one (a line of input has no line breaks).
        static bool Same(string shown, string text) =>
            string.Equals(shown == null ? null : System.Text.RegularExpressions.Regex.Replace(shown, @"\s+", " ").Trim(), text, StringComparison.OrdinalIgnoreCase);

        static string Text(Element e) => e switch { Button b => b.Text, Label l => l.Text, _ => null };

        static View Tappable(Element e)
        {
            for (; e is View v; e = e.Parent) if (v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return v;
            return null;
        }

        /// Types into an Entry, Editor or SearchBar found by x:Name (its own or a wrapping view's), placeholder or
        /// the label beside it; done: then the keyboard's return key (an Entry's Completed and ReturnCommand); leave: the
        /// field is focused as it is typed into and left after (its Focused, then Unfocused).
        public void Type(string nameOrLabel, string text, bool done = false, bool leave = false)
        {
            var target = Field(nameOrLabel);
            Device.Record($"type: {nameOrLabel}");
            Guard(() =>
            {
                if (leave) target.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                target.Text = text;
                if (done && target is Entry e) e.SendCompleted();
                if (leave) target.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
            Check();
        }

        /// Types on the keyboard: the field is focused as a tap does, each key is added at the end of its text (its own
        /// TextChanged; '<' is the delete key, which removes the last character), then the field is left.
        public void Keys(string nameOrLabel, string keys)
        {
            var target = Field(nameOrLabel);
            Device.Record($"keys: {nameOrLabel}");
            Guard(() =>
            {
                target.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                foreach (var key in keys)
                {
                    var text = target.Text ?? "";
                    target.Text = key != '<' ? text + key : text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                }
                target.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
            Check();
        }

        /// An Entry, Editor or SearchBar found by x:Name (its own or a wrapping view's), placeholder or the label beside it.
        InputView Field(string nameOrLabel)
        {
            InputView Inside(Element e) => e as InputView ?? e?.Descendants().OfType<InputView>().FirstOrDefault();
            InputView Beside(Label l) { for (Element e = l?.Parent; e != null && !(e is Page); e = e.Parent) if (Inside(e) is InputView i) return i; return null; }
            return Inside(Find<Element>(nameOrLabel))
                ?? Elements().OfType<InputView>().FirstOrDefault(i => Same(i.Placeholder, nameOrLabel))
                ?? Beside(Elements().OfType<Label>().FirstOrDefault(l => Same(l.Text, nameOrLabel)))
                ?? throw new InvalidOperationException($"phone: no entry named or reading '{nameOrLabel}' on {Describe(CurrentPage)}");
        }

        /// Picks the item showing the text in a list that drops down (a picker, or a combo box's list).
        public void Choose(string text)
        {
            int Index(Picker p) => p.Items.ToList().FindIndex(i => Same(i, text));
            var picker = Elements().OfType<Picker>().FirstOrDefault(p => p.IsEnabled && Index(p) >= 0)
                ?? throw new InvalidOperationException($"phone: no list offering '{text}' on {Describe(CurrentPage)}");
            Device.Record("choose: " + text);
            Guard(() => picker.SelectedIndex = Index(picker));
            Check();
        }

        /// The oldest alert still waiting for an answer, or null.
        public AlertArguments OpenAlert => Platform.Dialogs.Alerts.FirstOrDefault(a => !a.Result.Task.IsCompleted);
        public ActionSheetArguments OpenActionSheet => Platform.Dialogs.ActionSheets.FirstOrDefault(a => !a.Result.Task.IsCompleted);

        /// Answers the waiting alert (accept: its Accept button, else Cancel).
        public void AnswerAlert(bool accept)
        {
            var alert = OpenAlert ?? throw new InvalidOperationException("phone: no alert is open");
            Device.Record($"answer: {(accept ? alert.Accept : alert.Cancel ?? alert.Accept)}");
            Guard(() => alert.SetResult(accept));
            Check();
        }

        /// Picks a button of the waiting action sheet.
        public void AnswerActionSheet(string button)
        {
            var sheet = OpenActionSheet ?? throw new InvalidOperationException("phone: no action sheet is open");
            Device.Record("answer: " + button);
            Guard(() => sheet.SetResult(button));
            Check();
        }

        /// The system back button.
        public void Back()
        {
            Device.Record("back");
            Guard(() =>
            {
                var popups = PopupNavigation.Instance.PopupStack;
                var modals = App.MainPage?.Navigation.ModalStack;
                if (popups.Count > 0) { if (!popups[popups.Count - 1].SendBackButtonPressed()) PopupNavigation.Instance.PopAsync(); }
                else if (modals?.Count > 0) { if (!modals[modals.Count - 1].SendBackButtonPressed()) App.MainPage.Navigation.PopModalAsync(); }
                else App.MainPage?.SendBackButtonPressed();
            });
            Check();
        }

        public void Dispose()
        {
            PopupNavigation.Instance.Pushed -= OnPopup;
            PopupNavigation.Instance.Popped -= OnPopup;
            Device.Dispose();
        }
    }
}
