// Stands for Xamarin.Forms' views, layouts, cells, templates and triggers: plain objects with the state and
// events the app uses; a platform renderer's part (a click, a toggle, a row tapped) is done through public calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        bool visible = true, enabled = true;
        public bool IsVisible { get => visible; set => Set(ref visible, value); }
        public bool IsEnabled { get => enabled; set => Set(ref enabled, value); }
        public IList<TriggerBase> Triggers { get; }

        public VisualElement() { Triggers = new ElementCollection<TriggerBase>(t => t.Attach(this)); }
    }

    public class View : VisualElement { }

    public abstract class Layout : View
    {
        public IList<View> Children { get; }
        protected Layout() { Children = new ElementCollection<View>(v => Adopt(v)); }
        internal override IEnumerable<BindableObject> Kids => Children;
    }

    public class StackLayout : Layout { }
    public class Grid : Layout { }
    public class BoxView : View { }

    public class ContentView : View
    {
        View content;
        public View Content { get => content; set => Set(ref content, Adopt(value)); }
        internal override IEnumerable<BindableObject> Kids => new[] { content };
    }

    public class Frame : ContentView { }
    public class ScrollView : ContentView { }

    public class Label : View
    {
        string text;
        public string Text { get => text; set => Set(ref text, value); }
    }

    public class Entry : View
    {
        string text, placeholder;
        bool password;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Placeholder { get => placeholder; set => Set(ref placeholder, value); }
        public bool IsPassword { get => password; set => Set(ref password, value); }
        /// <summary>
        /// Not enforced here; in Xamarin.Forms the platform limits typed text to this length.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;

        public string Text
        {
            get => text;
            set { var old = text; if (Set(ref text, value)) TextChanged?.Invoke(this, new TextChangedEventArgs(old, value)); }
        }
    }

    public class SearchBar : Entry { }

    public class Button : View
    {
        string text;
        public string Text { get => text; set => Set(ref text, value); }
        /// <summary>
        /// Setting it leaves IsEnabled alone; Xamarin.Forms ties a button's IsEnabled to the
        /// command's CanExecute.
        /// </summary>
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;

        /// <summary>
        /// Clicks even when IsEnabled is false and raises Clicked before running Command; in
        /// Xamarin.Forms a disabled button does not click and the command runs before Clicked.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class ImageButton : View
    {
        ImageSource source;
        public ImageSource Source { get => source; set => Set(ref source, value); }
        public event EventHandler Clicked;
        /// <summary>
        /// Raises Clicked even when IsEnabled is false, which a Xamarin.Forms ImageButton does not.
        /// </summary>
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Image : View
    {
        ImageSource source;
        public ImageSource Source { get => source; set => Set(ref source, value); }
    }

    public class Switch : View
    {
        bool toggled;
        public event EventHandler<ToggledEventArgs> Toggled;
        public bool IsToggled { get => toggled; set { if (Set(ref toggled, value)) Toggled?.Invoke(this, new ToggledEventArgs(value)); } }
    }

    public class ActivityIndicator : View
    {
        bool running;
        public bool IsRunning { get => running; set => Set(ref running, value); }
    }

    public class Picker : View
    {
        IList items;
        int index = -1;
        object selected;
        public string Title { get; set; }
        public BindingBase ItemDisplayBinding { get; set; }
        public event EventHandler SelectedIndexChanged;

        public IList ItemsSource
        {
            get => items;
            set
            {
                if (items is INotifyCollectionChanged o) o.CollectionChanged -= Changed;
                Set(ref items, value);
                if (value is INotifyCollectionChanged n) n.CollectionChanged += Changed;
                Changed(null, null);
            }
        }

        void Changed(object s, NotifyCollectionChangedEventArgs e) =>
            SelectedIndex = items != null && index < items.Count ? index : -1;

        public int SelectedIndex
        {
            get => index;
            set
            {
                value = items == null ? -1 : Math.Max(-1, Math.Min(value, items.Count - 1));
                var item = value < 0 ? null : items[value];
                bool changed = Set(ref index, value);
                Set(ref selected, item, nameof(SelectedItem));
                if (changed) SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem
        {
            get => selected;
            set => SelectedIndex = items?.IndexOf(value) ?? -1;
        }

        internal string Display(object item) => ((ItemDisplayBinding as Binding)?.Eval(item) ?? item)?.ToString();
    }

    public abstract class Cell : Element { }

    public class ViewCell : Cell
    {
        View view;
        public View View { get => view; set => view = Adopt(value); }
        internal override IEnumerable<BindableObject> Kids => new[] { view };
    }

    // Instantiated per item (the XAML loader gives it the content to build).
    public class DataTemplate
    {
        readonly Func<object> create;
        public DataTemplate(Func<object> loadTemplate) { create = loadTemplate; }
        public object CreateContent() => create();
    }

    public class ListView : View
    {
        IEnumerable items;
        object selected;
        bool refreshing;
        List<(Element cell, object item, object group, bool header)> rows;

        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public BindingBase GroupDisplayBinding { get; set; }
        public bool IsGroupingEnabled { get; set; }
        public ICommand RefreshCommand { get; set; }
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource
        {
            get => items;
            set
            {
                if (items is INotifyCollectionChanged o) o.CollectionChanged -= Changed;
                Set(ref items, value);
                if (value is INotifyCollectionChanged n) n.CollectionChanged += Changed;
                Changed(null, null);
            }
        }

        void Changed(object s, NotifyCollectionChangedEventArgs e)
        {
            foreach (var r in rows ?? new List<(Element, object, object, bool)>())
            {
                Unbind(r.cell);
                if (r.header && r.group is INotifyCollectionChanged g) g.CollectionChanged -= Changed;
            }
            rows = null;
        }

        static void Unbind(BindableObject o)
        {
            if (o == null) return;
            foreach (var b in o.Bindings) b.Detach();
            foreach (var k in o.Kids) Unbind(k);
        }

        public object SelectedItem
        {
            get => selected;
            set
            {
                if (Set(ref selected, value))
                    ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }

        public bool IsRefreshing { get => refreshing; set => Set(ref refreshing, value); }

        public void BeginRefresh()
        {
            IsRefreshing = true;
            RefreshCommand?.Execute(null);
        }

        public void EndRefresh() => IsRefreshing = false;

        /// <summary>
        /// Does nothing here; Xamarin.Forms scrolls the list to the item.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        // The rows as a platform list would show them: a cell per item (and per group header), bound to it.
        internal List<(Element cell, object item, object group, bool header)> Rows()
        {
            if (rows != null) return rows;
            rows = new List<(Element, object, object, bool)>();
            if (IsGroupingEnabled)
                foreach (var g in (items ?? new object[0]).Cast<object>())
                {
                    rows.Add((Make(GroupHeaderTemplate, g, GroupDisplayBinding), g, g, true));
                    if (g is INotifyCollectionChanged n) n.CollectionChanged += Changed;
                    foreach (var i in (IEnumerable)g) rows.Add((Make(ItemTemplate, i, null), i, g, false));
                }
            else
                foreach (var i in (items ?? new object[0])) rows.Add((Make(ItemTemplate, i, null), i, null, false));
            return rows;
        }

        Element Make(DataTemplate template, object item, BindingBase display)
        {
            var cell = template?.CreateContent() as Element
                ?? new ViewCell { View = new Label { Text = ((display as Binding)?.Eval(item) ?? item)?.ToString() } };
            Adopt(cell);
            cell.BindingContext = item;
            return cell;
        }

        // A row tapped: selects its item, then raises ItemTapped.
        internal void Tap(object item)
        {
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }
    }

    public abstract class TriggerBase
    {
        internal abstract void Attach(VisualElement element);
    }

    public class EventTrigger : TriggerBase
    {
        public string Event { get; set; }
        public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();

        internal override void Attach(VisualElement element)
        {
            var ev = element.GetType().GetEvent(Event) ?? throw new InvalidOperationException("no event " + Event);
            EventHandler h = (s, e) => { foreach (var a in Actions) a.DoInvoke(s); };
            ev.AddEventHandler(element, Delegate.CreateDelegate(ev.EventHandlerType, h.Target, h.Method));
        }
    }

    public abstract class TriggerAction
    {
        internal abstract void DoInvoke(object sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected abstract void Invoke(T sender);
        internal override void DoInvoke(object sender) => Invoke((T)sender);
    }

    public class ToolbarItem : Element
    {
        string text;
        public string Text { get => text; set => Set(ref text, value); }
        public event EventHandler Clicked;
        public void Activate() => Clicked?.Invoke(this, EventArgs.Empty);
    }
}
