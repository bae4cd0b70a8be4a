/*
 * Hosts web games in one shared WebBrowser and links the page's script with native code through
 * comma-separated ScriptNotify messages. The first field picks an action: socket open, send or
 * close through JsWebSocketManager; navigating away; or registering and removing element
 * rectangles whose touch down, move and up are sent back into the page through injected script
 * functions. The browser, the registered rectangles, the once-only injection flags, the socket
 * manager and the saved orientation are static, so they outlive a page instance. OpenGame stores a
 * URI before navigating here, and the constructor builds a new browser only for a new URI or when
 * none exists. ByteBuffer collects bytes for UTF-8 decoding, and ServerErrorVerify reports an
 * error after five zero-length data counts in a row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObnoVia
{
    public partial class Game : PhoneApplicationPage
    {
        /// <summary>
        /// OpenUri is read and then cleared, so a later Game built without calling OpenGame reuses
        /// the existing browser and restores the saved orientation instead of loading again.
        /// </summary>
        public Game()
        {
            InitializeComponent();
            ProgressTime.Interval = TimeSpan.FromMilliseconds(1000);
            ProgressTime.Tick += ProgressTime_Tick;

            InitWebBrowser(OpenUri);
            OpenUri = null;
        }

        /// <summary>
        /// The progress bar is simulated rather than measured: it gains 5 each second and stops at
        /// 80, which it reaches after 16 ticks, until Navigated or NavigationFailed hides it.
        /// </summary>
        private const double PROGRESS_MAX = 80.0;
        private const double PROGRESS_STEP = 5.0;
        /// <summary>
        /// A move is forwarded only once the touch has moved at least 3 pixels on either axis from
        /// the point where it went down.
        /// </summary>
        private static readonly Size MinMove = new Size(3, 3);
        private static WebBrowser Web = null;
        private static Uri OpenUri = null;
        /// <summary>
        /// Kept in ascending z order, so GetBestMoveDom can keep the last match as the topmost one.
        /// </summary>
        private static List<MoveDom> MoveList = new List<MoveDom>();
        /// <summary>
        /// Both flags make their scripts run once per browser, and InitWebBrowser clears them
        /// whenever it builds a new browser.
        /// </summary>
        private static bool InjectRegDom = false;
        private static bool InjectWebSocket = false;
        private System.Windows.Threading.DispatcherTimer ProgressTime
            = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// EOperationTypeCount doubles as the result for an unrecognised code.
        /// </summary>
        private enum OperationType
        {
            EWebSocket = 0,
            ERegMoveDom,
            EUnRegMoveDom,
            EHide,
            EConsoleLog,
            EOperationTypeCount
        };

        private enum WebSocketFunction
        {
            New = 0,
            Send,
            Close,
            Count
        };

        /// <summary>
        /// Splits at the first comma, trims the head into result and returns the untrimmed rest.
        /// For "WS, new,a", result is "WS" and the return is " new,a". With no comma, result is the
        /// whole untrimmed string and the return is "", so an empty input gives two empty strings.
        /// </summary>
        private static string ParseDotString(string str, out string result)
        {
            result = "";

            int i = str.IndexOf(',');
            if (-1 == i)
            {
                result = str;
                return "";
            }

            result = str.Substring(0, i).Trim();
            str = str.Substring(i + 1);
            return str;
        }

        /// <summary>
        /// The code is compared in upper case, so "rm" and "RM" both give ERegMoveDom, and last
        /// holds everything after the first comma.
        /// </summary>
        private static OperationType ParseOperationType(string script, out string last)
        {
            OperationType type = OperationType.EOperationTypeCount;
            last = ParseDotString(script, out script);
            script = script.ToUpper();
            if (script.Equals("WS"))
            {
                type = OperationType.EWebSocket;
            }
            else if (script.Equals("HD"))
            {
                type = OperationType.EHide;
            }
            else if (script.Equals("CL"))
            {
                type = OperationType.EConsoleLog;
            }
            else if (script.Equals("RM"))
            {
                type = OperationType.ERegMoveDom;
            }
            else if (script.Equals("URM"))
            {
                type = OperationType.EUnRegMoveDom;
            }

            return type;
        }

        /// <summary>
        /// Console log codes and unknown codes are accepted but do nothing.
        /// </summary>
        private void Web_ScriptNotify(object sender, NotifyEventArgs e)
        {
            string last;
            OperationType type = ParseOperationType(e.Value, out last);
            switch (type)
            {
                case OperationType.EHide:
                    {
                        WindowHide(last);
                    }
                    break;
                case OperationType.EWebSocket:
                    {
                        WebSocketOperation(last);
                    }
                    break;
                case OperationType.ERegMoveDom:
                    {
                        RegMoveDom(last);
                    }
                    break;
                case OperationType.EUnRegMoveDom:
                    {
                        UnRegMoveDom(last);
                    }
                    break;
                case OperationType.EConsoleLog:
                default:
                    break;
            }
        }

        /// <summary>
        /// Lower-cased before comparing, so "Send" and "SEND" match, and the head is already
        /// trimmed by ParseDotString, so " send" matches too.
        /// </summary>
        private static WebSocketFunction ParseWebSocketFunc(string script, out string last)
        {
            WebSocketFunction func = WebSocketFunction.Count;
            last = ParseDotString(script, out script);
            script = script.ToLower();
            if (script.Equals("send"))
            {
                func = WebSocketFunction.Send;
            }
            else if (script.Equals("close"))
            {
                func = WebSocketFunction.Close;
            }
            else if (script.Equals("new"))
            {
                func = WebSocketFunction.New;
            }

            return func;
        }

        /// <summary>
        /// Messages take the forms "name,url" for new, "name,payload" for send and "name" for close
        /// once the "ws" and function fields are gone. The payload is everything after the name's
        /// comma, so it may hold commas of its own.
        /// </summary>
        private void WebSocketOperation(string Data)
        {
            // The callback script is evaluated before the first socket action on each new browser.
            if (false == InjectWebSocket)
            {
                InjectWebSocket = true;
                Web.InvokeScript("eval", MainPage.GetResourceString("WebSocketCallback"));
            }

            string session_name = "";
            WebSocketFunction func = ParseWebSocketFunc(Data, out Data);
            string result = ParseDotString(Data, out session_name);
            switch (func)
            {
                case WebSocketFunction.New:
                    {
                        // A malformed address makes the Uri constructor throw inside this script
                        // callback, and no session is created.
                        WSocket.NewSession(session_name, new Uri(result));
                    }
                    break;
                case WebSocketFunction.Send:
                    {
                        WSocket.Send(session_name, result);
                    }
                    break;
                case WebSocketFunction.Close:
                    {
                        WSocket.Close(session_name);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The data can chain several six-field records, such as "a,0,0,100,50,1,b,10,10,20,20,2",
        /// which registers a and then b. The loop stops at the first record that fails to parse,
        /// keeping the ones before it, and an id sent twice is stored twice.
        /// </summary>
        private void RegMoveDom(string data)
        {
            MoveDom dom;
            while (ParseMoveDom(data, out data, out dom))
            {
                MoveList.Add(dom);
                // The topmost element comes last, where GetBestMoveDom takes it.
                MoveList.Sort(ComparisonZOrder);

                // The four helper scripts are evaluated before the first ObnoViaRegMove call so
                // that the function exists in the page.
                if (false == InjectRegDom)
                {
                    InjectRegDom = true;
                    Web.InvokeScript("eval", MainPage.GetResourceString("RegAndUnregScript"));
                    Web.InvokeScript("eval", MainPage.GetResourceString("RegDownScript"));
                    Web.InvokeScript("eval", MainPage.GetResourceString("RegMoveScript"));
                    Web.InvokeScript("eval", MainPage.GetResourceString("RegUpScript"));
                }

                Web.InvokeScript("ObnoViaRegMove", dom.DomId);
            }
        }

        /// <summary>
        /// The trimmed id removes only the first matching entry and tells the page about it. An
        /// unknown id changes nothing and calls no script.
        /// </summary>
        private void UnRegMoveDom(string data)
        {
            data = data.Trim();
            for (int i = 0; i < MoveList.Count; i++)
            {
                if (MoveList[i].DomId.Equals(data))
                {
                    Web.InvokeScript("ObnoViaUnRegMove", data);
                    MoveList.RemoveAt(i);
                    break;
                }
            }
        }

        private void WindowHide(string data)
        {
            // An empty string or the text "undefined" means no target page, so the browser stays
            // on this page.
            if (data.Length > 0 && !data.Equals("undefined"))
            {
                this.NavigationService.Navigate(new Uri(data, UriKind.Relative));
            }
        }

        /// <summary>
        /// Sorts in ascending z, so higher z values end up later in MoveList.
        /// </summary>
        public int ComparisonZOrder(MoveDom x, MoveDom y)
        {
            return x.z - y.z;
        }

        /// <summary>
        /// Reads id, x, y, width, height and z in that order. The four numbers use the invariant
        /// culture, so "1.5" parses the same in any locale, and each must be followed by at least
        /// one more character. On success, last holds whatever follows the z field's comma, or ""
        /// when z ends the string.
        /// </summary>
        private static bool ParseMoveDom(string data, out string last, out MoveDom dom)
        {
            last = "";
            dom = new MoveDom();
            dom.DomRect = new Rect();
            int index = -1;
            double value;

            // 1.ID
            index = data.IndexOf(',');
            if (-1 == index)
            {
                return false;
            }
            // The id is stored untrimmed and may be empty, as in ",1,2,3,4,5".
            dom.DomId = data.Substring(0, index);
            data = data.Substring(index + 1);

            // 2.X
            index = data.IndexOf(',');
            // A missing comma, a comma that ends the string, or a value that is not a number ends
            // the whole parse with false.
            if (-1 == index || index >= (data.Length - 1) || !double.TryParse(data.Substring(0, index), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            dom.DomRect.X = value;
            data = data.Substring(index + 1);

            // 3.Y
            index = data.IndexOf(',');
            if (-1 == index || index >= (data.Length - 1) || !double.TryParse(data.Substring(0, index), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            dom.DomRect.Y = value;
            data = data.Substring(index + 1);

            // 4.Width
            index = data.IndexOf(',');
            if (-1 == index || index >= (data.Length - 1) || !double.TryParse(data.Substring(0, index), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            dom.DomRect.Width = value;
            data = data.Substring(index + 1);

            // 5.Height
            index = data.IndexOf(',');
            if (-1 == index || index >= (data.Length - 1) || !double.TryParse(data.Substring(0, index), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            dom.DomRect.Height = value;
            data = data.Substring(index + 1);

            // 6.Z order
            index = data.IndexOf(',');
            // z is parsed with the current culture's integer rules and may be followed by another
            // record.
            if (index >= 0)
            {
                if (!int.TryParse(data.Substring(0, index), out dom.z))
                {
                    return false;
                }
                last = data.Substring(index + 1);
            }
            else
            {
                if (!int.TryParse(data, out dom.z))
                {
                    return false;
                }
                last = "";
            }

            return true;
        }

        /// <summary>
        /// Only pages whose query marks them as games get the console and socket scripts. The title
        /// is then passed to MainPage.GameLoaded, but only when the page returns it as a string.
        /// </summary>
        private void Web_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (IsGamePage(e.Uri.ToString()))
            {
                Web.InvokeScript("eval", MainPage.GetResourceString("InitConsoleLogScript"));
                Web.InvokeScript("eval", MainPage.GetResourceString("InitWebSocketScript"));

                object resObj = Web.InvokeScript("eval", "document.title");
                if (resObj is string)
                {
                    MainPage.GameLoaded((string)resObj);
                }
            }
        }

        /// <summary>
        /// Stops the simulated progress as soon as navigation finishes, whatever its value. The
        /// IsGamePage result is not used here.
        /// </summary>
        private void Web_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            ProgressTime.Stop();
            WebProgress.Visibility = System.Windows.Visibility.Collapsed;

            // 跳转的游戏页面
            IsGamePage(e.Uri.ToString());
        }

        /// <summary>
        /// Each navigation restarts the bar from zero.
        /// </summary>
        private void Web_Navigating(object sender, NavigatingEventArgs e)
        {
            WebProgress.Value = 0;
            WebProgress.Visibility = System.Windows.Visibility.Visible;
            ProgressTime.Start();
        }

        private void Web_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            ProgressTime.Stop();
            WebProgress.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Runs once per second, and once the value reaches PROGRESS_MAX the timer stops itself.
        /// </summary>
        private void ProgressTime_Tick(object sender, EventArgs e)
        {
            if (WebProgress.Value < PROGRESS_MAX)
            {
                WebProgress.Value += PROGRESS_STEP;
            }
            else
            {
                ProgressTime.Stop();
            }
        }

        /// <summary>
        /// Set only on touch down and never moved after that. For a down at (10,10), a move to
        /// (12,13) is forwarded because Y changed by 3, and every later move beyond the threshold
        /// is forwarded too.
        /// </summary>
        Point PointStart;

        /// <summary>
        /// The move goes to the topmost registered element under the current point, not the one
        /// touched at down. Script errors are swallowed so that a page without the helper functions
        /// cannot break touch handling.
        /// </summary>
        private void Web_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Border)
            {
                WebBorder = e.OriginalSource as Border;
            }

            Point pt = e.GetPosition(Web);
            MoveDom dom = GetBestMoveDom(pt);
            if (null != dom && (Math.Abs((pt.X - PointStart.X)) >= MinMove.Width
                || Math.Abs((pt.Y - PointStart.Y)) >= MinMove.Height))
            {
                try
                {
                    Web.InvokeScript("ObnoViaDispatchMove", dom.DomId,
                        TranslateCoordinate(pt.X), TranslateCoordinate(pt.Y));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The manipulation handler is removed and then added again so it is attached only once,
        /// however many times the touch goes down.
        /// </summary>
        private void Web_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Border)
            {
                WebBorder = e.OriginalSource as Border;
            }

            WebBorder.ManipulationDelta -= this.Border_ManiDelta;
            WebBorder.ManipulationDelta += this.Border_ManiDelta;
            Point pt = e.GetPosition(Web);
            MoveDom dom = GetBestMoveDom(pt);
            PointStart = pt;
            if (null != dom)
            {
                try
                {
                    Web.InvokeScript("ObnoViaDispatchDown", dom.DomId,
                        TranslateCoordinate(pt.X), TranslateCoordinate(pt.Y));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Like down, the release goes to whichever registered element is topmost under the release
        /// point.
        /// </summary>
        private void Web_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Border)
            {
                WebBorder = e.OriginalSource as Border;
            }

            Point pt = e.GetPosition(Web);
            MoveDom dom = GetBestMoveDom(pt);
            if (null != dom)
            {
                try
                {
                    Web.InvokeScript("ObnoViaDispatchUp", dom.DomId,
                        TranslateCoordinate(pt.X), TranslateCoordinate(pt.Y));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Marking the manipulation as handled on the browser's border, which the down handler
        /// attaches here, keeps the border from acting on the touch itself.
        /// </summary>
        private void Border_ManiDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // 屏蔽该事件
            e.Handled = true;
        }

        /// <summary>
        /// The URI is kept in a static field because the new page instance reads it in its
        /// constructor.
        /// </summary>
        public static void OpenGame(Uri uri, Page SrcPage)
        {
            OpenUri = uri;
            SrcPage.NavigationService.Navigate(new Uri("/Game.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Replaced together with the browser, and the old manager's sessions are closed first.
        /// </summary>
        private static JsWebSocketManager WSocket;

        private Border WebBorder;

        /// <summary>
        /// Saved by ChangeOrientation and applied again when the page returns without a new game
        /// URI.
        /// </summary>
        private static PageOrientation GameOrientation;
        private static SupportedPageOrientation GameSupportOrientation;

        /// <summary>
        /// Landscape uses the larger host dimension as width, so an 800 by 480 host gives 800 wide
        /// and 480 high in landscape and 480 by 800 in portrait. The result is saved for later
        /// instances and for TranslateCoordinate.
        /// </summary>
        private void ChangeOrientation(bool IsHorizontal)
        {
            double width = Application.Current.Host.Content.ActualWidth;
            double height = Application.Current.Host.Content.ActualHeight;
            if (IsHorizontal)
            {
                this.SupportedOrientations = SupportedPageOrientation.Landscape;
                this.Orientation = PageOrientation.Landscape;
                Web.Width = Math.Max(width, height);
                Web.Height = Math.Min(width, height);
            }
            else
            {
                this.SupportedOrientations = SupportedPageOrientation.Portrait;
                this.Orientation = PageOrientation.Portrait;
                Web.Width = Math.Min(width, height);
                Web.Height = Math.Max(width, height);
            }

            Game.GameOrientation = this.Orientation;
            Game.GameSupportOrientation = this.SupportedOrientations;
        }

        /// <summary>
        /// A new browser is built when none exists or a URI is given, and each build clears the
        /// registrations, the injection flags and the old sockets. Without a URI the existing
        /// browser and its page are kept.
        /// </summary>
        private void InitWebBrowser(Uri uri)
        {
            string orgUri = null;
            if (null != uri)
            {
                orgUri = uri.ToString();
            }
            if (null == Web || !string.IsNullOrEmpty(orgUri))
            {
                Web = new WebBrowser();
                Web.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Web.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                Web.Height = Application.Current.Host.Content.ActualHeight;
                Web.Width = Application.Current.Host.Content.ActualWidth;
                Web.IsScriptEnabled = true;
                Web.ScriptNotify += new EventHandler<NotifyEventArgs>(Web_ScriptNotify);
                Web.Navigated += new EventHandler<System.Windows.Navigation.NavigationEventArgs>(Web_Navigated);
                Web.Navigating += new EventHandler<Microsoft.Phone.Controls.NavigatingEventArgs>(Web_Navigating);
                Web.NavigationFailed += new System.Windows.Navigation.NavigationFailedEventHandler(Web_NavigationFailed);
                Web.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(Web_LoadCompleted);
                Web.MouseMove += new MouseEventHandler(Web_MouseMove);
                Web.MouseLeftButtonDown += new MouseButtonEventHandler(Web_MouseLeftButtonDown);
                Web.MouseLeftButtonUp += new MouseButtonEventHandler(Web_MouseLeftButtonUp);

                MoveList.Clear();
                InjectRegDom = false;
                InjectWebSocket = false;
                if (null != WSocket)
                {
                    WSocket.CloseAll();
                }
                WSocket = new JsWebSocketManager(Web);
            }

            // No URI means returning to the current game, so its saved orientation is restored
            // instead of read from a URL.
            if (string.IsNullOrEmpty(orgUri))
            {
                this.Orientation = GameOrientation;
                this.SupportedOrientations = GameSupportOrientation;
            }
            else
            {
                ChangeOrientation(IsHorizontalGame(orgUri));
            }
            if (null != uri)
            {
                Web.Navigate(uri);
            }
            // The shared browser leaves the previous game page first.
            Panel oldParent = Web.Parent as Panel;
            if (oldParent != null)
            {
                oldParent.Children.Remove(Web);
            }
            // Index 0 puts the browser under the other LayoutRoot children, so the progress bar
            // drawn later stays visible above it.
            LayoutRoot.Children.Insert(0, Web);
        }

        /// <summary>
        /// OK saves the exit time before throwing, so the value is written even though the handler
        /// never returns normally. Cancel stops the back navigation.
        /// </summary>
        private void OnBackKeyPressed(object sender, CancelEventArgs e)
        {
            MessageBoxResult res = MessageBox.Show(MainPage.GetResourceString("IsExit"), "", MessageBoxButton.OKCancel);
            if (MessageBoxResult.OK == res)
            {
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Config.Set("lastExitTime", time);
                Config.Save();
                throw new UnauthorizedAccessException();
            }
            else
            {
                e.Cancel = true;
                base.OnBackKeyPress(e);
            }
        }

        /// <summary>
        /// Every containing rectangle replaces the previous match, so the entry latest in the
        /// z-sorted list, which has the highest z, wins. Returns null when no rectangle contains
        /// the point.
        /// </summary>
        private MoveDom GetBestMoveDom(Point pt)
        {
            MoveDom dom = null;
            foreach (MoveDom unit in MoveList)
            {
                if (unit.DomRect.Contains(pt))
                {
                    dom = unit;
                }
            }
            return dom;
        }

        /// <summary>
        /// Looks in the lower-cased text from the first '?' onward, so "g?UrlType=Game&amp;a=1"
        /// counts. A '?' at index 0 never counts, and a plain substring test also matches
        /// "urltype=games".
        /// </summary>
        public static bool IsGamePage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                int index = url.IndexOf('?');
                if (index > 0)
                {
                    string query = url.Substring(index).ToLower();
                    if (query.IndexOf("urltype=game") != -1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same query test as IsGamePage with "screen=cross", which selects the landscape
        /// layout.
        /// </summary>
        public static bool IsHorizontalGame(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                int index = url.IndexOf('?');
                if (index > 0)
                {
                    string query = url.Substring(index).ToLower();
                    if (query.IndexOf("screen=cross") != -1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Portrait coordinates are multiplied by 1.5 and truncated, so 101.3 becomes "151".
        /// Landscape coordinates are only truncated, so 101.9 becomes "101".
        /// </summary>
        private static string TranslateCoordinate(double coordinate)
        {
            if (PageOrientation.Portrait == GameOrientation)
            {
                return Convert.ToString((int)(coordinate * 1.5));
            }
            else
            {
                return Convert.ToString((int)coordinate);
            }
        }
    }

    /// <summary>
    /// The rectangle is in browser coordinates from the page, and z orders overlapping entries.
    /// </summary>
    public class MoveDom
    {
        public string DomId;
        public Rect DomRect;
        public int z;
    }

    /// <summary>
    /// A fixed-capacity byte collector. Appending past the capacity given to the constructor
    /// throws, Length counts the bytes appended so far, and nothing resets it.
    /// </summary>
    public class ByteBuffer
    {
        public int Length
        {
            get
            {
                return Pos;
            }
        }

        public ByteBuffer(int maxLen)
        {
            this.buffer = new byte[maxLen];
            Pos = 0;
        }

        /// <summary>
        /// Copies from the start of the buffer, so len can read past the appended bytes, up to the
        /// full capacity.
        /// </summary>
        public void Copy(byte[] des, int len)
        {
            System.Array.Copy(this.buffer, des, len);
        }

        public void Append(byte b)
        {
            this.buffer[this.Pos++] = b;
        }

        /// <summary>
        /// Only the bytes appended so far are decoded.
        /// </summary>
        public override string ToString()
        {
            return Encoding.UTF8.GetString(this.buffer, 0, this.Length);
        }

        private int Pos { get; set; }
        private byte[] buffer;
    }

    /// <summary>
    /// Keeps the last five reported data lengths in a sliding window. Five zeros report an error,
    /// while 0,0,3,0,0 does not until five more zeros have pushed the 3 out.
    /// </summary>
    public class ServerErrorVerify
    {
        public ServerErrorVerify()
        {
            this.list = new System.Collections.Generic.List<int>(MaxErrorDataLen);
        }

        public void AddServerData(int dataLen)
        {
            if (this.list.Count < MaxErrorDataLen)
            {
                this.list.Add(dataLen);
            }
            else if (this.list.Count == MaxErrorDataLen)
            {
                this.list.RemoveAt(0);
                this.list.Add(dataLen);
            }
        }

        /// <summary>
        /// Fewer than five reports never count as an error, even if all of them are zero.
        /// </summary>
        public bool IsErrorOccur()
        {
            if (this.list.Count < MaxErrorDataLen)
            {
                return false;
            }

            for (int i = 0; i < MaxErrorDataLen; i++)
            {
                if (this.list[i] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// After clearing, five new reports are needed before an error can be reported again.
        /// </summary>
        public void ClearServerData()
        {
            this.list.Clear();
        }

        private const int MaxErrorDataLen = 5;
        private System.Collections.Generic.List<int> list;
    }
}
