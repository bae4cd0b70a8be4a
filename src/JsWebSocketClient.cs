/*
 * Runs one WebSocket connection over a raw TCP socket for script in a WebBrowser page, reporting
 * open, message, error and close to the page function with ID and the event's text.
 * CreateNewClient starts an asynchronous connect, and Connected sends the HTTP upgrade request and
 * starts a receive loop that feeds bytes to Read. Read gathers the handshake answer, then parses
 * frames header byte by header byte into a payload that FrameRead hands on. SendFrame masks
 * outgoing frames for SendBytes. Socket callbacks run off the UI thread, so page calls are posted
 * to the browser's dispatcher.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Phone.Controls;

namespace ObnoVia
{
    /// <summary>
    /// 页面的一个WebSocket连接（RFC 6455），事件经WebSocketCallback定义的页面函数交给页面
    /// </summary>
    public class JsWebSocketClient
    {
        /// <summary>
        /// Script function the page must define; it is called with ID, the event type and the
        /// event's text.
        /// </summary>
        private const string PageFunction = "ObnoViaWebSocketEvent";
        private const int ReceiveSize = 4096;
        private static readonly Random random = new Random();

        private WebBrowser webBrowser;
        private Uri uri;
        private Socket socket;
        private StringBuilder handshake = new StringBuilder();
        /// <summary>
        /// Given each receive's byte count; when it reports an error the client closes.
        /// </summary>
        private ServerErrorVerify errorVerify = new ServerErrorVerify();
        private bool isOpen;
        /// <summary>
        /// Set once, under the lock in Close, and never cleared; the receive loop, Send and Fail
        /// stop on it.
        /// </summary>
        private bool isClosed;

        // 正在读的帧
        private int headerRead;
        private int opcode;
        /// <summary>
        /// Extended length bytes still to read: 2 or 8 after the marker 126 or 127, else 0.
        /// </summary>
        private int lengthBytes;
        private long payloadLength;
        private ByteBuffer payload;

        /// <summary>
        /// 页面的连接名，清空后不再回调页面
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 新建连接并开始连接服务器，地址不能用时返回null
        /// </summary>
        public static JsWebSocketClient CreateNewClient(WebBrowser wb, Uri uri, string key)
        {
            // Only absolute ws addresses are taken, so wss and relative addresses give null.
            if (wb == null || uri == null || !uri.IsAbsoluteUri || uri.Scheme != "ws")
            {
                return null;
            }
            JsWebSocketClient client = new JsWebSocketClient();
            client.webBrowser = wb;
            client.uri = uri;
            client.ID = key;
            client.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.RemoteEndPoint = new DnsEndPoint(uri.Host, uri.Port);
            args.Completed += client.Connected;
            // ConnectAsync returns false when it finished at once, and then Completed is not
            // raised, so Connected is called here; either way the client is returned before it is
            // open.
            if (!client.socket.ConnectAsync(args))
            {
                client.Connected(client.socket, args);
            }
            return client;
        }

        public void Send(string text)
        {
            // Text frames (0x81: final fragment, opcode 1) go out only while open; before the
            // handshake or after Close the text is dropped.
            if (isOpen && !isClosed)
            {
                SendFrame(0x81, Encoding.UTF8.GetBytes(text), false);
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (isClosed)
                {
                    return;
                }
                isClosed = true;
            }
            // An open connection gets an empty close frame (0x88) and its socket closes after that
            // send; otherwise the socket closes now.
            if (isOpen)
            {
                SendFrame(0x88, new byte[0], true);
            }
            else
            {
                socket.Close();
            }
            CallPage("close", "");
        }

        private void Connected(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                Fail();
                return;
            }
            byte[] key = new byte[16];
            random.NextBytes(key);
            string request = "GET " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority
                + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: " + Convert.ToBase64String(key)
                + "\r\nSec-WebSocket-Version: 13\r\n\r\n";
            SendBytes(Encoding.UTF8.GetBytes(request), false);

            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.SetBuffer(new byte[ReceiveSize], 0, ReceiveSize);
            args.Completed += Received;
            if (!socket.ReceiveAsync(args))
            {
                Received(socket, args);
            }
        }

        private void Received(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                ReceiveAll(e);
            }
            catch (ObjectDisposedException)
            {
                // Closed meanwhile on the UI thread.
            }
        }

        /// <summary>
        /// ReceiveAsync returns false when data came at once; the loop then handles it here instead
        /// of through Completed, and ends when a receive is left pending.
        /// </summary>
        private void ReceiveAll(SocketAsyncEventArgs e)
        {
            do
            {
                if (e.SocketError != SocketError.Success)
                {
                    Fail();
                    return;
                }
                // A server that went away answers each receive with no data.
                errorVerify.AddServerData(e.BytesTransferred);
                if (errorVerify.IsErrorOccur())
                {
                    Close();
                }
                // Stops mid-buffer once a byte closes the client, leaving the rest unread.
                for (int i = 0; i < e.BytesTransferred && !isClosed; i++)
                {
                    Read(e.Buffer[i]);
                }
                if (isClosed)
                {
                    return;
                }
            }
            while (!socket.ReceiveAsync(e));
        }

        private void Read(byte b)
        {
            if (!isOpen)
            {
                // The server's handshake answer ends with an empty line.
                handshake.Append((char)b);
                if (handshake.ToString().EndsWith("\r\n\r\n"))
                {
                    // Any other status fails, so the page gets error, then close. Bytes after the
                    // blank line in the same buffer are read as frame bytes, because isOpen is now
                    // true.
                    isOpen = handshake.ToString().StartsWith("HTTP/1.1 101");
                    if (isOpen)
                    {
                        CallPage("open", "");
                    }
                    else
                    {
                        Fail();
                    }
                }
                return;
            }
            if (payload != null)
            {
                payload.Append(b);
            }
            else if (++headerRead == 1)
            {
                opcode = b & 0x0F;
                return;
            }
            else if (headerRead == 2)
            {
                // 7-bit length, or 126 / 127 for a 16 / 64-bit length that follows.
                payloadLength = b & 0x7F;
                // Example: a second byte 0x7E (126) sets lengthBytes to 2, and following bytes
                // 0x01 and 0x2C give payloadLength (1 << 8) | 44 = 300; a second byte 0x05 gives
                // length 5 with no extra bytes. The mask bit 0x80 is dropped.
                lengthBytes = payloadLength == 126 ? 2 : (payloadLength == 127 ? 8 : 0);
                if (lengthBytes > 0)
                {
                    payloadLength = 0;
                }
            }
            else
            {
                payloadLength = (payloadLength << 8) | b;
                lengthBytes--;
            }
            // Once no length bytes remain the payload buffer is made and headerRead reset, so the
            // next frame starts again at its first byte.
            if (payload == null)
            {
                if (lengthBytes > 0)
                {
                    return;
                }
                payload = new ByteBuffer((int)payloadLength);
                headerRead = 0;
            }
            if (payload.Length == payloadLength)
            {
                FrameRead();
            }
        }

        private void FrameRead()
        {
            string text = payload.ToString();
            payload = null;
            if (opcode == 8)
            {
                Close();
            }
            else if (opcode < 8)
            {
                CallPage("message", text);
            }
            // 其他控制帧（ping、pong）跳过
        }

        private void Fail()
        {
            // Skipped after Close, so an error caused by closing is not reported; otherwise the
            // page gets error before close.
            if (!isClosed)
            {
                CallPage("error", "");
                Close();
            }
        }

        private void SendFrame(int first, byte[] data, bool thenClose)
        {
            // Example: 300 bytes need a 4-byte header, 0xFE (mask bit plus 126) then 0x01 and
            // 0x2C; under 126 bytes the length sits in the second byte, above 65535 it takes 8
            // bytes.
            int headerLength = data.Length < 126 ? 2 : (data.Length <= 0xFFFF ? 4 : 10);
            byte[] frame = new byte[headerLength + 4 + data.Length];
            frame[0] = (byte)first;
            frame[1] = (byte)(0x80 | (headerLength == 2 ? data.Length : (headerLength == 4 ? 126 : 127)));
            for (int i = 2; i < headerLength; i++)
            {
                frame[i] = (byte)((long)data.Length >> (8 * (headerLength - 1 - i)));
            }
            // Client frames are masked.
            byte[] mask = new byte[4];
            random.NextBytes(mask);
            // The 4-byte mask follows the header, and each payload byte is XORed with mask byte i
            // % 4.
            mask.CopyTo(frame, headerLength);
            for (int i = 0; i < data.Length; i++)
            {
                frame[headerLength + 4 + i] = (byte)(data[i] ^ mask[i % 4]);
            }
            SendBytes(frame, thenClose);
        }

        private void SendBytes(byte[] data, bool thenClose)
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.SetBuffer(data, 0, data.Length);
            if (thenClose)
            {
                args.Completed += (sender, e) => socket.Close();
            }
            try
            {
                if (!socket.SendAsync(args) && thenClose)
                {
                    socket.Close();
                }
            }
            catch (ObjectDisposedException)
            {
                // The server closed the connection meanwhile.
            }
        }

        /// <summary>
        /// 在界面线程调用页面函数，ID已清空时不调用
        /// </summary>
        private void CallPage(string type, string data)
        {
            webBrowser.Dispatcher.BeginInvoke(() =>
            {
                // ID is read when the posted call runs, so clearing it also drops reports already
                // queued.
                if (ID != null)
                {
                    webBrowser.InvokeScript(PageFunction, ID, type, data);
                }
            });
        }
    }
}
