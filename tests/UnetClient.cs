using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A UNET client of the master server, speaking ClientMessage and ServerMessage over TCP. It keeps
/// what it received; the test runs the server's frames while it waits.
/// </summary>
class UnetClient
{
    // Server messages that carry a message number first.
    static readonly short[] numbered = { 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 128 };
    readonly TcpClient tcp;
    readonly ConcurrentQueue<(short type, byte[] payload)> inbox = new ConcurrentQueue<(short, byte[])>();
    public readonly List<(short type, byte[] payload)> received = new List<(short, byte[])>();
    public readonly HashSet<int> numbers = new HashSet<int>();
    public bool confirm = true;
    public volatile bool isClosed;
    public int tableId, playerId;

    public UnetClient(int port)
    {
        tcp = new TcpClient("localhost", port);
        new Thread(() =>
        {
            while (NetworkConnection.ReadFrame(tcp.GetStream(), out short type, out byte[] payload)) inbox.Enqueue((type, payload));
            isClosed = true;
        }) { IsBackground = true }.Start();
    }

    public void Send(short type, MessageBase msg) { NetworkConnection.WriteFrame(tcp.GetStream(), type, msg); }
    public void Close() { tcp.Close(); }

    public static T Read<T>(byte[] payload) where T : MessageBase, new()
    {
        var msg = new T();
        msg.Deserialize(new NetworkReader(payload));
        return msg;
    }

    /// <summary>Takes in what arrived; a new numbered message is kept once and confirmed.</summary>
    public void Receive()
    {
        while (inbox.TryDequeue(out var item))
        {
            if (numbered.Contains(item.type))
            {
                int msgNo = (int)new NetworkReader(item.payload).ReadPackedUInt32();
                if (!confirm) { received.Add(item); continue; }
                Send(ClientMessage.RecieveConfirmId, new ClientMessage.RecieveConfirm { tableId = tableId, playerId = playerId, msgNo = msgNo });
                if (!numbers.Add(msgNo)) continue;
            }
            received.Add(item);
        }
    }

    public IEnumerable<T> All<T>(short type) where T : MessageBase, new()
    {
        return received.Where(m => m.type == type).Select(m => Read<T>(m.payload));
    }

    /// <summary>Runs the server's frames until the condition holds; a match played on timeouts takes
    /// a while.</summary>
    public static void RunUntil(Func<bool> condition, params UnetClient[] clients)
    {
        var deadline = DateTime.Now.AddSeconds(60);
        while (!condition())
        {
            if (DateTime.Now > deadline) throw new TimeoutException("the server did not answer");
            PlayerLoop.Frame();
            foreach (UnetClient client in clients) client.Receive();
            Thread.Sleep(1);
        }
    }

    /// <summary>Runs the server's frames until this client has a message of the type.</summary>
    public T Wait<T>(short type, params UnetClient[] others) where T : MessageBase, new()
    {
        var deadline = DateTime.Now.AddSeconds(20);
        while (DateTime.Now < deadline)
        {
            PlayerLoop.Frame();
            Receive();
            foreach (UnetClient other in others) other.Receive();
            var found = received.FirstOrDefault(m => m.type == type);
            if (found.payload != null)
            {
                received.Remove(found);
                return Read<T>(found.payload);
            }
            Thread.Sleep(1);
        }
        throw new TimeoutException("no message " + type + " in " + string.Join(",", received.Select(m => m.type)));
    }
}
