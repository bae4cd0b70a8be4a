// Stand-in for the phone's own types (Microsoft.Phone.*) and its isolated storage: only the members
// that ObnoVia calls. The browser runs no script: it prints what the app runs in the page and
// answers document.cookie and document.title with what the user set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
        }

        public PhoneApplicationPage Content { get; private set; }

        /// <summary>Creates the page of the app's XAML at source (a relative address) and shows it.</summary>
        public bool Navigate(Uri source)
        {
            // Navigation completes within this call, without OnNavigatingFrom or any cancelling;
            // on the phone it is asynchronous and OnNavigatingFrom may cancel it.
            if (source.IsAbsoluteUri)
            {
                throw new ArgumentException("Navigation is only supported to relative URIs.", nameof(source));
            }
            Assembly app = Application.Current.GetType().Assembly;
            string name = (string)Application.LoadXaml(app, source.OriginalString.TrimStart('/')).Attribute(Application.X + "Class");
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(name, true));
            page.NavigationService = service;
            if (Content != null)
            {
                Content.OnNavigatedFrom(new NavigationEventArgs(source));
                backStack.Push(Content);
            }
            Show(page, source);
            return true;
        }

        /// <summary>Back to the previous page, or the app closes.</summary>
        internal void GoBack()
        {
            Content.OnNavigatedFrom(new NavigationEventArgs(null));
            if (backStack.Count == 0)
            {
                Dispatcher.Print("app closed");
                Dispatcher.Current.Closed = true;
                return;
            }
            // The page shown again gets a null Uri; the phone passes the page's own address.
            Show(backStack.Pop(), null);
        }

        private void Show(PhoneApplicationPage page, Uri source)
        {
            Content = page;
            Dispatcher.Print("page " + page.GetType().Name + " " + page.Orientation);
            Find<ListBox>(page)?.Show();
            page.OnNavigatedTo(new NavigationEventArgs(source));
        }
    }

    public class PhoneApplicationPage : Page
    {
        public PageOrientation Orientation { get; set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        public Shell.ApplicationBar ApplicationBar { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        /// <summary>The back key: OnBackKeyPress, then the BackKeyPress event; the frame goes back unless one cancels.</summary>
        internal void PressBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnBackKeyPress(e);
            BackKeyPress?.Invoke(this, e);
            if (!e.Cancel)
            {
                ((PhoneApplicationFrame)Application.Current.RootVisual).GoBack();
            }
        }
    }

    public class WebBrowser : FrameworkElement
    {
        /// <summary>The browser's inner element, from which its mouse events come.</summary>
        internal readonly Border Border = new Border();
        /// <summary>document.cookie, one for all the app's browsers.</summary>
        internal static string Cookie = "";
        private string title = "";

        public Uri Source { get; private set; }

        public bool IsScriptEnabled { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        /// <summary>
        /// NavigationFailed is never raised here.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        /// <summary>As on the phone, Navigating and Navigated come later, on the UI thread.</summary>
        public void Navigate(Uri uri)
        {
            Dispatcher.BeginInvoke(() =>
            {
                NavigatingEventArgs e = new NavigatingEventArgs { Uri = uri };
                Navigating?.Invoke(this, e);
                Print((e.Cancel ? "cancels " : "navigates to ") + uri);
                if (!e.Cancel)
                {
                    Source = uri;
                    Navigated?.Invoke(this, new NavigationEventArgs(uri));
                }
            });
        }

        public void NavigateToString(string html)
        {
            // Only prints, leaving Source alone; the phone's browser loads the markup as a new
            // document.
            Print("shows " + WebUtility.HtmlDecode(html));
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            // Runs nothing, even with IsScriptEnabled false; the phone's browser runs the script
            // and throws when it fails or scripting is off.
            Print("script " + scriptName + "(" + string.Join(", ", args.Select(a => a.Contains('\n') ? a.Split('\n')[0].TrimEnd() + "…" : a)) + ")");
            if (scriptName == "eval" && args[0] == "document.cookie")
            {
                return Cookie;
            }
            return scriptName == "eval" && args[0] == "document.title" ? title : null;
        }

        /// <summary>The page has loaded, with this document.title.</summary>
        internal void Loaded(string documentTitle)
        {
            if (Source != null)
            {
                title = documentTitle;
                LoadCompleted?.Invoke(this, new NavigationEventArgs(Source));
            }
        }

        /// <summary>The page's window.external.notify(value).</summary>
        internal void Notify(string value)
        {
            ScriptNotify?.Invoke(this, new NotifyEventArgs { Value = value });
        }

        private void Print(string text)
        {
            Dispatcher.Print(PageOf(this) + ": " + text);
        }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public Uri Uri { get; internal set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public string Value { get; internal set; }
    }

    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2 }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2 }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList MenuItems { get; } = new ArrayList();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        internal void Tap()
        {
            // Fires Click even when IsEnabled is false, unlike a disabled item on the phone.
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>"DeviceUniqueId" is 20 bytes derived from this machine.</summary>
        public static object GetValue(string propertyName)
        {
            // Other names give null here; the phone also answers names such as DeviceName.
            return propertyName == "DeviceUniqueId" ? SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)) : null;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings, kept beside the program; each value is saved with its type.</summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "IsolatedStorageSettings.json");

        public static IsolatedStorageSettings ApplicationSettings { get; } = Load();

        private static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings settings = new IsolatedStorageSettings();
            if (File.Exists(FilePath))
            {
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
                {
                    settings[pair.Key] = JsonSerializer.Deserialize(pair.Value[1], Type.GetType(pair.Value[0], true));
                }
            }
            return settings;
        }

        public void Save()
        {
            // Written only by Save, while the phone also saves these settings when the app exits;
            // System.Text.Json writes public properties but, by default, not fields.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this.Where(p => p.Value != null).ToDictionary(
                p => p.Key, p => new[] { p.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(p.Value, p.Value.GetType()) })));
        }
    }
}
