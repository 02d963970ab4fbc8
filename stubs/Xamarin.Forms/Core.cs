// Stands for Xamarin.Forms' core: bindable objects and bindings, elements, commands, DependencyService,
// MessagingCenter, Device, and the small types the app uses. Only what this app calls; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        object context;
        bool contextSet;
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        public object BindingContext
        {
            get => context;
            set { contextSet = true; SetContext(value); }
        }

        internal void Inherit(object value) { if (!contextSet) SetContext(value); }

        void SetContext(object value)
        {
            if (ReferenceEquals(context, value)) return;
            context = value;
            foreach (var b in Bindings.ToList()) b.Apply();
            foreach (var c in Kids) c?.Inherit(value);
            OnPropertyChanged(nameof(BindingContext));
        }

        internal virtual IEnumerable<BindableObject> Kids => Enumerable.Empty<BindableObject>();

        /// <summary>
        /// Binds a public CLR property found by name through reflection, unlike Xamarin.Forms,
        /// which binds a BindableProperty; an unknown name throws ArgumentException, and a binding
        /// already on that property is detached and replaced.
        /// </summary>
        public void SetBinding(string property, BindingBase binding)
        {
            Bindings.RemoveAll(b => { if (b.Property.Name != property) return false; b.Detach(); return true; });
            var e = new BindingExpression(this, GetType().GetProperty(property) ?? throw new ArgumentException("no property " + property), (Binding)binding);
            Bindings.Add(e);
            e.Apply();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public enum BindingMode { Default, OneWay, TwoWay }

    public class Binding : BindingBase
    {
        public Binding(string path) { Path = path; }
        public string Path { get; set; }
        public object Source { get; set; }

        // The value of Path on o (a dotted path follows each step; "." or empty is o itself).
        internal object Eval(object o)
        {
            foreach (var step in Steps)
                o = o?.GetType().GetProperty(step)?.GetValue(o);
            return o;
        }

        internal string[] Steps => string.IsNullOrEmpty(Path) || Path == "." ? new string[0] : Path.Split('.');
    }

    // A binding set on a target property: follows its source (each step of the path when it raises PropertyChanged)
    // and, TwoWay, sends the target's changes back.
    sealed class BindingExpression
    {
        readonly BindableObject target;
        internal readonly PropertyInfo Property;
        readonly Binding binding;
        readonly object fallback;
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object leaf;
        bool busy;

        public BindingExpression(BindableObject target, PropertyInfo property, Binding binding)
        {
            this.target = target; Property = property; this.binding = binding;
            fallback = property.GetValue(target);
            var mode = binding.Mode;
            // The Default mode comes from a fixed list of property names here, not from each
            // BindableProperty's own default mode as in Xamarin.Forms.
            if (mode == BindingMode.TwoWay || mode == BindingMode.Default && (target is Entry || target is SearchBar) && property.Name == "Text"
                || mode == BindingMode.Default && new[] { "IsToggled", "SelectedIndex", "SelectedItem" }.Contains(property.Name))
                target.PropertyChanged += (s, e) => { if (e.PropertyName == Property.Name) Back(); };
        }

        public void Detach()
        {
            foreach (var (s, h) in subs) s.PropertyChanged -= h;
            subs.Clear();
        }

        public void Apply()
        {
            if (busy) return;
            Detach();
            object o = binding.Source ?? target.BindingContext;
            var steps = binding.Steps;
            leaf = null;
            for (int i = 0; i < steps.Length && o != null; i++)
            {
                if (o is INotifyPropertyChanged n)
                {
                    var step = steps[i];
                    PropertyChangedEventHandler h = (s, e) => { if (e.PropertyName == step || string.IsNullOrEmpty(e.PropertyName)) Apply(); };
                    n.PropertyChanged += h;
                    subs.Add((n, h));
                }
                if (i == steps.Length - 1) leaf = o;
                o = o.GetType().GetProperty(steps[i])?.GetValue(o);
            }
            bool resolved = binding.Source != null || target.BindingContext != null;
            busy = true;
            try { Property.SetValue(target, resolved ? Convert(o) : fallback); }
            finally { busy = false; }
        }

        object Convert(object v)
        {
            var t = Property.PropertyType;
            if (t == typeof(string) && binding.StringFormat != null) return string.Format(binding.StringFormat, v);
            if (v == null) return t.IsValueType ? fallback : null;
            return Xaml.XamlLoader.ConvertTo(v, t);
        }

        void Back()
        {
            if (busy || leaf == null) return;
            var p = leaf.GetType().GetProperty(binding.Steps.Last());
            if (p == null || !p.CanWrite) return;
            busy = true;
            try { p.SetValue(leaf, Xaml.XamlLoader.ConvertTo(Property.GetValue(target), p.PropertyType)); }
            finally { busy = false; }
        }
    }

    public class Element : BindableObject
    {
        Element parent;
        internal string XName;
        internal Dictionary<string, object> NameScope;

        public Element Parent
        {
            get => parent;
            set { parent = value; if (value != null) Inherit(value.BindingContext); }
        }

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null) return e.NameScope.TryGetValue(name, out var o) ? o : null;
            return null;
        }

        internal T Adopt<T>(T child) where T : Element
        {
            if (child != null) child.Parent = this;
            return child;
        }
    }

    // A collection that tells its owner what is added (children get their parent, triggers attach).
    public class ElementCollection<T> : Collection<T>
    {
        readonly Action<T> added;
        internal ElementCollection(Action<T> added) { this.added = added; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added?.Invoke(item); }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        public Command(Action execute) : this(_ => execute()) { }
        public Command(Action<object> execute) { this.execute = execute; }
        /// <summary>
        /// CanExecute is always true and CanExecuteChanged never fires in this stub; Xamarin.Forms'
        /// Command can also take a canExecute function and raises the event on ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute(parameter);
    }

    public abstract class ImageSource
    {
        public static implicit operator ImageSource(string file) => file == null ? null : new FileImageSource { File = file };
        /// <summary>
        /// Drops the stream function; Xamarin.Forms keeps it to load the image from.
        /// </summary>
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource();
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public class StreamImageSource : ImageSource
    {
        public override string ToString() => "(image)";
    }

    /// <summary>
    /// Holds no color values in this stub, unlike Xamarin.Forms' Color with its red, green, blue
    /// and alpha.
    /// </summary>
    public struct Color { }

    /// <summary>
    /// Only End exists here, as value 0; Xamarin.Forms has MakeVisible, Start, Center and End, with
    /// End as 3.
    /// </summary>
    public enum ScrollToPosition { End }
    public enum MasterBehavior { Default, SplitOnPortrait }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    // Get<T>: one instance per type, from RegisterSingleton or [assembly: Dependency] in the loaded assemblies; null when none.
    public static class DependencyService
    {
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void RegisterSingleton<T>(T instance) where T : class { lock (types) instances[typeof(T)] = instance; }

        internal static void Clear()
        {
            lock (types) { types.Clear(); instances.Clear(); scanned.Clear(); }
        }

        public static T Get<T>() where T : class
        {
            lock (types)
            {
                if (instances.TryGetValue(typeof(T), out var o)) return (T)o;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (scanned.Add(a) && !a.IsDynamic)
                        foreach (var d in a.GetCustomAttributes<DependencyAttribute>()) types.Add(d.Implementor);
                var impl = types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                var inst = instances.Values.FirstOrDefault(i => i.GetType() == impl) ?? Activator.CreateInstance(impl, true);
                instances[typeof(T)] = inst;
                return (T)inst;
            }
        }
    }

    // Subscriptions by (message, sender type, argument type); subscribers held weakly, as Xamarin.Forms does.
    public static class MessagingCenter
    {
        class Sub
        {
            public string Key;
            public WeakReference Subscriber, Target;
            public object StrongTarget;
            public MethodInfo Method;
            public object Source;
        }

        static readonly List<Sub> subs = new List<Sub>();

        static string Key(string message, Type sender, Type args) => message + "|" + sender.FullName + "|" + args?.FullName;

        static void Add(object subscriber, string key, Delegate callback, object source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            var t = callback.Target;
            lock (subs) subs.Add(new Sub
            {
                Key = key, Subscriber = new WeakReference(subscriber), Method = callback.Method, Source = source,
                Target = new WeakReference(t), StrongTarget = ReferenceEquals(t, subscriber) ? null : t,
            });
        }

        static void Raise(string key, object sender, params object[] args)
        {
            List<Sub> now;
            lock (subs)
            {
                subs.RemoveAll(s => !s.Subscriber.IsAlive);
                now = subs.Where(s => s.Key == key && (s.Source == null || s.Source == sender)).ToList();
            }
            foreach (var s in now)
            {
                var t = s.Target.Target;
                if (t == null && !s.Method.IsStatic) continue;
                try { s.Method.Invoke(t, args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        internal static void Clear() { lock (subs) subs.Clear(); }

        static void Remove(object subscriber, string key)
        {
            lock (subs) subs.RemoveAll(s => s.Key == key && s.Subscriber.Target == subscriber);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add(subscriber, Key(message, typeof(TSender), null), callback, source);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(subscriber, Key(message, typeof(TSender), typeof(TArgs)), callback, source);
        public static void Send<TSender>(TSender sender, string message) where TSender : class =>
            Raise(Key(message, typeof(TSender), null), sender, sender);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
            Raise(Key(message, typeof(TSender), typeof(TArgs)), sender, sender, args);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, Key(message, typeof(TSender), null));
    }

    public static class Device
    {
        // Set by the host (stand-in: settable).
        public static string RuntimePlatform { get; set; } = "Android";

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        // The callback runs on the main thread every interval while it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(_ => MainThread.Post(() => { if (callback()) StartTimer(interval, callback); }));

        public static void OpenUri(Uri uri) => User.Show("uri", uri.ToString());
    }
}
