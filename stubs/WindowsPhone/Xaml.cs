// Stand-in for Silverlight's XAML parser behind Application.LoadComponent: builds a view's elements from
// its XAML at run time, with only the features that PhotoWeather's views use.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Builds an object tree from XAML by reflection: Load creates or fills an object, wires events
    /// to the component's methods, converts attribute text through Set and ToType, and loads
    /// children through Add, while a DataTemplate waits for an item before loading its first child.
    /// </summary>
    internal class XamlReader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] Presentation = { "System.Windows", "System.Windows.Controls", "System.Windows.Media" };
        static readonly string[] ContentProperties = { "Content", "Children", "Items", "Buttons" };
        readonly object component;
        readonly object dataContext;

        internal XamlReader(object component, object dataContext)
        {
            this.component = component;
            this.dataContext = dataContext;
        }

        // the x:Class of a view embedded in an assembly
        internal static Type ClassOf(Assembly assembly, string view)
        {
            var root = XDocument.Load(assembly.GetManifestResourceStream(view)).Root;
            return assembly.GetType(root.Attribute(X + "Class").Value);
        }

        internal object Load(XElement element, object target = null)
        {
            var obj = target ?? Activator.CreateInstance(TypeOf(element.Name));
            var template = obj as DataTemplate;
            if (template != null)
            {
                template.Load = item => (FrameworkElement)new XamlReader(component, item).Load(element.Elements().First());
                return obj;
            }
            var frameworkElement = obj as FrameworkElement;
            if (frameworkElement != null && dataContext != null)
                frameworkElement.DataContext = dataContext;
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == X + "Name")
                {
                    if (frameworkElement != null)
                        frameworkElement.Name = attribute.Value;
                    if (dataContext == null)
                        ((FrameworkElement)component).Names[attribute.Value] = obj;
                }
                else if (attribute.Name.Namespace != X)
                    Set(obj, attribute.Name.LocalName, attribute.Value);
            }
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName.Split('.');
                var type = obj.GetType();
                if (name.Length == 1)
                    Add(obj, type.GetProperty(ContentProperties.First(p => type.GetProperty(p) != null)), child);
                else if (type.GetProperty(name[1]) != null)
                    foreach (var value in child.Elements())
                        Add(obj, type.GetProperty(name[1]), value);
                else // attached property
                    TypeOf(child.Name.Namespace + name[0]).GetMethod("Set" + name[1]).Invoke(null, new[] { obj, Load(child.Elements().First()) });
            }
            return obj;
        }

        void Add(object obj, PropertyInfo property, XElement child)
        {
            var value = Load(child);
            var current = property.GetValue(obj);
            if (current is IList)
                ((IList)current).Add(value);
            else if (current is IDictionary)
                ((IDictionary)current)[child.Attribute(X + "Key").Value] = value;
            else
                property.SetValue(obj, value);
        }

        // an event wired to the component's method, or a property from text, {StaticResource k} or {Binding Path, Converter=...}
        void Set(object obj, string name, string text)
        {
            var type = obj.GetType();
            var e = type.GetEvent(name);
            if (e != null)
            {
                var method = component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                e.AddEventHandler(obj, method.CreateDelegate(e.EventHandlerType, component));
                return;
            }
            var property = type.GetProperty(name);
            object value = text;
            // A Binding is read once, when the attribute is set, unlike Silverlight, where the
            // bound property keeps updating when the source raises PropertyChanged.
            var markup = Regex.Match(text, @"^\{(\w+) (?:Path=)?([\w.]+)(?:, Converter=\{StaticResource (\w+)\})?\}$");
            if (markup.Success && markup.Groups[1].Value == "StaticResource")
                value = Application.Current.Resources[markup.Groups[2].Value];
            else if (markup.Success)
            {
                value = dataContext.GetType().GetProperty(markup.Groups[2].Value).GetValue(dataContext);
                if (markup.Groups[3].Success)
                    value = ((IValueConverter)Application.Current.Resources[markup.Groups[3].Value]).Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            property.SetValue(obj, ToType(value, property.PropertyType));
        }

        static object ToType(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (type.IsEnum)
                return Enum.Parse(type, (string)value);
            if (type == typeof(Uri))
                return new Uri((string)value, UriKind.RelativeOrAbsolute);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // the default namespace holds Silverlight's presentation namespaces; "clr-namespace:N;assembly=A" names one
        Type TypeOf(XName name)
        {
            var ns = name.NamespaceName;
            var namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : Presentation;
            var assemblies = new[] { typeof(XamlReader).Assembly, component.GetType().Assembly };
            return namespaces.SelectMany(n => assemblies.Select(a => a.GetType(n + "." + name.LocalName))).First(t => t != null);
        }
    }
}
