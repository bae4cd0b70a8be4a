// Stand-in for the phone: starts ObnoVia as the phone does, prints what the screen shows and takes
// the user's actions from stdin, a line each (see README). `dotnet run --project stubs/Phone`.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

public class Phone
{
    private readonly Dispatcher dispatcher;

    public Phone(TextWriter output)
    {
        dispatcher = Dispatcher.Current = new Dispatcher(output);
        // Web replies come back on the UI thread.
        SynchronizationContext.SetSynchronizationContext(new UiContext(dispatcher));
        Run(() =>
        {
            new ObnoVia.App();
            string page = Application.LoadXaml(typeof(ObnoVia.App).Assembly, "WMAppManifest.xml")
                .Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
            Frame.Navigate(new Uri("/" + page, UriKind.Relative));
        });
    }

    public bool Closed => dispatcher.Closed;

    /// <summary>The user's lines not taken yet; a message box takes the next one as its answer.</summary>
    public BlockingCollection<string> Lines => dispatcher.Lines;

    private static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current.RootVisual;

    public static void Main()
    {
        Phone phone = new Phone(Console.Out);
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                phone.Lines.Add(line);
            }
            phone.Lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!phone.Closed && !phone.Lines.IsCompleted)
        {
            phone.Step(20);
        }
    }

    /// <summary>The user's actions, one after another, each with the work it starts on the UI thread.</summary>
    public void Input(params string[] lines)
    {
        foreach (string line in lines)
        {
            Lines.Add(line);
        }
        while (Step(0))
        {
        }
    }

    /// <summary>Runs the UI thread until done() holds, 10 seconds at most.</summary>
    public bool WaitFor(Func<bool> done)
    {
        Action work;
        for (Stopwatch watch = Stopwatch.StartNew(); !done() && watch.ElapsedMilliseconds < 10000;)
        {
            if (dispatcher.Work.TryTake(out work, 20))
            {
                Run(work);
            }
        }
        return done();
    }

    /// <summary>Runs the UI thread's next work, else the user's next line; false when there is neither.</summary>
    private bool Step(int wait)
    {
        Action work;
        string line = null;
        if (!dispatcher.Work.TryTake(out work) && !Lines.TryTake(out line, wait))
        {
            return false;
        }
        Run(work ?? (() => Do(line)));
        return true;
    }

    /// <summary>An exception that escapes the app closes it.</summary>
    private void Run(Action action)
    {
        if (Closed)
        {
            return;
        }
        // Unlike the phone, which raises Application.UnhandledException and keeps the app running
        // when a handler marks the exception handled, this catch raises no such event: any
        // exception that reaches it prints only its innermost type name and closes the app.
        try
        {
            action();
        }
        catch (Exception e)
        {
            dispatcher.Output.WriteLine("app closed: " + e.GetBaseException().GetType().Name);
            dispatcher.Closed = true;
        }
    }

    private void Do(string line)
    {
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        PhoneApplicationPage page = Frame.Content;
        WebBrowser browser = FrameworkElement.Find<WebBrowser>(page);
        object control = words[0] == "menu" ? page.ApplicationBar : words[0] == "select" ? FrameworkElement.Find<ListBox>(page) : browser;
        if (control == null && words[0] != "back")
        {
            Dispatcher.Print("nothing on this page takes " + line);
            return;
        }
        switch (words[0])
        {
            case "menu":
                foreach (ApplicationBarMenuItem item in page.ApplicationBar.MenuItems)
                {
                    if (arg == "")
                    {
                        Dispatcher.Print(item.Text + (item.IsEnabled ? "" : " (disabled)"));
                    }
                    else if (item.Text == arg)
                    {
                        if (item.IsEnabled) item.Tap(); else Dispatcher.Print(arg + " is disabled");
                    }
                }
                break;
            case "back":
                page.PressBack();
                break;
            case "link":
                browser.Navigate(new Uri(arg));
                break;
            case "loaded":
                browser.Loaded(arg);
                break;
            case "cookie":
                WebBrowser.Cookie = arg;
                break;
            case "notify":
                browser.Notify(arg);
                break;
            case "down":
            case "move":
            case "up":
                string[] xy = arg.Split(' ');
                browser.Touch(words[0], new Point(double.Parse(xy[0]), double.Parse(xy[1])), browser.Border);
                break;
            case "select":
                ((ListBox)control).SelectedIndex = int.Parse(arg);
                break;
            default:
                Dispatcher.Print("unknown: " + line);
                break;
        }
    }

    private class UiContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public UiContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }
    }
}
