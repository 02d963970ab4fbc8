// Stands for Xamarin.Forms.Xaml: the run-time XAML loader that generated InitializeComponent() calls, and
// XamlCompilationAttribute. It builds the tree under the given root; what only styles or lays out is dropped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Loads XAML embedded in an assembly into a page at run time: LoadFromXaml finds the text by
    /// its x:Class, then XamlLoader walks the elements, creating children and setting attributes
    /// and property elements, and defers bindings and references until the whole tree and its
    /// x:Name table exist.
    /// </summary>
    [Flags]
    public enum XamlCompilationOptions { Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, string>> cache = new Dictionary<Assembly, Dictionary<string, string>>();

        // Loads the XAML whose x:Class is callingType (embedded by Xamarin.Forms.targets) into view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            Dictionary<string, string> xamls;
            lock (cache)
                if (!cache.TryGetValue(callingType.Assembly, out xamls))
                {
                    var a = callingType.Assembly;
                    cache[a] = xamls = new Dictionary<string, string>();
                    foreach (var n in a.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
                    {
                        var text = new StreamReader(a.GetManifestResourceStream(n)).ReadToEnd();
                        var m = Regex.Match(text, "x:Class=\"([^\"]+)\"");
                        if (m.Success) xamls[m.Groups[1].Value] = text;
                    }
                }
            if (!xamls.TryGetValue(callingType.FullName, out var xaml))
                throw new InvalidOperationException("No XAML found for " + callingType.FullName);
            new XamlLoader(view).Build(view, XDocument.Parse(xaml).Root);
            return view;
        }
    }

    sealed class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml", XF = "http://xamarin.com/schemas/2014/forms";
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly object root;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly List<Action> late = new List<Action>();

        public XamlLoader(object root) { this.root = root; }

        public void Build(object target, XElement e)
        {
            Fill(target, e);
            Finish(target);
        }

        object Create(XElement e)
        {
            if (e.Name == X + "String") return e.Value;
            // x:Array always gives a string array here, whereas Xamarin.Forms takes the element
            // type from its Type attribute.
            if (e.Name == X + "Array") return e.Elements().Select(Create).ToArray().Cast<string>().ToArray();
            if (e.Name == XF + "DataTemplate")
            {
                var content = e.Elements().Single();
                return new DataTemplate(() => { var l = new XamlLoader(root); var o = l.Create(content); l.Finish(o); return o; });
            }
            var type = TypeOf(e);
            var args = e.Element(X + "Arguments")?.Elements().Select(Create).ToArray();
            var o2 = Activator.CreateInstance(type, args);
            Fill(o2, e);
            return o2;
        }

        void Finish(object o)
        {
            if (o is Element el) el.NameScope = names;
            foreach (var a in late) a();
        }

        Type TypeOf(XElement e)
        {
            // The ;assembly= part of a clr-namespace is dropped, and the type is searched in every
            // loaded assembly instead of only the named one.
            var ns = e.Name.NamespaceName;
            string full = e.Name.Namespace == XF ? "Xamarin.Forms." + e.Name.LocalName
                : ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] + "." + e.Name.LocalName : null;
            Type t = null;
            lock (types)
                if (full != null && !types.TryGetValue(full, out t))
                    types[full] = t = new[] { root.GetType().Assembly, typeof(Element).Assembly }
                        .Concat(AppDomain.CurrentDomain.GetAssemblies()).Select(a => a.GetType(full)).FirstOrDefault(x => x != null);
            return t ?? throw new InvalidOperationException("XAML: type " + e.Name + " not found");
        }

        void Fill(object target, XElement e)
        {
            var type = target.GetType();
            // Dotted attached properties such as Grid.Row are skipped here, unlike Xamarin.Forms,
            // which sets them.
            foreach (var a in e.Attributes())
            {
                if (a.Name == X + "Name")
                {
                    names[a.Value] = target;
                    if (target is Element el) el.XName = a.Value;
                }
                else if (a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains("."))
                    SetAttribute(target, a.Name.LocalName, a.Value);
            }
            foreach (var c in e.Elements())
            {
                if (c.Name == X + "Arguments") continue;
                var local = c.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                    SetPropertyElement(target, local.Substring(dot + 1), c);
                else
                    AddContent(target, Create(c));
            }
        }

        void SetPropertyElement(object target, string name, XElement e)
        {
            var p = target.GetType().GetProperty(name);
            if (p == null)
            {
                // Formatted spans: kept as the label's text; the rest (resources, icons, rows) only styles or lays out.
                if (name == "FormattedText" && target is Label l)
                    l.Text = string.Concat(e.Descendants(XF + "Span").Select(s => (string)s.Attribute("Text")));
                return;
            }
            foreach (var c in e.Elements())
            {
                var v = Create(c);
                if (p.GetValue(target) is IList list && !p.PropertyType.IsInstanceOfType(v)) list.Add(v);
                else p.SetValue(target, v);
            }
        }

        static void AddContent(object target, object child)
        {
            var t = target.GetType();
            var p = new[] { "Content", "Children", "View", "Actions" }.Select(n => t.GetProperty(n)).FirstOrDefault(x => x != null)
                ?? throw new InvalidOperationException("XAML: " + t.Name + " takes no content");
            if (p.GetValue(target) is IList list && !p.CanWrite) list.Add(child);
            else p.SetValue(target, child);
        }

        void SetAttribute(object target, string name, string value)
        {
            var type = target.GetType();
            var ev = type.GetEvent(name);
            if (ev != null)
            {
                var m = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException("XAML: no handler " + value + " on " + root.GetType().Name);
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, m));
                return;
            }
            var p = type.GetProperty(name);
            // A missing or read-only property is skipped silently, while Xamarin.Forms throws a
            // XamlParseException.
            if (p == null || !p.CanWrite) return;
            if (value.StartsWith("{") && !value.StartsWith("{}"))
            {
                var (kind, args) = Markup(value);
                // Only Binding, x:Reference and x:Type take effect; Xamarin.Forms also runs any
                // other markup extension class.
                if (kind == "Binding")
                {
                    var b = MakeBinding(args);
                    if (typeof(BindingBase).IsAssignableFrom(p.PropertyType)) p.SetValue(target, b);
                    else late.Add(() => ((BindableObject)target).SetBinding(name, b));
                }
                else if (kind == "x:Reference") late.Add(() => p.SetValue(target, names[(string)args[""]]));
                else if (kind == "x:Type") p.SetValue(target, TypeName((string)args[""]));
                return; // StaticResource, DynamicResource: styles only
            }
            p.SetValue(target, ConvertTo(value, p.PropertyType));
        }

        Binding MakeBinding(Dictionary<string, object> args)
        {
            var b = new Binding(args.TryGetValue("Path", out var p) ? (string)p : args.TryGetValue("", out var q) ? (string)q : null);
            if (args.TryGetValue("Mode", out var m)) b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)m);
            if (args.TryGetValue("StringFormat", out var f)) b.StringFormat = (string)f;
            if (args.TryGetValue("Source", out var s))
            {
                if (s is ValueTuple<string, Dictionary<string, object>> r && r.Item1 == "x:Reference")
                    late.Insert(0, () => b.Source = names[(string)r.Item2[""]]);
                else b.Source = s;
            }
            return b;
        }

        static Type TypeName(string name) => name == "x:String" ? typeof(string) : Type.GetType(name);

        // {Kind a, K=v, K='quoted', K={Nested ...}} → (Kind, args; a positional argument under "").
        static (string, Dictionary<string, object>) Markup(string s)
        {
            int i = 1;
            return Parse(s, ref i);
        }

        static (string, Dictionary<string, object>) Parse(string s, ref int i)
        {
            int start = i;
            while (s[i] != ' ' && s[i] != '}') i++;
            var kind = s.Substring(start, i - start);
            var args = new Dictionary<string, object>();
            while (s[i] != '}')
            {
                while (s[i] == ' ' || s[i] == ',') i++;
                if (s[i] == '}') break;
                int ks = i;
                while (s[i] != '=' && s[i] != ',' && s[i] != '}') i++;
                string key = "";
                if (s[i] == '=') { key = s.Substring(ks, i - ks).Trim(); i++; } else i = ks;
                while (s[i] == ' ') i++;
                object val;
                if (s[i] == '\'') { int e = s.IndexOf('\'', i + 1); val = s.Substring(i + 1, e - i - 1); i = e + 1; }
                else if (s[i] == '{') { i++; val = Parse(s, ref i); i++; }
                else { int vs = i; while (s[i] != ',' && s[i] != '}') i++; val = s.Substring(vs, i - vs).Trim(); }
                args[key] = val;
            }
            return (kind, args);
        }

        // A XAML string or a bound value → the property's type.
        internal static object ConvertTo(object v, Type t)
        {
            // Xamarin.Forms converts strings through TypeConverter attributes, such as the one for
            // Color; here only enums, implicit operators and Convert.ChangeType are tried.
            if (v == null || t.IsInstanceOfType(v)) return v;
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t.IsEnum) return v is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, v);
            var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsInstanceOfType(v));
            if (op != null) return op.Invoke(null, new[] { v });
            if (t == typeof(string)) return v.ToString();
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }
    }
}
