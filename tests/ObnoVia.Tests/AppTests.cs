/*
 * Tests the app end to end by feeding a Phone text commands such as link, menu, notify, down and
 * back, then searching the transcript it writes into one shared StringWriter. The constructor
 * empties the isolated settings and the static game list, so each test starts from first launch.
 * Reports leave through WebRequest.DefaultWebProxy. Tests that read them point that proxy at their
 * own HttpListener, and Report answers one request and returns its body. WebSocket tests start a
 * GameServer on a free port and poll the transcript with WaitFor, because events arrive
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ObnoVia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives ObnoVia through the stand-in phone as a user does.</summary>
public class AppTests
{
    private const string Home = "http://www.gamehall.example/";
    private const string CrossGame = "http://games.example/play?urltype=game&screen=cross";
    /// <summary>
    /// Output from every Start within a test piles up here, so later checks use EndsWith or a cut
    /// substring to look only at the newest lines.
    /// </summary>
    private readonly StringWriter screen = new StringWriter();
    private Phone phone;

    public AppTests()
    {
        // Cleared settings are why the first launch reports USERID=0 and a zero LASTTIME.
        IsolatedStorageSettings.ApplicationSettings.Clear();
        MainPage.m_GameList.Clear();
        // Reports go nowhere unless a test listens for them.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9/");
    }

    private string Screen => screen.ToString();

    private Phone Start()
    {
        phone = new Phone(screen);
        phone.Input();
        return phone;
    }

    /// <summary>
    /// The loaded command carries the page title, which becomes the name of the game's entry.
    /// </summary>
    private void OpenGame(string url, string title)
    {
        Start().Input("link " + url, "loaded " + title);
    }

    /// <summary>
    /// Binding port 0 lets the system choose an unused port; the listener is released so the caller
    /// can bind it.
    /// </summary>
    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A listener of the test's own for the reports, reached as the web proxy.</summary>
    private static HttpListener ReportListener()
    {
        int port = FreePort();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + port + "/");
        listener.Start();
        // This replaces the constructor's proxy, so reports reach this listener instead of going
        // nowhere.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
        return listener;
    }

    private static string Report(HttpListener listener, string answer)
    {
        var next = listener.GetContextAsync();
        Assert.True(next.Wait(10000), "no report");
        // The listener is reached as a proxy, so the request line carries the full target address
        // and RawUrl is an absolute URL rather than a path.
        Assert.Equal("http://phone.obnovia.example/obnovia.do", next.Result.Request.RawUrl);
        string body = new StreamReader(next.Result.Request.InputStream).ReadToEnd();
        byte[] reply = Encoding.UTF8.GetBytes(answer);
        // The answer becomes the response body; closing the response sends it.
        next.Result.Response.OutputStream.Write(reply, 0, reply.Length);
        next.Result.Response.Close();
        return body;
    }

    [Fact]
    public void StartReportsAndTheNextStartSendsTheUserAndExitTime()
    {
        using HttpListener listener = ReportListener();
        Start();
        Assert.Contains("page MainPage Portrait", Screen);
        Assert.Contains("MainPage: navigates to " + Home + "apps", Screen);
        // The IMEI field must hold 20 to 60 digits.
        Assert.Matches(@"^REQUEST_TYPE=50,LC=\w+,USERID=0,IMEI=\d{20,60},APPVERSION=0,CHANNELCODE=0,LASTTIME=0000-00-00 00:00:00$", Report(listener, ""));

        // The jrun_uid value in the cookie is what the next launch reports as USERID. The exit
        // question is answered cancel first, which keeps the app open, and then ok, which closes
        // it.
        phone.Input("cookie a=1; jrun_uid=42", "link " + Home + "a", "back", "cancel");
        Assert.False(phone.Closed);
        phone.Input("back", "ok");
        Assert.True(phone.Closed);

        Start();
        string lastExit = (string)Config.Get("lastExitTime");
        // Only the date and hour are compared, so a minute rollover between closing and checking
        // cannot fail the test.
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd HH"), lastExit);
        Assert.Matches(",USERID=42,.*,LASTTIME=" + lastExit + "$", Report(listener, ""));
    }

    [Fact]
    public void CheckUpdateShowsTheServerAnswer()
    {
        using HttpListener listener = ReportListener();
        Start();
        Report(listener, "");
        phone.Input("menu 检查更新");
        Assert.StartsWith("REQUEST_TYPE=52,LC=", Report(listener, "1.1"));
        // The ok is queued directly rather than through Input because the message box appears only
        // after the reply arrives on another thread.
        phone.Lines.Add("ok");
        Assert.True(phone.WaitFor(() => Screen.Contains("message box: 1.1 [ok]")));
    }

    [Fact]
    public void BackAndForwardMoveThroughThePagesFollowed()
    {
        Start().Input("link " + Home + "a", "link " + Home + "b", "menu");
        // Right after two links there is nowhere to go forward, so 前进 is listed as disabled.
        Assert.Contains("后退\n前进 (disabled)\n", Screen);
        phone.Input("menu 后退", "menu");
        // The cut ends before 历史记录 in the second menu, so EndsWith checks that menu's back and
        // forward entries, both enabled after going back once.
        Assert.EndsWith("navigates to " + Home + "a\n后退\n前进\n", Screen.Substring(0, Screen.IndexOf("历史记录", Screen.IndexOf("/a\n后退"))));
        phone.Input("menu 前进", "menu 前进");
        // The second forward reaches the end of history and is refused.
        Assert.EndsWith("navigates to " + Home + "b\n前进 is disabled\n", Screen);
    }

    [Fact]
    public void GameLinkOpensTheGamePageAndItsTitleNamesTheEntry()
    {
        Start().Input("link " + CrossGame);
        // The main page cancels its own navigation and hands the address to a landscape Game page.
        // The entry is named NoTitle until a title arrives.
        Assert.Contains("page Game Landscape\nMainPage: cancels " + CrossGame + "\nGame: navigates to " + CrossGame, Screen);
        Assert.Equal(MainPage.GetResourceString("NoTitle"), MainPage.m_GameList[0].GameName);

        phone.Input("loaded Star Jump");
        // Only the first line of each startup script is matched, since the whole script is echoed
        // in one eval.
        Assert.Contains("Game: script eval(" + MainPage.GetResourceString("InitConsoleLogScript").Split('\n')[0], Screen);
        Assert.Contains("Game: script eval(" + MainPage.GetResourceString("InitWebSocketScript").Split('\n')[0], Screen);
        Assert.Equal("Star Jump", MainPage.m_GameList[0].GameName);
        Assert.True(MainPage.m_GameList[0].m_IsSave);
    }

    [Fact]
    public void RecentListShowsTheGamesAndPlaysOneAgain()
    {
        OpenGame(CrossGame, "Star Jump");
        phone.Input("notify HD,/MainPage.xaml", "menu 历史记录");
        // Each row shows the name, a 19-character timestamp and the saved state.
        Assert.Matches("page RecentList Portrait\nlist of 1\n0: Star Jump \\| [-0-9: ]{19} \\| 已保存\n", Screen);

        phone.Input("select 0", "loaded Star Jump");
        Assert.EndsWith("page Game Landscape", Screen.Substring(0, Screen.LastIndexOf("\nMainPage: cancels")));
        // Replaying adds a second entry rather than reusing the first.
        Assert.Equal(2, MainPage.m_GameList.Count);
        Assert.Equal(CrossGame, MainPage.m_GameList[0].Url);
        Assert.Equal("Star Jump", MainPage.m_GameList[0].GameName);
    }

    [Fact]
    public void CleanEmptiesTheSavedList()
    {
        OpenGame(CrossGame, "Star Jump");
        phone.Input("notify HD,/MainPage.xaml", "menu 清除历史");
        Assert.Empty(MainPage.m_GameList);
        Assert.Empty((List<GameInfo>)Config.Get("GameList"));
    }

    [Fact]
    public void GameMenuReturnsToTheGameWithItsBrowser()
    {
        OpenGame(CrossGame, "Star Jump");
        // Returning through 游戏 brings back the same browser with its registrations, so a touch
        // still reaches btn.
        phone.Input("notify RM,btn,0,0,100,50,1", "notify HD,/MainPage.xaml", "menu 游戏", "down 10 10");
        Assert.EndsWith("page Game Landscape\nGame: script ObnoViaDispatchDown(btn, 10, 10)\n", Screen);
    }

    [Fact]
    public void TouchesGoToTheTopmostRegisteredElement()
    {
        OpenGame(CrossGame, "Star Jump");
        // The last field ranks overlapping elements: top (2) beats btn (1) at 10,10. Move and up
        // go to top, the element that took the down. Down at 200,200 hits nothing. After URM,
        // 10,10 falls to btn. The entries bad (too few fields) and nan (non-numeric) register
        // nothing, while fractional bounds are accepted.
        phone.Input("notify RM,top,0,0,40,40,2,btn,0,0,100,50,1", "down 10 10", "move 20 10", "up 20 20", "down 60 30", "down 200 200",
            "notify URM,top", "down 10 10", "notify RM,bad,1,2", "notify RM,nan,a,b,c,d,3", "notify RM,half,0.5,0,40.5,40,3", "down 40 10");
        Assert.EndsWith("ObnoViaRegMove(top)\nGame: script ObnoViaRegMove(btn)\n"
            + "Game: script ObnoViaDispatchDown(top, 10, 10)\nGame: script ObnoViaDispatchMove(top, 20, 10)\n"
            + "Game: script ObnoViaDispatchUp(top, 20, 20)\nGame: script ObnoViaDispatchDown(btn, 60, 30)\n"
            + "Game: script ObnoViaUnRegMove(top)\nGame: script ObnoViaDispatchDown(btn, 10, 10)\n"
            + "Game: script ObnoViaRegMove(half)\nGame: script ObnoViaDispatchDown(half, 40, 10)\n", Screen);

        // This game link lacks screen=cross, and the same touch at 10,10 arrives as 15,15.
        phone.Input("notify HD,/MainPage.xaml", "link http://games.example/play?urltype=game", "notify RM,btn,0,0,100,50,1", "down 10 10");
        Assert.EndsWith("ObnoViaDispatchDown(btn, 15, 15)\n", Screen);
    }

    [Fact]
    public void HideLeavesTheGameForThePageAddress()
    {
        OpenGame(CrossGame, "Star Jump");
        // HD with undefined, empty or missing addresses, and a CL console line, all leave the game
        // in place.
        phone.Input("notify HD,undefined", "notify HD,", "notify HD", "notify CL,hello");
        Assert.EndsWith("script eval(document.title)\n", Screen);
        phone.Input("notify HD,/MainPage.xaml");
        Assert.Contains("script eval(document.title)\npage MainPage Portrait\n", Screen);
    }

    [Fact]
    public void GameBackKeyAsksAndSavesTheExitTimeOnTheClock()
    {
        // Backing out of a game asks the same question and records the exit time when closing.
        OpenGame(CrossGame, "Star Jump");
        phone.Input("back", "cancel");
        Assert.False(phone.Closed);
        phone.Input("back", "ok");
        Assert.True(phone.Closed);
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd HH"), (string)Config.Get("lastExitTime"));
    }

    [Fact]
    public void HelpFeedbackAndAboutShowTheirPages()
    {
        Start().Input("menu 帮助", "menu 意见反馈", "menu 关于", "ok");
        Assert.Contains("MainPage: shows <html>", Screen);
        Assert.Contains("<h3>掌游客户端帮助</h3>", Screen);
        Assert.Contains("MainPage: navigates to http://phone.obnovia.example/snsfeedback.do?action=toFeedback&page=1", Screen);
        Assert.Contains("message box: 掌游客户端v1.0 [ok]", Screen);
    }

    [Fact]
    public void WebSocketBridgeEchoesThroughTheGameServer()
    {
        int port = FreePort();
        using var server = GameServer.Start(port);
        OpenGame(CrossGame, "Star Jump");
        // The 300-character message needs the 16-bit WebSocket length field and the
        // 70,000-character one the 64-bit field, because it exceeds 65,535.
        string big = new string('x', 70000), middle = new string('m', 300);
        phone.Input("notify WS,new,s1,ws://127.0.0.1:" + port + "/");
        Assert.True(phone.WaitFor(() => Screen.Contains("ObnoViaWebSocketEvent(s1, open, )")));
        // Only the first three commas split a notify, so "hello, world" arrives whole. A send to
        // the unknown key nokey gives no event and does not close the app.
        phone.Input("notify WS,send,s1,hello, world", "notify WS,send,s1," + middle, "notify WS,send,s1," + big, "notify WS,send,nokey,x");
        Assert.True(phone.WaitFor(() => Screen.Contains("(s1, message, " + big + ")")));
        Assert.Contains("(s1, message, hello, world)\nGame: script ObnoViaWebSocketEvent(s1, message, " + middle + ")\n", Screen);
        phone.Input("notify WS,close,s1");
        Assert.True(phone.WaitFor(() => Screen.Contains("(s1, close, )")));
        Assert.False(phone.Closed);
    }

    [Fact]
    public void WebSocketSessionsEndWithTheServerOrTheirPage()
    {
        int port = FreePort();
        var server = GameServer.Start(port);
        OpenGame(CrossGame, "Star Jump");
        // The s2 address uses http rather than ws, and it never produces an event.
        phone.Input("notify WS,new,s1,ws://127.0.0.1:" + port + "/", "notify WS,new,s2,http://127.0.0.1:" + port + "/");
        Assert.True(phone.WaitFor(() => Screen.Contains("(s1, open, )")));
        Assert.DoesNotContain("s2,", Screen);

        // A new game page replaces the browser: the old session no longer calls the page.
        phone.Input("notify HD,/MainPage.xaml", "link " + CrossGame, "loaded Other", "notify WS,new,s3,ws://127.0.0.1:" + port + "/");
        Assert.True(phone.WaitFor(() => Screen.Contains("(s3, open, )")));
        // Stopping the server closes s3 on the current page. s1 belonged to the replaced browser,
        // so it reports nothing.
        server.StopAsync();
        Assert.True(phone.WaitFor(() => Screen.Contains("(s3, close, )")));
        Assert.DoesNotContain("(s1, close", Screen);
    }
}
