// Stand-in only (no Xamarin.Forms counterpart): what the platform does around the app. The main thread,
// the user who answers dialogs, and the screen: the visible page printed as text and driven through the
// calls a platform renderer makes. The host (stubs/Host) and the tests use these.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.StandIn
{
    // The app's one main (UI) thread: a queue with a SynchronizationContext, so await continuations,
    // BackgroundWorker events, Device.BeginInvokeOnMainThread and Device.StartTimer run on it.
    public static class MainThread
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread thread;
        static bool executing;
        static long last;
        static int ops;

        // An exception that escapes a posted callback or an async void handler (default: printed to stderr).
        public static Action<Exception> Unhandled { get; set; } = e => Console.Error.WriteLine("Unhandled exception on the main thread: " + e);

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Start()
        {
            lock (queue)
            {
                if (thread != null) return;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            while (true)
            {
                Action a;
                lock (queue)
                {
                    while (queue.Count == 0) Monitor.Wait(queue);
                    a = queue.Dequeue();
                    executing = true;
                }
                try { a(); }
                catch (Exception e) { Unhandled?.Invoke(e); }
                lock (queue) { executing = false; last = clock.ElapsedMilliseconds; }
            }
        }

        public static void Post(Action action)
        {
            Start();
            lock (queue)
            {
                queue.Enqueue(action);
                last = clock.ElapsedMilliseconds;
                Monitor.PulseAll(queue);
            }
        }

        // Runs action on the main thread and waits for it; its exception is thrown here.
        public static void Run(Action action)
        {
            if (IsMainThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        // Runs action on the main thread, waits for its synchronous part, and returns its task.
        public static T Get<T>(Func<T> func)
        {
            T r = default;
            Run(() => { r = func(); });
            return r;
        }

        // Waits until the main thread has had nothing to do for quietMs and no async handler (async void,
        // BackgroundWorker) is still running, unless one waits for the user. False when maxMs passed first.
        public static bool Settle(int quietMs = 300, int maxMs = 10000)
        {
            if (IsMainThread) return false;
            var start = clock.ElapsedMilliseconds;
            while (clock.ElapsedMilliseconds - start < maxMs)
            {
                lock (queue)
                    if (queue.Count == 0 && !executing && clock.ElapsedMilliseconds - last >= quietMs && (ops == 0 || User.Waiting > 0))
                        return true;
                Thread.Sleep(10);
            }
            return false;
        }

        sealed class Context : SynchronizationContext
        {
            /// <summary>
            /// The base SynchronizationContext queues a posted callback to the thread pool; this
            /// one puts it on the main thread's queue instead, so an await continuation captured on
            /// the main thread resumes there.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            /// <summary>
            /// The base Send runs the callback on the calling thread. This one runs it on the main
            /// thread, blocks until it ends, and rethrows its exception to the caller.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            /// <summary>
            /// The base OperationStarted and OperationCompleted do nothing. Here they count async
            /// void methods and BackgroundWorker operations still running, and Settle waits on that
            /// count through ops == 0.
            /// </summary>
            public override void OperationStarted() => Interlocked.Increment(ref ops);
            public override void OperationCompleted() => Interlocked.Decrement(ref ops);
            /// <summary>
            /// The base CreateCopy returns a plain new SynchronizationContext, which would post to
            /// the thread pool. Returning this keeps every copy posting to the main thread's queue.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    // The user of the phone: sees what pops up and answers it. The host supplies a console user, tests a scripted one.
    //   Ask(kind, title, message, buttons) shows a dialog; its task completes with the user's answer, null = cancelled (back):
    //     "alert"   DisplayAlert, UserDialogs.AlertAsync: buttons [accept] or [accept, cancel]; answer: a button's text
    //     "sheet"   DisplayActionSheet: buttons = the choices, then destruction and cancel when given; answer: the one chosen
    //     "confirm" UserDialogs.ConfirmAsync: buttons [ok, cancel]; answer: a button's text
    //     "prompt"  UserDialogs.PromptAsync: buttons [ok, cancel]; answer: the text entered and confirmed
    //   Show(kind, text): "toast" (Plugin.Toast), "uri" (Device.OpenUri: a link opened in the browser).
    public interface IUser
    {
        Task<string> Ask(string kind, string title, string message, params string[] buttons);
        void Show(string kind, string text);
    }

    public static class User
    {
        static int waiting;

        public static IUser Current { get; set; }

        // Dialogs shown and not answered yet.
        public static int Waiting => waiting;

        public static async Task<string> Ask(string kind, string title, string message, params string[] buttons)
        {
            var user = Current ?? throw new InvalidOperationException("No user (Xamarin.Forms.StandIn.User.Current) to answer " + kind + " " + title);
            Interlocked.Increment(ref waiting);
            try { return await user.Ask(kind, title, message, buttons); }
            finally { Interlocked.Decrement(ref waiting); }
        }

        public static void Show(string kind, string text)
        {
            if (Current != null) Current.Show(kind, text);
            else Console.WriteLine(kind + ": " + text);
        }
    }

    // The screen: the visible page as text, and the user's touches. Every call runs on the main thread; a touch on
    // nothing that matches throws InvalidOperationException.
    public static class Screen
    {
        static Application App => Application.Current ?? throw new InvalidOperationException("No application");

        // Closes and forgets the previous app (before another boots in the same process): the application (its shown
        // pages disappear), MessagingCenter's subscriptions, DependencyService's registrations and instances.
        public static void Reset() => MainThread.Run(() =>
        {
            Application.Current?.Stop();
            Application.Current = null;
            MessagingCenter.Clear();
            DependencyService.Clear();
        });

        // Starts the app (OnStart) and shows its MainPage (it appears, container first).
        public static void Load(Application app) => MainThread.Run(() => app.Start());

        // The top modal page, else MainPage drilled down (MasterDetailPage: Master when presented, else Detail;
        // NavigationPage: CurrentPage).
        public static Page Visible => MainThread.Get(() => Shown);

        static Page Leaf(Page p)
        {
            while (true)
                if (p is MasterDetailPage m) p = m.IsPresented ? m.Master : m.Detail;
                else if (p is NavigationPage n) p = n.CurrentPage;
                else return p;
        }

        public static string Print() => MainThread.Get(() =>
        {
            var page = Shown;
            var sb = new StringBuilder();
            if (page == null) return "(no page)\n";
            sb.Append("== " + page.Title + " ==\n");
            if (page.ToolbarItems.Count > 0) sb.Append("toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => "[" + t.Text + "]")) + "\n");
            foreach (var e in Walk(page))
            {
                var line = Describe(e);
                if (line != null) sb.Append(line + "\n");
                if (e is ListView l)
                    foreach (var r in l.Rows())
                        sb.Append(r.header ? "  # " : Equals(r.item, l.SelectedItem) ? "  > " : "  - ").Append(Row(r.cell)).Append("\n");
            }
            return sb.ToString();
        });

        static IEnumerable<Element> Walk(Element e)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) yield break;
            if (!(e is Page)) yield return e;
            var kids = e is ContentPage c ? new[] { c.Content } : e is ListView ? new Element[0] : e.Kids.OfType<Element>();
            foreach (var k in kids)
                foreach (var d in Walk(k)) yield return d;
        }

        static string Named(Element e, string kind) => kind + (e.XName != null ? " " + e.XName : "");
        static string Off(Element e) => e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";

        static string Describe(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text == null ? null : Named(e, "label") + ": " + l.Text;
                case SearchBar s: return Named(e, "search") + ": \"" + s.Text + "\"" + (string.IsNullOrEmpty(s.Text) && s.Placeholder != null ? " (" + s.Placeholder + ")" : "") + Off(e);
                case Entry t:
                    return Named(e, "entry") + ": \"" + (t.IsPassword ? new string('*', t.Text?.Length ?? 0) : t.Text) + "\""
                        + (string.IsNullOrEmpty(t.Text) && t.Placeholder != null ? " (" + t.Placeholder + ")" : "") + (t.IsPassword ? " (password)" : "") + Off(e);
                case Switch s: return Named(e, "switch") + ": " + (s.IsToggled ? "on" : "off") + Off(e);
                case Picker p:
                    return Named(e, "picker") + ": " + (p.SelectedIndex < 0 ? "(" + p.Title + ")" : "\"" + p.Display(p.SelectedItem) + "\"")
                        + Off(e) + " choices: " + string.Join(" | ", (p.ItemsSource ?? new object[0]).Cast<object>().Select(p.Display));
                case Button b: return Named(e, "button") + ": [" + b.Text + "]" + Off(e);
                case ImageButton i: return Named(e, "imagebutton") + ": [" + i.Source + "]" + Off(e);
                case Image i: return Named(e, "image") + ": " + i.Source;
                case ActivityIndicator a: return a.IsRunning ? Named(e, "busy") : null;
                case ListView l: return Named(e, "list") + ":" + (l.IsRefreshing ? " (refreshing)" : "");
                default: return null;
            }
        }

        static string Row(Element cell) => string.Join(" | ", Walk(cell).Select(e =>
            e is Label l ? l.Text : e is Button b ? "[" + b.Text + "]" : e is ListView ? null : Describe(e)).Where(s => !string.IsNullOrEmpty(s)));

        static bool Is(string s, string q) => s != null && string.Equals(s.Trim(), q.Trim(), StringComparison.OrdinalIgnoreCase);

        static Page Shown => Leaf(App.Modals.LastOrDefault() ?? App.MainPage);

        static IEnumerable<Element> Find(string name) => Walk(Shown).Where(e => Is(e.XName, name));

        static T One<T>(string name) where T : VisualElement
        {
            var e = Find(name).OfType<T>().FirstOrDefault() ?? Walk(Shown).OfType<T>().FirstOrDefault(x => x is Entry t && Is(t.Placeholder, name))
                ?? throw new InvalidOperationException("No " + typeof(T).Name + " \"" + name + "\" on the screen");
            if (!e.IsEnabled) throw new InvalidOperationException(name + " is disabled");
            return e;
        }

        // A tap on a toolbar item, button or image button (by its text or x:Name), a list row (by a text it shows;
        // "ROW/BUTTON" for a button in a row) or an entry of the master menu.
        public static void Tap(string textOrName) => MainThread.Run(() =>
        {
            if (!TapOn(Shown, textOrName) && !(App.Modals.Count == 0 && App.MainPage is MasterDetailPage m && TapOn(m.Master, textOrName)))
                throw new InvalidOperationException("Nothing to tap: \"" + textOrName + "\"");
        });

        static bool TapOn(Page page, string q)
        {
            var t = page.ToolbarItems.FirstOrDefault(x => Is(x.Text, q));
            if (t != null) { t.Activate(); return true; }
            foreach (var e in Walk(page))
            {
                if (e is Button b && (Is(b.Text, q) || Is(b.XName, q))) return Click(b, b.SendClicked);
                if (e is ImageButton i && (Is(i.XName, q) || Is(i.Source?.ToString(), q))) return Click(i, i.SendClicked);
                if (e is ListView l)
                {
                    int slash = q.LastIndexOf('/');
                    foreach (var r in l.Rows().Where(r => !r.header))
                    {
                        var inRow = Walk(r.cell).ToList();
                        var rb = inRow.OfType<Button>().FirstOrDefault(x => Is(x.Text, q))
                            ?? (slash > 0 && inRow.Any(x => x is Label y && Is(y.Text, q.Substring(0, slash)))
                                ? inRow.OfType<Button>().FirstOrDefault(x => Is(x.Text, q.Substring(slash + 1))) : null);
                        if (rb != null) return Click(rb, rb.SendClicked);
                        if (Is(Row(r.cell), q) || inRow.Any(x => x is Label y && Is(y.Text, q)))
                            return Click(l, () => l.Tap(r.item));
                    }
                }
            }
            return false;
        }

        static bool Click(VisualElement e, Action click)
        {
            if (!e.IsEnabled) throw new InvalidOperationException("Disabled: " + (e.XName ?? e.GetType().Name));
            click();
            return true;
        }

        // Text typed into an entry or search bar (by x:Name or placeholder); MaxLength holds.
        public static void Type(string name, string text) => MainThread.Run(() =>
        {
            var e = One<Entry>(name);
            e.Text = text.Length > e.MaxLength ? text.Substring(0, e.MaxLength) : text;
        });

        public static void Toggle(string name) => MainThread.Run(() => { var s = One<Switch>(name); s.IsToggled = !s.IsToggled; });

        // A picker's item chosen by the text it shows, or by its index.
        public static void Pick(string name, string itemOrIndex) => MainThread.Run(() =>
        {
            var p = One<Picker>(name);
            var items = (p.ItemsSource ?? new object[0]).Cast<object>().Select(p.Display).ToList();
            int i = items.FindIndex(s => Is(s, itemOrIndex));
            if (i < 0 && !(int.TryParse(itemOrIndex, out i) && i >= 0 && i < items.Count))
                throw new InvalidOperationException("No item \"" + itemOrIndex + "\" in " + name);
            p.SelectedIndex = i;
        });

        // The hardware back button: an open menu closes, else the top modal page or MainPage handles it
        // (OnBackButtonPressed; a modal page pops itself). False when nothing handled it (the app would go to the background).
        public static bool Back() => MainThread.Get(() =>
        {
            var modal = App.Modals.LastOrDefault();
            if (modal == null && App.MainPage is MasterDetailPage m && m.IsPresented) { m.IsPresented = false; return true; }
            return (modal ?? App.MainPage)?.SendBackButtonPressed() == true;
        });

        // The navigation bar's back arrow: pops the shown navigation page; on its root page (under a master menu) the
        // arrow is the menu button.
        public static void Up() => MainThread.Run(() =>
        {
            Page p = App.Modals.LastOrDefault() ?? App.MainPage;
            NavigationPage nav = null;
            MasterDetailPage md = null;
            while (p != null)
                if (p is MasterDetailPage m) { md = m; p = m.IsPresented ? null : m.Detail; }
                else if (p is NavigationPage n) { nav = n; p = n.CurrentPage; }
                else p = null;
            if (nav != null && nav.Stack.Count > 1) nav.PopAsync();
            else if (md != null && !md.IsPresented) md.IsPresented = true;
            else throw new InvalidOperationException("No back arrow on the screen");
        });

        // Opens the master menu (the shown MasterDetailPage is presented).
        public static void Menu() => MainThread.Run(() =>
        {
            if (App.Modals.Count > 0 || !(App.MainPage is MasterDetailPage m)) throw new InvalidOperationException("No menu on the screen");
            m.IsPresented = true;
        });
    }
}
