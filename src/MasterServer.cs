/*
 * Runs a Unity networking server that tracks three collections: lobby connections, open tables
 * waiting for players, and active tables in play. Start hooks up the Restart and Stop buttons,
 * starts the server through StartMaster and refreshes a status text every second. Each client
 * message is routed by table id. Lobby, create, join, cancel and start messages go to open tables.
 * Turn, reshuffle, leave, receive-confirm and reconnect messages go to active tables. When an open
 * table starts, CreateActiveTable builds a ServerTable from it. For a default table, it also opens
 * a fresh replacement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine;

public class MasterServer : NetworkManager
{
    public List<OpenTable> openTables = new List<OpenTable>();
    List<ServerTable> activeTables = new List<ServerTable>();
    public List<NetworkConnection> lobbyPlayers = new List<NetworkConnection>();

    public static MasterServer instance;

    [Header("Variables")]
    public float minimumClientVersion;
    public GameObject remotePlayerPrefab;

    [Header("Links")]
    public GameObject tablePrefab;
    public GameObject openTablePrefab;
    public Text info, info2;
    public Button btnRestart, btnStop;
    public InputField inputPort;

    [Header("Properties")]
    int tableIdCounter;
    bool isStop;

    /// <summary>
    /// Keeps one shared instance. A later copy destroys its own GameObject, so other code reaching
    /// MasterServer.instance always gets the first one.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        btnRestart.GetComponent<Button>().onClick.AddListener(OnRestart);
        btnStop.GetComponent<Button>().onClick.AddListener(OnStop);
        StartMaster();
        // A value of 2 renders on every second vertical blank, which halves the frame rate of this
        // server window.
        QualitySettings.vSyncCount = 2;
        // The method is looked up by its string name, so renaming RefreshInfo silently stops the
        // status updates.
        InvokeRepeating("RefreshInfo", 0, 1);
    }

    void RefreshInfo()
    {
        if (NetworkServer.active)
        {
            info.text = "Server started: port " + networkPort + "\nOpen Tables = " + openTables.Count + "\nActive Tables = " + activeTables.Count + "\nconnections.Count = " + NetworkServer.connections.Count;
        }
        else
        {
            info.text = "Server not started";
        }
    }

    void StartMaster()
    {
        // Handlers are registered right after the server starts. Restart calls StartMaster again,
        // so each restart also re-registers them and adds another default open table.
        StartServer();

        NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnect);
        NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnect);
        NetworkServer.RegisterHandler(MsgType.Error, OnServerError);

        NetworkServer.RegisterHandler(ClientMessage.OpenLobbyId, OnOpenLobbyMessage);
        NetworkServer.RegisterHandler(ClientMessage.CreateTableRequestId, OnCreateTableRequest);
        NetworkServer.RegisterHandler(ClientMessage.JoinTableRequestId, OnJoinTableRequest);
        NetworkServer.RegisterHandler(ClientMessage.CancelTableJoiningId, OnCancelTableJoining);
        NetworkServer.RegisterHandler(ClientMessage.StartCustomGameId, OnStartCustomGameRequest); 
        NetworkServer.RegisterHandler(ClientMessage.LeaveTableId, OnLeaveTable);
        NetworkServer.RegisterHandler(ClientMessage.TurnID, OnTurn);
        NetworkServer.RegisterHandler(ClientMessage.DemandReshuffleId, OnDemandReshuffle);
        NetworkServer.RegisterHandler(ClientMessage.RecieveConfirmId, OnReceiveConfirm);
        NetworkServer.RegisterHandler(ClientMessage.ReconnectedID, OnClientReconnected);

        StartDefaultGame(20);
    }

    /// <summary>
    /// Type 20 gets one display name and any other type gets the other. The type is stored on the
    /// table so CreateActiveTable can reopen the same kind.
    /// </summary>
    public void StartDefaultGame(int type)
    {
        var table = Instantiate(openTablePrefab).GetComponent<OpenTable>();
        string name = "";
        if (type == 20) {
            name = "По умолчанию";
        } else {
            name = "Стандартные";
        }
        // A null connection and an empty nickname leave the table with no creator. A type other
        // than -1 marks it as a default table.
        table.Set(GetNextTableId(), name , "", DefaultRules.Get(), null, "", type);
        openTables.Add(table);
    }

    void OnRestart()
    {
        StartCoroutine(Restart());
    }

    /// <summary>
    /// Polls one frame at a time until the server is really down. A port text that doesn't parse
    /// keeps the previous port.
    /// </summary>
    IEnumerator Restart()
    {
        StopServer();
        while (NetworkServer.active)
        {
            yield return null;
        }

        int port;
        if (int.TryParse(inputPort.text, out port)) networkPort = port;

        StartMaster();
    }

    /// <summary>
    /// isStop makes later lobby openings disconnect the client. Only players already joined to open
    /// tables are dropped here, and active tables keep running.
    /// </summary>
    void OnStop()
    {
        isStop = true;
        var list = new List<OpenTable>(openTables);
        // Iterates over a copy because disconnects can change openTables.
        foreach (var table in list)
        {
            foreach (var joinedPlayer in table.joinedPlayers)
            {
                joinedPlayer.conn.Disconnect();
            }
        }
    }

    void OnServerConnect(NetworkMessage netmsg)
    {
    }

    void OnServerDisconnect(NetworkMessage netmsg)
    {
        RemoveLobbyPlayerIfExist(netmsg.conn);
        // A copy: a table that its last player leaves is closed and leaves openTables.
        foreach (var openTable in new List<OpenTable>(openTables))
        {
            openTable.TryRemoveJoinedPlayer(netmsg.conn);
        }
    }

    void OnServerError(NetworkMessage netmsg)
    {
    }

    /// <summary>
    /// An unknown table id gets an explicit ReconnectFailed reply, so the client doesn't wait.
    /// </summary>
    void OnClientReconnected(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.Reconnected>();
        var table = GetServerTable(msg.tableId);
        if (table != null)
        {
            table.ClientReconnect(netmsg.conn, msg.playerId);
        }
        else
        {
            netmsg.conn.Send(ServerMessage.ReconnectFailedId, new ServerMessage.Empty());
        }
    }

    /// <summary>
    /// Confirmations for unknown tables or players are dropped without a reply.
    /// </summary>
    void OnReceiveConfirm(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.RecieveConfirm>();
        var table = GetServerTable(msg.tableId);
        if (table != null)
        {
            var player = table.GetRemotePlayer(msg.playerId);
            if (player != null)
            {
                player.RecieveConfirm(msg.msgNo);
            }
        }
    }


    void OnOpenLobbyMessage(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.OpenLobby>();
        if (isClientVersionRight(msg.clientVersion, netmsg.conn))
        {
            // Removing first keeps a reopened lobby from listing the same connection twice.
            RemoveLobbyPlayerIfExist(netmsg.conn);
            lobbyPlayers.Add(netmsg.conn);

            foreach (var openTable in openTables)
            {
                openTable.SendTableProperties(netmsg.conn);
            }
        }
        else
        {
            netmsg.conn.Send(ServerMessage.WrongVersionId, new ServerMessage.Empty());
        }
    }

    /// <summary>
    /// On a stopped server the connection is dropped, but the version result is still returned. The
    /// caller therefore still runs its lobby steps for that connection.
    /// </summary>
    bool isClientVersionRight(float clientVersion, NetworkConnection conn)
    {
        if (isStop)
        {
            conn.Disconnect();
        }

        if (clientVersion >= minimumClientVersion)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void OnCreateTableRequest(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.CreateTableRequest>();
        string tableName;
        // An id is used even when a name is given. An empty name for id 7 gives "Table 7". A -1
        // type below marks the table as non-default.
        int id = GetNextTableId();
        if (msg.tableName == "")
        {
            tableName = "Table " + id; 
        }
        else
        {
            tableName = msg.tableName;
        }
        var table = Instantiate(openTablePrefab).GetComponent<OpenTable>();
        table.Set(id, tableName, msg.password, JsonUtility.FromJson<Rules>(msg.rules), netmsg.conn, msg.nickname, -1);
        openTables.Add(table);
    }

    void OnJoinTableRequest(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.JoinTableRequest>();
        var table = GetOpenTable(msg.tableId);
        // A missing table or a full one (joined count equal to nPlayers) gets a failure with table
        // id 0.
        if (table && table.joinedPlayers.Count < table.rules.nPlayers)
        {
            table.Join(netmsg.conn, msg.nickname);
        }
        else
        {
            SendJoinResult(false, netmsg.conn, 0);
        }
    }

    public void SendJoinResult(bool success, NetworkConnection conn, int tableId)
    {
        var msg = new ServerMessage.TableJoined();
        msg.isJoined = success;
        msg.tableId = tableId;
        conn.Send(ServerMessage.TableJoinedId, msg);
    }

    void OnCancelTableJoining(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.CancelTableJoining>();
        OpenTable table = GetOpenTable(msg.tableId);
        if (table)
        {
            table.Leave(netmsg.conn);
        }
    }

    /// <summary>
    /// At int.MaxValue the counter resets to 0 and then steps to 1, so ids run from 1 to MaxValue
    /// and are never 0.
    /// </summary>
    int GetNextTableId()
    {
        if (tableIdCounter == int.MaxValue)
        {
            tableIdCounter = 0;
        }
        tableIdCounter++;
        return tableIdCounter;
    }

    /// <summary>
    /// Remove deletes the first matching entry. The only Add in this class comes right after this
    /// call, so each connection appears at most once.
    /// </summary>
    public void RemoveLobbyPlayerIfExist(NetworkConnection conn)
    {
        for (int i = 0; i < lobbyPlayers.Count; i++)
        {
            if (lobbyPlayers[i] == conn)
            {
                lobbyPlayers.Remove(conn);
            }
        }
    }

    public void OnStartCustomGameRequest(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.StartCustomGame>();
        var table = GetOpenTable(msg.tableId);
        // With fewer than two joined players, the request is ignored and no reply is sent.
        if (table && table.joinedPlayers.Count >= 2)
        {
            table.StartGame();
        }
    }

    public void CreateActiveTable(OpenTable openTable)
    {
        // Joined players leave the lobby list, so they no longer count as browsing.
        foreach (var joinedPlayer in openTable.joinedPlayers)
        {
            RemoveLobbyPlayerIfExist(joinedPlayer.conn);
        }

        var activeTable = Instantiate(tablePrefab).GetComponent<ServerTable>();
        activeTables.Add(activeTable);
        activeTable.StartTable(openTable);

        // Starting a default table immediately opens a new one of the same type, so a default
        // table stays listed.
        if (openTable.defaultType != -1) {
            StartDefaultGame(openTable.defaultType);
        }
    }

    OpenTable GetOpenTable(int id)
    {
        foreach (var table in openTables)
        {
            if (table.id == id)
            {
                return table;
            }
        }
        return null;
    }

    void OnLeaveTable(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.LeaveTable>();
        var table = GetServerTable(msg.tableId);
        if (table != null)
        {
            table.PlayerLeaveTable(msg.playerId);
        }
        else
        {
            // Without an active table, the leave is still confirmed (not as a timeout) so the
            // client can exit.
            var responseMessage = new ServerMessage.LeaveConfirm();
            responseMessage.isDisconnectByTimeout = false;
            netmsg.conn.Send(ServerMessage.LeaveConfirmId, responseMessage);
        }
    }

    void OnTurn(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.Turn>();
        var table = GetServerTable(msg.tableId);
        if (table != null)
        {
            table.PlayerTurn(msg);
        }
    }

    void OnDemandReshuffle(NetworkMessage netmsg)
    {
        var msg = netmsg.ReadMessage<ClientMessage.DemandReshuffle>();
        var table = GetServerTable(msg.tableId);
        if (table != null)
        {
            table.PlayerDemandReshuffle(msg);
        }
    }

    ServerTable GetServerTable(int id)
    {
        foreach (var table in activeTables)
        {
            if (table.id == id)
            {
                return table;
            }
        }
        return null;
    }

    public void CloseTable(OpenTable table)
    {
        // The table is taken off the list first. Unity's Destroy only takes effect at the end of
        // the frame.
        openTables.Remove(table);
        Destroy(table.gameObject);
    }

    public void DestroyTable(ServerTable table)
    {
        // The GameObject is captured before the component is dropped from the list, then
        // destroyed.
        var go = table.gameObject;
        activeTables.Remove(table);
        Destroy(go);
    }
}
