// Stand-in for UnityEngine.Networking: UnityWebRequest over real HTTP, and the UNET server classes
// over TCP on this machine (a frame is a 2-byte length, a 2-byte message type, then the payload);
// received messages are handled on the player loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandler { public string text { get; internal set; } = ""; }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        internal Action finish;
        bool finished;
        internal override void WaitForCompletion() { task.Wait(TimeSpan.FromSeconds(15)); }
        public override bool isDone
        {
            get
            {
                // responseCode, error, isNetworkError, isHttpError and the downloaded text are
                // filled in only when isDone is first read after the task has ended, and
                // WaitForCompletion does not fill them, so code that never reads isDone sees none
                // of them; Unity sets them when the request completes.
                if (!finished && task.IsCompleted) { finished = true; finish(); }
                return finished;
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here gives up after 10 seconds, while UnityWebRequest in Unity has a
        /// timeout of 0 by default, which means no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (headers.TryGetValue("Content-Type", out string type)) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            // With the device's network off (UNITY_NETWORK=unreachable) a request fails as it does
            // on a device without network.
            Task<HttpResponseMessage> send = Application.internetReachability == NetworkReachability.NotReachable
                ? Task.FromException<HttpResponseMessage>(new HttpRequestException("no network")) : client.SendAsync(message);
            Task<string> body = send.ContinueWith(t => t.Result.Content.ReadAsStringAsync().Result);
            var op = new UnityWebRequestAsyncOperation { task = body.ContinueWith(t => { }) };
            op.finish = () =>
            {
                if (send.IsFaulted || send.IsCanceled)
                {
                    isNetworkError = true;
                    // Any failure to send, including a timeout or a cancelled request, gets this
                    // one message, while Unity's error text depends on the cause, such as "Request
                    // timeout".
                    error = "Cannot connect to destination host";
                    return;
                }
                responseCode = (long)send.Result.StatusCode;
                if (downloadHandler != null && body.Status == TaskStatus.RanToCompletion) downloadHandler.text = body.Result;
                if (responseCode >= 400)
                {
                    isHttpError = true;
                    error = "HTTP/1.1 " + responseCode + " " + send.Result.ReasonPhrase;
                }
            };
            return op;
        }

        /// <summary>
        /// Dispose does nothing here, while Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
    }

    public class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        internal readonly BinaryWriter writer = new BinaryWriter(new MemoryStream());
        public void Write(string value) { writer.Write(value ?? ""); }
        public void Write(float value) { writer.Write(value); }
        public void Write(bool value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(ushort value) { writer.Write(value); }
        /// <summary>
        /// The value is packed with the .NET 7-bit encoding, so its bytes differ from UNET's packed
        /// format; ReadPackedUInt32 reads the same encoding, so both ends of this code agree with
        /// each other.
        /// </summary>
        public void WritePackedUInt32(uint value) { writer.Write7BitEncodedInt((int)value); }
        public byte[] ToArray() { return ((MemoryStream)writer.BaseStream).ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }
        public string ReadString() { return reader.ReadString(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public ushort ReadUInt16() { return reader.ReadUInt16(); }
        public uint ReadPackedUInt32() { return (uint)reader.Read7BitEncodedInt(); }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkConnection
    {
        static int lastId;
        public readonly int connectionId = ++lastId;
        internal TcpClient client;
        readonly object sendLock = new object();
        public bool isConnected { get { return client != null && client.Connected; } }

        /// <summary>Writes one frame: length, message type, payload.</summary>
        public static void WriteFrame(Stream stream, short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] payload = writer.ToArray();
            var frame = new MemoryStream();
            var bw = new BinaryWriter(frame);
            bw.Write((ushort)payload.Length);
            bw.Write(msgType);
            bw.Write(payload);
            byte[] bytes = frame.ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads one frame, or returns false at the end of the stream.</summary>
        public static bool ReadFrame(Stream stream, out short msgType, out byte[] payload)
        {
            var br = new BinaryReader(stream);
            msgType = 0;
            payload = null;
            try
            {
                int length = br.ReadUInt16();
                msgType = br.ReadInt16();
                payload = br.ReadBytes(length);
                return payload.Length == length;
            }
            catch (IOException) { return false; }
            catch (ObjectDisposedException) { return false; }
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected) return false;
            try { lock (sendLock) WriteFrame(client.GetStream(), msgType, msg); return true; }
            catch (IOException) { return false; }
        }

        public void Disconnect() { client?.Close(); }
    }

    public static class NetworkServer
    {
        static TcpListener listener;
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly ConcurrentQueue<NetworkMessage> received = new ConcurrentQueue<NetworkMessage>();
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        public static bool active { get { return listener != null; } }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        internal static bool Listen(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            PlayerLoop.NetworkPump = Pump;
            TcpListener current = listener;
            new Thread(() => Accept(current)) { IsBackground = true }.Start();
            return true;
        }

        internal static void Shutdown()
        {
            listener?.Stop();
            listener = null;
            lock (connections) foreach (NetworkConnection c in connections.ToArray()) c.Disconnect();
        }

        static void Accept(TcpListener current)
        {
            while (true)
            {
                TcpClient client;
                try { client = current.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                var conn = new NetworkConnection { client = client };
                lock (connections) connections.Add(conn);
                received.Enqueue(new NetworkMessage { msgType = MsgType.Connect, conn = conn, reader = new NetworkReader(new byte[0]) });
                new Thread(() => Receive(conn)) { IsBackground = true }.Start();
            }
        }

        static void Receive(NetworkConnection conn)
        {
            Stream stream = conn.client.GetStream();
            while (NetworkConnection.ReadFrame(stream, out short type, out byte[] payload))
                received.Enqueue(new NetworkMessage { msgType = type, conn = conn, reader = new NetworkReader(payload) });
            conn.client.Close();
            lock (connections) connections.Remove(conn);
            received.Enqueue(new NetworkMessage { msgType = MsgType.Disconnect, conn = conn, reader = new NetworkReader(new byte[0]) });
        }

        /// <summary>Runs the handlers of the messages received since the last frame.</summary>
        static void Pump()
        {
            while (received.TryDequeue(out NetworkMessage msg))
            {
                if (handlers.TryGetValue(msg.msgType, out NetworkMessageDelegate handler))
                {
                    try { handler(msg); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public int networkPort = 7777;
        public bool StartServer()
        {
            Debug.Log("StartServer on port " + networkPort);
            return NetworkServer.Listen(networkPort);
        }
        public void StopServer() { NetworkServer.Shutdown(); }
    }
}
