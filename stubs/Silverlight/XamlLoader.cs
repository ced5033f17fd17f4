// Stand-in for Silverlight's XAML loading (Application.LoadComponent): builds the element tree
// from the XAML embedded in the component's assembly. Object elements, attributes with plain
// conversions, attached properties, property elements, content properties, x:Name/x:Key, and
// events wired to the component's methods by name.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal class XamlLoader
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes",
        };

        private readonly object component;
        private readonly FrameworkElement scope;
        private readonly List<Storyboard> storyboards = new List<Storyboard>();

        private XamlLoader(object component)
        {
            this.component = component;
            this.scope = component as FrameworkElement;
        }

        /// <summary>The locator is "/Assembly;component/File.xaml"; the XAML is the assembly's resource of that file name.</summary>
        public static void Load(object component, Uri resourceLocator)
        {
            string locator = resourceLocator.OriginalString;
            // The XAML is read as a manifest resource named by the path after ;component/, whereas
            // Silverlight looks that path up in the assembly's compiled resources.
            string file = locator.Substring(locator.IndexOf(";component/", StringComparison.Ordinal) + ";component/".Length);
            Assembly assembly = component.GetType().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(file))
            {
                if (stream == null)
                {
                    throw new IOException("XAML resource not found: " + locator);
                }
                XamlLoader loader = new XamlLoader(component);
                loader.Fill(component, XDocument.Load(stream).Root);
                foreach (Storyboard storyboard in loader.storyboards)
                {
                    storyboard.NameScope = loader.scope;
                }
            }
        }

        private object Create(XElement element)
        {
            Type type = this.ResolveType(element.Name.Namespace, element.Name.LocalName);
            object instance = Activator.CreateInstance(type);
            if (instance is Storyboard)
            {
                this.storyboards.Add((Storyboard)instance);
            }
            this.Fill(instance, element);
            return instance;
        }

        private void Fill(object instance, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == Xaml)
                {
                    if (name == "Name")
                    {
                        this.SetName(instance, attribute.Value);
                    }
                }
                else if (name.Contains("."))
                {
                    XNamespace ns = attribute.Name.Namespace == XNamespace.None ? Presentation : attribute.Name.Namespace;
                    this.SetAttached(ns, name, instance, attribute.Value);
                }
                else
                {
                    this.SetMember(instance, name, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains("."))
                {
                    this.SetPropertyElement(instance, child);
                }
                else
                {
                    ContentPropertyAttribute content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(instance.GetType(), typeof(ContentPropertyAttribute), true);
                    PropertyInfo property = instance.GetType().GetProperty(content.Name);
                    this.AddOrSet(instance, property, child);
                }
            }
        }

        private void SetName(object instance, string name)
        {
            if (this.scope != null)
            {
                this.scope.RegisterName(name, instance);
            }
            PropertyInfo property = instance.GetType().GetProperty("Name");
            if (property != null && property.CanWrite)
            {
                property.SetValue(instance, name, null);
            }
        }

        private void SetMember(object instance, string name, string value)
        {
            EventInfo evt = instance.GetType().GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = this.component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                evt.AddEventHandler(instance, Delegate.CreateDelegate(evt.EventHandlerType, this.component, handler));
                return;
            }
            PropertyInfo property = instance.GetType().GetProperty(name);
            property.SetValue(instance, this.Convert(value, property.PropertyType), null);
        }

        private void SetAttached(XNamespace ns, string name, object instance, string value)
        {
            int dot = name.LastIndexOf('.');
            Type owner = this.ResolveType(ns, name.Substring(0, dot));
            MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public);
            setter.Invoke(null, new[] { instance, this.Convert(value, setter.GetParameters()[1].ParameterType) });
        }

        private void SetPropertyElement(object instance, XElement element)
        {
            string name = element.Name.LocalName;
            int dot = name.LastIndexOf('.');
            Type owner = this.ResolveType(element.Name.Namespace, name.Substring(0, dot));
            string member = name.Substring(dot + 1);
            if (owner.IsInstanceOfType(instance))
            {
                PropertyInfo property = instance.GetType().GetProperty(member);
                foreach (XElement child in element.Elements())
                {
                    this.AddOrSet(instance, property, child);
                }
                return;
            }
            MethodInfo getter = owner.GetMethod("Get" + member, BindingFlags.Static | BindingFlags.Public);
            IList list = getter.Invoke(null, new[] { instance }) as IList;
            foreach (XElement child in element.Elements())
            {
                if (list != null)
                {
                    list.Add(this.Create(child));
                }
                else
                {
                    owner.GetMethod("Set" + member, BindingFlags.Static | BindingFlags.Public).Invoke(null, new[] { instance, this.Create(child) });
                }
            }
        }

        /// <summary>Adds the child to the property's collection or dictionary, or sets the property to it.</summary>
        private void AddOrSet(object instance, PropertyInfo property, XElement child)
        {
            object current = property.GetValue(instance, null);
            object value = this.Create(child);
            if (current is IDictionary)
            {
                string key = (string)child.Attribute(Xaml + "Key") ?? (string)child.Attribute(Xaml + "Name");
                ((IDictionary)current)[key] = value;
            }
            else if (current is IList && !(value is IList))
            {
                ((IList)current).Add(value);
            }
            else
            {
                property.SetValue(instance, value, null);
            }
        }

        /// <summary>Finds a type by its XAML namespace: the presentation namespace, or clr-namespace:N[;assembly=A].</summary>
        private Type ResolveType(XNamespace ns, string name)
        {
            if (ns == Presentation || ns == XNamespace.None)
            {
                Assembly runtime = typeof(XamlLoader).Assembly;
                foreach (string clr in PresentationNamespaces)
                {
                    Type type = runtime.GetType(clr + "." + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
                throw new TypeLoadException("Unknown XAML element: " + name);
            }
            string[] parts = ns.NamespaceName.Split(';');
            string fullName = parts[0].Substring("clr-namespace:".Length) + "." + name;
            List<Assembly> candidates = new List<Assembly> { this.component.GetType().Assembly, typeof(XamlLoader).Assembly };
            if (parts.Length > 1)
            {
                try
                {
                    AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(this.component.GetType().Assembly);
                    candidates.Insert(0, context.LoadFromAssemblyName(new AssemblyName(parts[1].Substring("assembly=".Length))));
                }
                catch (IOException)
                {
                }
            }
            foreach (Assembly assembly in candidates)
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException("Unknown XAML element: " + fullName);
        }

        private object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double))
            {
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(int))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Duration))
            {
                // Only a time span is read here, so Automatic and Forever make TimeSpan.Parse
                // throw in this stub, unlike Silverlight, which accepts both for a Duration.
                return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(RepeatBehavior))
            {
                // Any text but Forever gives a RepeatBehavior built with no arguments, unlike
                // Silverlight, which also reads an iteration count such as 3x or a time span.
                return text == "Forever" ? RepeatBehavior.Forever : new RepeatBehavior();
            }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point))
            {
                double[] n = Numbers(text);
                return new Point(n[0], n[1]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return new GridLength(1, GridUnitType.Auto);
                }
                if (text.EndsWith("*"))
                {
                    return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                }
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            }
            if (type == typeof(Color))
            {
                return ParseColor(text);
            }
            if (type == typeof(Brush))
            {
                return new SolidColorBrush(ParseColor(text));
            }
            if (type == typeof(DoubleCollection))
            {
                DoubleCollection list = new DoubleCollection();
                list.AddRange(Numbers(text));
                return list;
            }
            if (type == typeof(PropertyPath))
            {
                return new PropertyPath(text);
            }
            if (type == typeof(Type))
            {
                return this.ResolveType(Presentation, text);
            }
            // Types outside the ones above throw here, where Silverlight would fall back to a
            // TypeConverter attribute on the property or on its type.
            throw new NotSupportedException("No XAML conversion to " + type.Name);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>#AARRGGBB, #RRGGBB or a named colour.</summary>
        private static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (text.Length == 7)
                {
                    argb |= 0xFF000000;
                }
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            Drawing.Color named = Drawing.Color.FromName(text);
            if (!named.IsKnownColor)
            {
                throw new FormatException("Unknown colour: " + text);
            }
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }
}
