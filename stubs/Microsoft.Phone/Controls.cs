// Stand-in for the phone's Silverlight controls, navigation, input and UI thread (System.Windows.*):
// only the members that ObnoVia calls.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        private UIElementCollection children;

        public UIElementCollection Children => children ??= new UIElementCollection(this);
    }

    /// <summary>As on the phone, an element joins a panel only when it has no parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly Panel owner;

        internal UIElementCollection(Panel owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item.Parent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Grid : Panel
    {
    }

    public class Border : FrameworkElement
    {
    }

    public class ProgressBar : FrameworkElement
    {
        public double Value { get; set; }

        /// <summary>
        /// Maximum starts at 0 here; Silverlight's range controls default it to 1.
        /// </summary>
        public double Maximum { get; set; }
    }

    public class Page : FrameworkElement
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            // Setting null throws here, while Silverlight accepts null content.
            set { content = value; value.Parent = this; }
        }

        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected virtual void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }
    }

    public class ListBox : FrameworkElement
    {
        private int selectedIndex = -1;

        public IEnumerable ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public object SelectedItem => ItemsSource.Cast<object>().ElementAtOrDefault(selectedIndex);

        public int SelectedIndex
        {
            get { return selectedIndex; }
            // Raises SelectionChanged on every set, even to the same index; Silverlight's ListBox
            // raises it only when the selection changes.
            set { selectedIndex = value; SelectionChanged?.Invoke(this, new SelectionChangedEventArgs()); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Prints each item through the {Binding} paths of the item template.</summary>
        internal void Show()
        {
            object[] items = ItemsSource.Cast<object>().ToArray();
            Dispatcher.Print("list of " + items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                Dispatcher.Print(i + ": " + string.Join(" | ", ItemTemplate.Paths.Select(p => items[i].GetType().GetProperty(p).GetValue(items[i]))));
            }
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class FragmentNavigationEventArgs : EventArgs
    {
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;

        /// <summary>The stand-in's positions are already relative to the element touched.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            // relativeTo is ignored, so null gives the same point; in Silverlight null means
            // relative to the whole plug-in content.
            return Position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The phone's one UI thread: work posted here, timer ticks and web replies run one at a time
    /// between the user's actions (Lines); what the screen shows is printed to Output.
    /// </summary>
    public class Dispatcher
    {
        internal static Dispatcher Current = new Dispatcher(Console.Out);
        internal readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        internal readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        internal readonly TextWriter Output;
        internal bool Closed;

        internal Dispatcher(TextWriter output)
        {
            Output = output;
        }

        public void BeginInvoke(Action a)
        {
            // Returns nothing, while Silverlight's BeginInvoke returns a DispatcherOperation.
            Work.Add(a);
        }

        internal static void Print(string text)
        {
            Current.Output.WriteLine(text);
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Dispatcher.Current;
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled => timer != null;

        public event EventHandler Tick;

        public void Start()
        {
            timer ??= new Timer(_ => dispatcher.BeginInvoke(() =>
            {
                if (timer != null)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }), null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
