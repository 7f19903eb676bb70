// Stand-in for the game's HTTP server at Const.SITE_ADDRESS: the lobby and the rooms are kept in
// memory. Usage: GameServer [--port 62277] [--min-version 1.0]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

public class GameServer
{
    readonly HttpListener listener = new HttpListener();
    public readonly List<Room> rooms = new List<Room>();
    readonly float minVersion;
    int lastRoomId;

    public GameServer(int port, float minVersion)
    {
        this.minVersion = minVersion;
        listener.Prefixes.Add("http://localhost:" + port + "/api/");
        OpenQuikTable();
    }

    public static void Main(string[] args)
    {
        int port = 62277;
        float minVersion = 1.0f;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--min-version") minVersion = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
        }
        var server = new GameServer(port, minVersion);
        server.Start();
        Console.WriteLine("Game server stand-in on http://localhost:" + port + "/api/, minimum version " + minVersion.ToString(CultureInfo.InvariantCulture));
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() { listener.Stop(); }

    Room OpenQuikTable()
    {
        var room = new Room { id = ++lastRoomId, name = "", password = "", rules = DefaultRules.Get(), isQuikTable = true };
        rooms.Add(room);
        return room;
    }

    Room GetRoom(int id) { return rooms.FirstOrDefault(r => r.id == id); }

    void Handle(HttpListenerContext context)
    {
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        string path = context.Request.Url.AbsolutePath.Substring("/api/".Length);
        int status = 200;
        string reply;
        try
        {
            lock (rooms) reply = Route(path, body, ref status);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            status = 400;
            reply = e.Message;
        }
        Console.WriteLine(path + " " + status + (path == "room/update" ? "" : " " + body));
        byte[] bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    string Route(string path, string body, ref int status)
    {
        switch (path)
        {
            case "lobby/openlobby":
                float version = float.Parse(JsonUtility.FromJson<OpenLobbyRequest>(body).version, CultureInfo.InvariantCulture);
                return version >= minVersion ? "0" : "1";
            case "lobby/getrooms":
                return "[" + string.Join(",", rooms.Where(r => !r.isFull).Select(r => JsonUtility.ToJson(r.ToListed()))) + "]";
            case "lobby/createroom":
            {
                var request = JsonUtility.FromJson<CreateRoomRequest>(body);
                var room = new Room { id = ++lastRoomId, name = request.tableName, password = request.password ?? "", rules = JsonUtility.FromJson<Rules>(request.rules) };
                rooms.Add(room);
                return JsonUtility.ToJson(new CreateRoomResponse(room.id, room.Join(request.nickname).guid));
            }
            case "lobby/joinroom":
            {
                var request = JsonUtility.FromJson<JoinRoomRequest>(body);
                Room room = GetRoom(request.roomId);
                if (room == null || room.isFull) { status = 404; return "no such room"; }
                if (room.password != (request.password ?? "")) { status = 403; return "wrong password"; }
                Room.Seat seat = room.Join(request.nickname);
                if (room.isFull && room.isQuikTable) OpenQuikTable();
                return JsonUtility.ToJson(new JoinRoomResponse(seat.guid, room.seats.IndexOf(seat)));
            }
            case "room/update":
            {
                var request = JsonUtility.FromJson<NextMessageRequest>(body);
                Room room = GetRoom(request.roomId);
                if (room == null) { status = 404; return "no such room"; }
                return request.nextMsgId < room.messages.Count ? JsonUtility.ToJson(room.messages[request.nextMsgId]) : "null";
            }
            case "room/turn":
            {
                var command = JsonUtility.FromJson<TurnCommand>(body);
                Room room = GetRoom(command.roomId);
                if (room == null || !room.Turn(command)) { status = 410; return "turn out of place"; }
                return "";
            }
            case "room/leave":
            {
                var request = JsonUtility.FromJson<LeaveRequest>(body);
                GetRoom(request.roomId)?.Leave(request.playerId);
                return "";
            }
        }
        status = 404;
        return "unknown path";
    }
}
