/*
 * Hosts a web browser that shows a game portal and keeps its own back and forward history. Game
 * pages are not loaded in the browser but handed to a separate game view. Every navigation passes
 * through NavigatList: Navigate and the Navigating handler append addresses, while Forward and
 * Back move its index and set m_ForwardOrBack so the handler does not append the address again.
 * The page cookie is saved in Config, where Report later reads a user id from it and sends start
 * and update-check reports along with the exit time saved on leaving. A static game list records
 * each game opened, and JsWebSocketManager keeps one socket client per string key for a browser.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.Windows.Threading;
using System.Resources;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

namespace ObnoVia
{
    /// <summary>
    /// 主界面
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Shared through the static field; an entry is added each time a game page is intercepted,
        /// and GameLoaded renames the entry at index 0 and saves the list.
        /// </summary>
        public static GameInfos m_GameList = new GameInfos();

        /// <summary>
        /// Fires every 500 ms to move the progress bar while a page loads; it is stopped when a
        /// game opens or the page is left, and started again when the page is shown.
        /// </summary>
        private DispatcherTimer Time = null;

        /// <summary>
        /// Creates the ResourceManager over the String_CN resources on first use and reuses it
        /// afterwards; ResourceManager.GetString yields null for a key it does not hold.
        /// </summary>
        public static string GetResourceString(string key)
        {
            if (TextResource == null)
            {
                TextResource = new ResourceManager("ObnoVia.Resources.String_CN", Assembly.Load("ObnoVia"));
            }
            return TextResource.GetString(key);
        }

        private static ResourceManager TextResource = null;  
         
        /// <summary>
        /// Set in the constructor to the last MainPage built, so static callers can reach the page
        /// through GetMainPage.
        /// </summary>
        private static MainPage GlobalMainPage = null;

        private NavigatList m_NavigatList;

        /// <summary>
        /// True while a navigation was started by Forward or Back, telling Web_Navigating not to
        /// append the address the history already holds; Navigate and Web_Navigated reset it.
        /// </summary>
        private bool m_ForwardOrBack;

        private Report report;

        public MainPage()
        {
            InitializeComponent();
            GlobalMainPage = this;
            m_NavigatList = new NavigatList();
            // m_NavigatList must be created first, because Navigate both loads the start page and
            // appends it as the first history entry.
            Navigate(new Uri("http://www.gamehall.example/apps"));
            report = new Report();
            // The start report is sent each time the page is constructed; the upload runs in the
            // background.
            report.StartAppReport();

            Web.IsScriptEnabled = true;
            Time = new DispatcherTimer();
            Time.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Time.Tick += new EventHandler(Time_Tick);
            Time.Start();
             
        }

        /// <summary>
        /// While a load is under way the value is at least 1, so it grows by 1 every half second
        /// until LoadCompleted or NavigationFailed sets it back to 0; at 0 the bar is idle and left
        /// alone.
        /// </summary>
        private void Time_Tick(object sender, EventArgs e)
        {
            if (ProgBar.Value > 0)
            {
                ProgBar.Value += 1;
            }
        }

        public static MainPage GetMainPage()
        {
            return GlobalMainPage;
        }

        /// <summary>
        /// 网页跳转
        /// </summary>
        /// <param name="uri"></param>
        public void Navigate(Uri uri)
        {
            // A null address neither navigates nor touches the history, but the flag is still
            // cleared.
            if (uri != null)
            {
                Web.Navigate(uri);
                // Web_Navigating may append the same address as well; Append skips an address
                // equal to the current entry, so one visit gives one entry.
                m_NavigatList.Append(uri);
            }
            m_ForwardOrBack = false;
        }

        /// <summary>
        /// 前进
        /// </summary>
        public void Forward()
        {
            // The click handler checks CanForward first, since NavigatList.Forward returns null
            // when nothing is ahead.
            Uri uri = m_NavigatList.Forward();
            // The help page is stored as an empty relative Uri whose text is empty, so reaching
            // that entry reloads the help HTML instead of navigating.
            if (string.IsNullOrEmpty(uri.ToString()))
            {
                LoadHelp();
            }
            else
            {
                Web.Navigate(uri);
            }
            // With the flag true, Web_Navigating leaves the history alone for this navigation;
            // Web_Navigated clears it again.
            m_ForwardOrBack = true;
        }

        /// <summary>
        /// 后退
        /// </summary>
        public void Back()
        {
            // Mirrors Forward: the index moves back one entry, and the empty entry again stands
            // for the help page.
            Uri uri = m_NavigatList.Back();
            if (string.IsNullOrEmpty(uri.ToString()))
            {
                LoadHelp();
            }
            else
            {
                Web.Navigate(uri);
            }
            m_ForwardOrBack = true;
        }

        /// <summary>
        /// 前进
        /// </summary>
        private void Forward_Click(object sender, EventArgs e)
        {
            if (m_NavigatList.CanForward)
            {
                Forward();
            }
        }

        /// <summary>
        /// 后退
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            if (m_NavigatList.CanBack)
            {
                Back();
            }
        }

        /// <summary>
        /// 前进 后退按钮状态
        /// </summary>
        private void PageButtonState()
        {
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).IsEnabled = m_NavigatList.CanBack;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = m_NavigatList.CanForward;
        }

        #region web event
        /// <summary>
        /// A failed load hides and resets the progress bar, which also stops Time_Tick from
        /// advancing it, and refreshes the back and forward menu items.
        /// </summary>
        private void Web_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            ProgBar.Visibility = Visibility.Collapsed;
            ProgBar.Value = 0;
            PageButtonState();
        }

        /// <summary>
        /// 网页开始
        /// </summary>
        private void Web_Navigating(object sender, NavigatingEventArgs e)
        {
            // Value 1 marks the load as started so Time_Tick begins to advance the bar.
            ProgBar.Visibility = Visibility.Visible;
            ProgBar.Value = 1;

            string strUrl = e.Uri.AbsoluteUri;
            // Game pages are cancelled here and opened in the game view; the browser keeps its
            // current page and the address is not added to the history.
            if (strUrl != null && Game.IsGamePage(strUrl))
            {
                //此处用来绘制游戏界面
                e.Cancel = true;
                GameInfo game = new GameInfo();
                game.Url = strUrl;

                //开始游戏时间
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                game.GameTime = time;
                game.GameName = GetResourceString("NoTitle");
                // The entry carries the NoTitle text until GameLoaded supplies the real name.
                m_GameList.AddItem(game);
                // The timer stays stopped while the game runs; OnNavigatedTo starts it again when
                // this page is shown.
                Time.Stop();
                Game.OpenGame(e.Uri, this);
                ProgBar.Visibility = Visibility.Collapsed;
                ProgBar.Value = 0;
                return;
            }
            // Only navigations not started by Forward or Back are recorded, so moving through the
            // history does not cut off the entries ahead.
            if (!m_ForwardOrBack)
            {
                Uri uri = e.Uri;
                // Links followed inside the page reach the history through this call; for
                // addresses that came through Navigate, Append drops the repeat.
                m_NavigatList.Append(uri);

                //获取cookie
                string cookie = GetCookie();
                // Before a page has loaded there is no cookie to read, and the saved one stays.
                if (cookie != null)
                {
                    // The cookie is read while the old page is still loaded, so it belongs to the
                    // page being left; Report.GetUserID later parses the saved value.
                    Config.Set("cookie", cookie);
                }
            }
        }

        /// <summary>
        /// 网页结束
        /// </summary>
        private void Web_Navigated(object sender, NavigationEventArgs e)
        {
            // Clearing the flag here makes the next navigation, such as a tapped link, be recorded
            // again.
            m_ForwardOrBack = false;
            PageButtonState();
        }

        /// <summary>
        /// The bar is hidden only when loading completes, not at Navigated, so it stays visible
        /// while the page content loads.
        /// </summary>
        private void Web_LoadCompleted(object sender, NavigationEventArgs e)
        {
            ProgBar.Visibility = Visibility.Collapsed;
            ProgBar.Value = 0;
        }

        #endregion

        #region 底部按钮

        //历史记录
        private void History_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/RecentList.xaml", UriKind.Relative));
        }

        //游戏
        private void Game_Click(object sender, EventArgs e)
        {
            // Unlike Web_Navigating, this passes no address and adds no entry to the game list.
            Game.OpenGame(null, this);
        }

        //清除历史
        private void Clean_Click(object sender, EventArgs e)
        {
            // The list is emptied and then saved; while it stays empty, GameLoaded returns early
            // without renaming anything.
            m_GameList.Clear();
            m_GameList.Save();
        }

        //检查更新
        private void CheakUpDate_Click(object sender, EventArgs e)
        {
            // When the upload completes, Report shows the server's reply to this report in a
            // message box.
            report.CheckUpdateReport();
        }

        //意见反馈
        private void Feedback_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("http://phone.obnovia.example/snsfeedback.do?action=toFeedback&page=1");
            // Goes through Navigate so the feedback page enters the history like any other
            // address.
            Navigate(uri);
        }

        //帮助
        private void Help_Click(object sender, EventArgs e)
        {
            LoadHelp();
            // The help page's history entry is the empty address, which Back and Forward show as help.
            m_NavigatList.Append(new Uri("", UriKind.Relative));
            PageButtonState();
        }

        //关于
        private void About_Click(object sender, EventArgs e)
        {
            MessageBox.Show("掌游客户端v1.0");
        }
        #endregion

        /// <summary>
        /// 游戏加载关闭
        /// </summary>
        public static void GameLoaded(string strName)
        {
            // With no game recorded there is no entry to rename, so nothing is saved.
            if (m_GameList.Count == 0)
            {
                return;
            }
            // A null or empty name falls back to the NoTitle text, the same default set when the
            // game was opened.
            if (!string.IsNullOrEmpty(strName))
            {
                m_GameList[0].GameName = strName;
            }
            else
            {
                m_GameList[0].GameName = GetResourceString("NoTitle");
            }
            m_GameList.Save();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Pressing Back always asks first; OK lets the back press go on, while Cancel keeps
            // the page open.
            MessageBoxResult mbr = MessageBox.Show(GetResourceString("IsExit"), "", MessageBoxButton.OKCancel);
            if (mbr == MessageBoxResult.OK)
            {

                //保存最后一次退出时间
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Stored for Report, which sends it as LASTTIME in the next start report.
                Config.Set("lastExitTime", time);
                Config.Save();
            }
            else
            {
                // Cancelling the event keeps the page open and skips saving the exit time.
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// 显示帮助页面
        /// </summary>
        public void LoadHelp()
        {
            // If the resource is missing, the stream is null and the StreamReader constructor
            // throws; the catch then leaves the browser on its current page.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObnoVia.Resources.File.Help.htm"))
            {
                try
                {
                    StreamReader reader = new StreamReader(stream);
                    string str = reader.ReadToEnd();
                    Web.NavigateToString(ConvertExtendedASCII(str));
                    // The help page is not a Uri, so the flag is cleared and the history is left
                    // to the caller: Help_Click records it as the empty address.
                    m_ForwardOrBack = false;

                    reader.Close();
                    stream.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static string ConvertExtendedASCII(string HTML)
        {
            StringBuilder retval = new StringBuilder();
            foreach (char ch in HTML)
            {
                // Every character above 127 is written as a numeric HTML entity, so the string
                // passed to NavigateToString holds only ASCII. For example, 'é' (233) becomes
                // "&#233;".
                int charInt = Convert.ToInt32(ch);
                // 127 is the last ASCII code, so plain ASCII text passes through unchanged; for
                // example 'A' (65) stays 'A'.
                if (charInt > 127)
                    retval.AppendFormat("&#{0};", charInt);
                else
                    retval.Append(ch);
            }
            return retval.ToString();
        }

        /// <summary>
        /// 获取cookie
        /// </summary>
        /// <returns></returns>
        public string GetCookie()
        {
            try
            {
                // Runs eval on document.cookie inside the page, which needs the script support
                // enabled in the constructor; a failure or a non-string result gives null.
                object cookie = Web.InvokeScript("eval", new string[] { "document.cookie" });
                if (cookie is string)
                {
                    return (string)cookie;
                }
            }
            catch (Exception)
            {
                
            }
            return null;
        }

        #region page event
        protected override void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        //离开一个页面
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (Time.IsEnabled)
            {
                Time.Stop();
            }
        }

        /// <summary>
        /// Pairs with OnNavigatedFrom and with the stop in Web_Navigating, so the bar can move
        /// again once this page is back in view.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!Time.IsEnabled)
            {
                Time.Start();
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
        #endregion
    }

    /// <summary>
    /// Keeps at most one JsWebSocketClient per key for one browser and routes sends and closes to
    /// it by key.
    /// </summary>
    public class JsWebSocketManager
    {
        /// <summary>
        /// 记忆每个页面的WebSocket
        /// </summary>
        private Dictionary<string, JsWebSocketClient> WebSocketList;

        private WebBrowser webBrowser;

        /// <summary>
        /// 创建一个WebSocket连接
        /// </summary>
        /// <param name="wb"></param>
        public JsWebSocketManager(WebBrowser wb)
        {
            if (wb == null)
            {
                // A browser is required because every client is created against it.
                throw new ArgumentNullException();
            }
            webBrowser = wb;
            //初始化
            WebSocketList = new Dictionary<string, JsWebSocketClient>();
        }

        /// <summary>
        /// 新建WebSocket
        /// </summary>
        /// <param name="key"></param>
        /// <param name="uri"></param>
        public JsWebSocketClient NewSession(string key, Uri uri)
        {
            JsWebSocketClient client = null;

            // An existing key returns the stored client and ignores the new uri; a failed creation
            // returns null and stores nothing, so a later call with that key tries again.
            if (!WebSocketList.ContainsKey(key))
            {
                client = JsWebSocketClient.CreateNewClient(webBrowser, uri, key);
                
                if (client != null)
                {
                    WebSocketList.Add(key, client);
                }
            }
            else
            {
                WebSocketList.TryGetValue(key, out client);
            }

            return client;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="text"></param>
        public void Send(string key, string text)
        {
            JsWebSocketClient client = null;
            // An unknown key leaves client null, and the text is dropped without error.
            WebSocketList.TryGetValue(key, out client);

            if (client != null)
            {
                client.Send(text);
            }
        }

        /// <summary>
        /// 关闭某个WebSocket连接,关闭一个连接
        /// </summary>
        /// <param name="key"></param>
        public void Close(string key)
        {
            JsWebSocketClient client = null;
            WebSocketList.TryGetValue(key, out client);
            if (client != null)
            {
                client.Close();
                // Removing the key lets NewSession create a fresh client under it later.
                WebSocketList.Remove(key);
            }
        }

        /// <summary>
        /// 关闭所有！关闭全部
        /// </summary>
        public void CloseAll()
        {
            foreach (var item in WebSocketList)
            {
                // Each client's ID is cleared and the client closed; the map is emptied
                // afterwards, so no key stays in use.
                item.Value.ID = null;
                item.Value.Close();
            }

            //清空
            WebSocketList.Clear();
        }
    }


    /// <summary>
    /// Sends usage reports to the server as one comma-separated string of NAME=value fields,
    /// tagging each upload with its report type so the completion handler knows which reply to
    /// show.
    /// </summary>
    public class Report
    {
        public static readonly string KLC = "YOUR_APP_LICENCE_CODE";
        /// <summary>
        /// These numbers are sent as REQUEST_TYPE; for example, EStartApp is written as 50.
        /// </summary>
        private enum TReportType
        {
            EDownLoad = 1,
            EStartApp = 50,
            EStartGame = 51,
            ECheckUpdate = 52
        }

        public  Report()
        {
        }

        public void StartAppReport()
        {
            SendReport(TReportType.EStartApp);
        }

        public void CheckUpdateReport()
        {
            SendReport(TReportType.ECheckUpdate);
        }

        private void SendReport(TReportType type)
        {
            WebClient client = new WebClient();
            client.UploadProgressChanged += new UploadProgressChangedEventHandler(WebClient_UploadProgressChanged);
            client.UploadStringCompleted += new UploadStringCompletedEventHandler(WebClient_UploadStringCompleted);
            // Fields are joined in a fixed order; a start report with no saved cookie or exit time
            // gives REQUEST_TYPE=50, then LC and the licence constant, USERID=0, the device id,
            // APPVERSION=0, CHANNELCODE=0 and LASTTIME=0000-00-00 00:00:00.
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            strBuilder.Append("REQUEST_TYPE=");
            strBuilder.Append((int)type);

            strBuilder.Append(",LC=");
            strBuilder.Append(KLC);

            strBuilder.Append(",USERID=");
            string UserId = GetUserID();
            // A null id, meaning no saved cookie or no jrun_uid value in it, is sent as 0.
            if (UserId != null)
            {
                strBuilder.Append(UserId);
            }
            else
            {
                strBuilder.Append('0');
            }

            strBuilder.Append(",IMEI=");
            strBuilder.Append(GetDeviceUniqueId());

            strBuilder.Append(",APPVERSION=");
            strBuilder.Append("0");

            strBuilder.Append(",CHANNELCODE=");
            strBuilder.Append("0");

            strBuilder.Append(",LASTTIME=");
            // Reads the value OnBackKeyPress saves when the user confirms exit; before any such
            // exit there is none, and a zero date is sent instead.
            string lastTime = Config.Get("lastExitTime") as string;
            if (lastTime != null)
            {
                strBuilder.Append(lastTime);
            }
            else
            {
                strBuilder.Append("0000-00-00 00:00:00");
            }

            string strDesUri = "http://phone.obnovia.example/obnovia.do";
            // The upload is asynchronous, so SendReport returns before the server answers.
            client.UploadStringAsync(new Uri(strDesUri), null, strBuilder.ToString(), type);
        }

        private void WebClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// The report type passed as user state picks the reply to show; e.Result throws when the
        /// upload failed, the catch absorbs it, and nothing is shown.
        /// </summary>
        private void WebClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    string result = e.Result;
                    // The server's answer to a check for updates is shown.
                    if ((TReportType)e.UserState == TReportType.ECheckUpdate)
                    {
                        MessageBox.Show(result);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetDeviceUniqueId()
        {
            // Each byte is written as its decimal number with no separator, so bytes 1, 23 and 200
            // give "123200".
            byte[] deviceId = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
            string value = "";
            foreach (byte b in deviceId)
            {
                value += b.ToString();
            }
           return value;
        }

        public string GetCookie()
        {
            return (string)Config.Get("cookie");
        }

        /// <summary>
        /// Finds the first jrun_uid in the saved cookie, skips to the next '=', and copies
        /// characters up to the next ';' or the end. For "a=1; jrun_uid=42; b=2" it returns "42",
        /// and for a cookie ending in "jrun_uid=42" the collected "42" is used after the loop. An
        /// empty value followed by ';' gives an empty string, while an empty value at the end gives
        /// null.
        /// </summary>
        public string GetUserID()
        {
            string userIdName = "jrun_uid";
            string cookie = GetCookie();

            string str = null;

            if (cookie != null)
            {
                int startPos = cookie.IndexOf(userIdName);
                
                if (startPos >= 0)
                {
                    int nPos = cookie.IndexOf('=', startPos + userIdName.Length);
                    if (nPos >= 0)
                    {
                        int nStart = nPos + 1;
                        System.Text.StringBuilder data = new StringBuilder();
                        for (int i = nStart; i < cookie.Length; i++)
                        {
                            char charTemp = cookie[i];
                            if (charTemp != ';')
                            {
                                data.Append(charTemp);
                            }
                            else
                            {
                                str = data.ToString();
                                break;
                            }
                        }
                        if (str == null && data.Length > 0)
                        {
                            str = data.ToString();
                        }
                    }
                }
            }

            return str;
        }
    }

    /// <summary>
    /// Keeps visited addresses in order with an index to the current one; -1 means empty, and
    /// appending after moving back drops the entries ahead.
    /// </summary>
    public class NavigatList
    {
        protected List<Uri> m_NavigatList;

        protected int m_CurIndex;

        public NavigatList()
        {
            m_NavigatList = new List<Uri>();
            m_CurIndex = -1;
        }

        public bool CanForward
        {
            get
            {
                // With [A, B, C] at index 1, 1 < 2 so forward is possible; at index 2 it is not.
                if (m_CurIndex < (m_NavigatList.Count - 1))
                {
                    return true;
                }
                return false;
            }
        }

        public bool CanBack
        {
            get
            {
                // Index 0 is the first entry, so going back needs an index of at least 1; the
                // empty list at -1 also gives false.
                if (m_CurIndex > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public Uri CurUri
        {
            get
            {
                return m_NavigatList[m_CurIndex];
            }
        }

        /// <summary>
        /// Returns null without moving when nothing is ahead.
        /// </summary>
        public Uri Forward()
        {
            if (CanForward)
            {
                m_CurIndex++;
                return m_NavigatList[m_CurIndex];
            }
            return null;
        }

        /// <summary>
        /// Returns null without moving when at the first entry or empty.
        /// </summary>
        public Uri Back()
        {
            if (CanBack)
            {
                m_CurIndex--;
                return m_NavigatList[m_CurIndex];
            }
            return null;
        }

        public void Append(Uri uri)
        {
            // A null address is rejected before the history is changed.
            if (uri == null)
            {
                throw new ArgumentNullException("Uri为空");
            }
            //进行跳槽
            for (int i = m_NavigatList.Count - 1; i > m_CurIndex; i--)
            {
                // Entries after the current index are removed from the end backwards; with [A, B,
                // C] at index 0, C and then B are removed before D is added, giving [A, D] at
                // index 1.
                m_NavigatList.RemoveAt(i);
            }
            // On an empty list the first address is always added and the index becomes 0.
            if (m_CurIndex < 0)
            {
                m_NavigatList.Add(uri);
                m_CurIndex++;
            }
            else
            {
                // Uri equality compares the addresses, so appending the current address again
                // leaves the list and index unchanged.
                if (uri != m_NavigatList[m_CurIndex])
                {
                    m_NavigatList.Add(uri);
                    m_CurIndex++;
                }
            }
        }

        private void Add(int index, Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("Uri为空");
            }
            // Inserts at the given position without moving the current index.
            m_NavigatList.Insert(index, uri);
        }

        private void Remove(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("Uri为空");
            }
            m_NavigatList.Remove(uri);
        }

        private void Remove(int index)
        {
            // Rejects an index outside the list before removing.
            if (index < 0 || index >= m_NavigatList.Count)
            {
                throw new ArgumentOutOfRangeException("索引超出范围");
            }
            m_NavigatList.RemoveAt(index);
        }
    }

    /// <summary>
    /// One opened game: its page address, start time text and display name, plus a saved flag.
    /// </summary>
    public class GameInfo
    {
        public string GameName { get; set; }

        public string GameTime { get; set; }
        public bool m_IsSave;
        /// <summary>
        /// Returns the Saved or NotSaved resource text for m_IsSave, so the flag can be shown
        /// directly as text.
        /// </summary>
        public string IsSave
        {
            get
            {
                if (m_IsSave)
                {
                    return MainPage.GetResourceString("Saved");
                }
                else
                {
                    return MainPage.GetResourceString("NotSaved");
                }
            }
        }

        public string Url { get; set; }
    }
}
