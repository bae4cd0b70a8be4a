// Stand-in for the phone's Silverlight runtime (System.Windows): only the members that ObnoVia calls.
// Application.LoadComponent builds a page from its embedded XAML at run time, where the phone's XAML
// compiler would have built it at compile time.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            // "/Assembly;component/Path.xaml": the XAML is embedded in that assembly under its path.
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            Fill(component, LoadXaml(Assembly.Load(parts[0]), parts[1]), component);
        }

        internal static XElement LoadXaml(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path) ?? throw new ArgumentException("No resource " + path))
            {
                return XElement.Load(stream);
            }
        }

        private static void Fill(object target, XElement xaml, object root)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in xaml.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    root.GetType().GetField(attribute.Value, Members)?.SetValue(root, target);
                }
                // Namespaces, x:Class, attached properties, resources and what the stand-in does not draw are skipped.
                if (attribute.Name.Namespace != XNamespace.None || name.Contains('.') || attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                PropertyInfo property = type.GetProperty(name);
                if (ev != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, Members);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                }
                else if (property != null)
                {
                    property.SetValue(target, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in xaml.Elements())
            {
                string[] name = child.Name.LocalName.Split('.');
                if (name.Length == 2)
                {
                    // A property element, <Owner.Property>: its elements fill the collection or set the value.
                    PropertyInfo property = type.GetProperty(name[1]);
                    foreach (XElement value in child.Elements())
                    {
                        if (property.GetValue(target) is IList list)
                        {
                            list.Add(Create(value, root));
                        }
                        else
                        {
                            property.SetValue(target, Create(value, root));
                        }
                    }
                }
                else if (target is Panel panel)
                {
                    panel.Children.Add((UIElement)Create(child, root));
                }
                else
                {
                    type.GetProperty("Content").SetValue(target, Create(child, root));
                }
            }
        }

        private static object Create(XElement xaml, object root)
        {
            if (xaml.Name.LocalName == "DataTemplate")
            {
                return new DataTemplate(xaml);
            }
            string ns = xaml.Name.NamespaceName;
            ns = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls";
            // Types are looked up only in this stub's assembly, whatever assembly a clr-namespace
            // names; the phone loads them from the named one.
            object element = Activator.CreateInstance(typeof(Application).Assembly.GetType(ns + "." + xaml.Name.LocalName, true));
            Fill(element, xaml, root);
            return element;
        }
    }

    public class SilverlightHost
    {
        public readonly Content Content = new Content();
    }

    /// <summary>The phone's screen, 480 × 800.</summary>
    public class Content
    {
        public double ActualWidth => 480;

        public double ActualHeight => 800;
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = Dispatcher.Current;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public DependencyObject Parent { get; internal set; }

        public event Input.MouseEventHandler MouseMove;
        public event Input.MouseButtonEventHandler MouseLeftButtonDown;
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<Input.ManipulationDeltaEventArgs> ManipulationDelta;

        /// <summary>A finger on this element ("down", "move" or "up"); source is the inner element that raises it.</summary>
        internal void Touch(string action, Point position, UIElement source)
        {
            // Each event reaches only this element or source, with no routing up the tree as
            // Silverlight's mouse events have.
            Input.MouseButtonEventArgs e = new Input.MouseButtonEventArgs { OriginalSource = source, Position = position };
            if (action == "down")
            {
                MouseLeftButtonDown?.Invoke(this, e);
            }
            else if (action == "up")
            {
                MouseLeftButtonUp?.Invoke(this, e);
            }
            else
            {
                MouseMove?.Invoke(this, e);
                Input.ManipulationDeltaEventArgs pan = new Input.ManipulationDeltaEventArgs();
                source.ManipulationDelta?.Invoke(source, pan);
                if (!pan.Handled)
                {
                    Dispatcher.Print("the browser pans");
                }
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// Width and Height start at 0 here; in Silverlight they default to NaN, meaning auto size.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Defaults to Left, the enum's only value; Silverlight elements default to Stretch.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>The first element of type T in the tree below element.</summary>
        internal static T Find<T>(object element) where T : class
        {
            IEnumerable children = element is Panel panel ? panel.Children : new[] { (element as Page)?.Content };
            return element as T ?? children.Cast<object>().Where(c => c != null).Select(Find<T>).FirstOrDefault(c => c != null);
        }

        /// <summary>The name of the page that holds element.</summary>
        internal static string PageOf(DependencyObject element)
        {
            while (element is UIElement && !(element is Page))
            {
                element = ((UIElement)element).Parent;
            }
            return element?.GetType().Name;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class DataTemplate
    {
        /// <summary>The {Binding} paths of the template: the phone shows an item through them.</summary>
        internal readonly string[] Paths;

        internal DataTemplate(XElement xaml)
        {
            // Only the plain form is read: "{Binding Name}" gives Name, but "{Binding Path=Name}"
            // gives Path=Name, which names no property, and "{Binding}" is missed; Silverlight
            // accepts all three.
            Paths = xaml.Descendants().Attributes().Select(a => a.Value)
                .Where(v => v.StartsWith("{Binding ")).Select(v => v.Substring(9).TrimEnd('}')).ToArray();
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>Prints the box and takes the user's next line as the answer: ok, or anything else for Cancel.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Dispatcher.Print("message box: " + messageBoxText + (button == MessageBoxButton.OK ? " [ok]" : " [ok/cancel]"));
            string answer = Dispatcher.Current.Lines.Take();
            return answer == "ok" || button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK = 1, Cancel = 2 }

    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left }

    public enum VerticalAlignment { Top }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X and Y are fields here; Silverlight's Point has properties.
        /// </summary>
        public double X;
        public double Y;
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width;
        public double Height;
    }

    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public bool Contains(Point point)
        {
            return point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
        }
    }
}
