// Stands for Xamarin.Forms' Application, pages and navigation. A page appears (OnAppearing, container first)
// when it becomes shown and disappears when it stops being shown; dialogs go to the stand-in's user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        Page main;
        internal readonly List<Page> Modals = new List<Page>();
        internal bool Loaded;
        List<Page> shown = new List<Page>();

        public Application() { Current = this; }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => main;
            set { main = value; if (value != null) value.Parent = this; Refresh(); }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        internal void Start()
        {
            OnStart();
            Loaded = true;
            Refresh();
        }

        // The pages now shown (the top modal, else MainPage; each container with what it shows):
        // those no longer shown disappear, then those newly shown appear, container first.
        internal void Refresh()
        {
            if (!Loaded) return;
            var now = new List<Page>();
            (Modals.LastOrDefault() ?? main)?.Shown(now);
            var gone = shown.Except(now).Reverse().ToList();
            var come = now.Except(shown).ToList();
            shown = now;
            foreach (var p in gone) p.SendDisappearing();
            foreach (var p in come) p.SendAppearing();
        }

        // The app is closed (its activity ends): the shown pages disappear, then it sleeps.
        internal void Stop()
        {
            foreach (var p in Enumerable.Reverse(shown)) p.SendDisappearing();
            shown.Clear();
            Loaded = false;
            OnSleep();
        }

        internal static void Changed() => Current?.Refresh();
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    public class Page : VisualElement
    {
        string title;
        public string Title { get => title; set => Set(ref title, value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public INavigation Navigation { get; }

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(t => Adopt(t));
            Navigation = new Nav(this);
        }

        internal virtual void Shown(List<Page> list) => list.Add(this);

        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        protected virtual bool OnBackButtonPressed()
        {
            if (!(Parent is Application app) || app.MainPage == this) return false;
            Navigation.PopModalAsync();
            return true;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => User.Ask("alert", title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await User.Ask("alert", title, message, accept, cancel) == accept;

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
            User.Ask("sheet", title, null, buttons.Concat(new[] { destruction, cancel }).Where(b => !string.IsNullOrEmpty(b)).ToArray());

        class Nav : INavigation
        {
            readonly Page page;
            public Nav(Page page) { this.page = page; }

            NavigationPage Stack()
            {
                for (Element e = page; e != null; e = e.Parent)
                    if (e is NavigationPage n) return n;
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }

            public Task PushAsync(Page p) => Stack().PushAsync(p);
            public Task<Page> PopAsync() => Stack().PopAsync();

            /// <summary>
            /// Returns a completed task with no animation, unlike Xamarin.Forms, which animates a
            /// modal push by default.
            /// </summary>
            public Task PushModalAsync(Page p)
            {
                var app = Application.Current;
                p.Parent = app;
                app.Modals.Add(p);
                app.Refresh();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                var app = Application.Current;
                var p = app.Modals.LastOrDefault();
                if (p == null) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
                app.Modals.Remove(p);
                app.Refresh();
                return Task.FromResult(p);
            }
        }
    }

    public class ContentPage : Page
    {
        View content;
        public View Content { get => content; set => Set(ref content, Adopt(value)); }
        internal override IEnumerable<BindableObject> Kids => new BindableObject[] { content }.Concat(ToolbarItems);
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Stack.Add(Adopt(root)); }

        public Page CurrentPage => Stack.LastOrDefault();
        internal override IEnumerable<BindableObject> Kids => Stack;

        internal override void Shown(List<Page> list)
        {
            list.Add(this);
            CurrentPage?.Shown(list);
        }

        public Task PushAsync(Page page)
        {
            Stack.Add(Adopt(page));
            OnPropertyChanged(nameof(CurrentPage));
            Application.Changed();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (Stack.Count < 2) return Task.FromResult<Page>(null);
            var p = CurrentPage;
            Stack.Remove(p);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Changed();
            return Task.FromResult(p);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Count > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    public class MasterDetailPage : Page
    {
        Page master, detail;
        bool presented;

        public Page Master { get => master; set => Set(ref master, Adopt(value)); }

        public Page Detail
        {
            get => detail;
            set { if (Set(ref detail, Adopt(value))) Application.Changed(); }
        }

        public bool IsPresented { get => presented; set => Set(ref presented, value); }
        /// <summary>
        /// Stored only; nothing here splits or overlays the master by it, as Xamarin.Forms does on
        /// larger screens.
        /// </summary>
        public MasterBehavior MasterBehavior { get; set; }
        internal override IEnumerable<BindableObject> Kids => new[] { master, detail };

        internal override void Shown(List<Page> list)
        {
            list.Add(this);
            detail?.Shown(list);
            master?.Shown(list);
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && master?.SendBackButtonPressed() == true) return true;
            if (detail?.SendBackButtonPressed() == true) return true;
            return base.OnBackButtonPressed();
        }
    }
}
