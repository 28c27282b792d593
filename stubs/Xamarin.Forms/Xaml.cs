// Stand-in for Xamarin.Forms.Xaml: loads a page's embedded XAML at run time into its element tree, with the
// x:Name elements, the simple properties, the event handlers and {DynamicResource} styles; layout is left alone.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is dropped and pages load their XAML at run time either way, unlike
        /// Xamarin.Forms, where Compile has the XAML compiled at build time.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    public static class Extensions
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            using var stream = callingType.Assembly.GetManifestResourceStream(callingType.Name + ".xaml");
            Fill(view, XElement.Load(stream), view);
            return view;
        }

        static void Fill(object target, XElement xml, object root)
        {
            var type = target.GetType();
            foreach (var attribute in xml.Attributes())
            {
                var name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X)
                {
                    if (attribute.Name == X + "Name")
                    {
                        ((Page)root).names[attribute.Value] = target;
                        ((VisualElement)target).StyleId = attribute.Value;
                    }
                }
                else if (type.GetEvent(name) is EventInfo handler)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, root, attribute.Value));
                }
                else if (type.GetProperty(name) is PropertyInfo property)
                {
                    // A {DynamicResource} is looked up once and never updated when the resource
                    // changes, and only string and bool properties are set from text.
                    // Xamarin.Forms tracks the resource and converts other property types through
                    // type converters.
                    if (attribute.Value.StartsWith("{DynamicResource "))
                        property.SetValue(target, Application.Current.Resources[attribute.Value[17..^1]]);
                    else if (property.PropertyType == typeof(string) || property.PropertyType == typeof(bool))
                        property.SetValue(target, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }

            foreach (var element in xml.Elements())
            {
                var name = element.Name.LocalName;
                if (name.Contains('.'))
                {
                    foreach (var child in element.Elements())
                        Add(target, name[(name.IndexOf('.') + 1)..], child, root);
                }
                else
                {
                    Add(target, type.GetCustomAttribute<ContentPropertyAttribute>()?.Name, element, root);
                }
            }
        }

        // Builds the element that xml names and puts it into the target's property, its list, or its dictionary under x:Key
        static void Add(object target, string propertyName, XElement xml, object root)
        {
            var child = Activator.CreateInstance(typeof(Application).Assembly.GetType("Xamarin.Forms." + xml.Name.LocalName, true));
            Fill(child, xml, root);
            if (target is ResourceDictionary resources)
            {
                resources[(string)xml.Attribute(X + "Key")] = child;
                return;
            }
            var property = target.GetType().GetProperty(propertyName);
            if (property.GetValue(target) is IList list)
                list.Add(child);
            else
                property.SetValue(target, child);
        }
    }
}
