// Stand-in for the game's server: echoes each text message back on ws://127.0.0.1:PORT/.
// `dotnet run --project stubs/GameServer -- PORT`
using System;
using System.IO;
using System.Net.WebSockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class GameServer
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0])).WaitForShutdown();
    }

    public static WebApplication Start(int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        WebApplication app = builder.Build();
        app.UseWebSockets();
        app.Run(async context =>
        {
            WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            byte[] buffer = new byte[4096];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, app.Lifetime.ApplicationStopping);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    await socket.SendAsync(message.ToArray(), WebSocketMessageType.Text, true, default);
                    message.SetLength(0);
                }
            }
        });
        app.Start();
        return app;
    }
}
