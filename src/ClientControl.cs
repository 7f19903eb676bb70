/*
 * Keeps an online game in step with a room server over JSON HTTP POST requests. It polls for room
 * messages one at a time, turns each into table changes or engine orders queued on the board
 * broker, and posts the player's turns and leave. Set must run first, since it stores roomId and
 * playerGuid, prepares the online table and starts the polling coroutine. The shared counter
 * nextMsgId advances only when a non-empty reply arrives, so an error or empty reply makes the
 * next poll ask for the same id after a half-second pause. Leave stops all coroutines on this
 * component before posting, then destroys the component.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class ClientControl : MyMonoBehaviour {

    /// <summary>
    /// Set after a failed or empty poll; UpdateRoom consumes it once, waiting 0.5 s before the next
    /// request and then clearing it.
    /// </summary>
    private bool pauseNextUpdate;

    private int roomId;
    private string playerGuid;
    /// <summary>
    /// Id of the next room message to request; starts at 0 and is incremented only in the success
    /// branch of GetNextMessage, before the message is handled.
    /// </summary>
    private int nextMsgId;

    private BoardBroker boardBroker;

    /// <summary>
    /// SetGameManagerLink runs first because every later line goes through gm. The coroutine is
    /// started last so the first poll already sees roomId and the prepared table. Calling Set again
    /// would start a second polling loop alongside the first.
    /// </summary>
    public void Set(int _roomId, string _playerGuid, int _seatNo, Rules _rules) {
        SetGameManagerLink();
        roomId = _roomId;
        playerGuid = _playerGuid;
        gm.PlayOnline();
        boardBroker = gm.boardBroker;
        gm.table.PrepareOnlineTable(_rules, _seatNo);
        StartCoroutine(UpdateRoom());
    }

    /// <summary>
    /// The loop has no exit of its own; it ends only when the coroutine is stopped, as Leave does,
    /// or the component is gone. Yielding the nested GetNextMessage enumerator waits for it to
    /// finish, so this loop keeps at most one update request in flight.
    /// </summary>
    IEnumerator UpdateRoom() {
        bool isUpdate = true;
        while (isUpdate) {
            if (pauseNextUpdate) {
                yield return new WaitForSeconds(.5f);
                pauseNextUpdate = false;
            }
            yield return GetNextMessage();
        }
    }

    /// <summary>
    /// Posts {roomId, nextMsgId} as UTF-8 JSON to room/update and buffers the whole reply. On an
    /// error it sets the pause; a body of "null" or empty means no new message yet and also sets
    /// the pause; anything else is parsed as a Message. Example: with nextMsgId 5, a "null" reply
    /// waits 0.5 s and asks for 5 again, while a message reply makes the next request ask for 6.
    /// </summary>
    public IEnumerator GetNextMessage() {
        string jsonString = JsonUtility.ToJson(new NextMessageRequest(roomId, nextMsgId));
        byte[] body = Encoding.UTF8.GetBytes(jsonString);
        UnityWebRequest request = new UnityWebRequest(Const.SITE_ADDRESS + "room/update", "POST");
        request.uploadHandler = new UploadHandlerRaw(body);
        request.SetRequestHeader("Content-Type", "application/json");
        request.downloadHandler = new DownloadHandlerBuffer();
        yield return request.SendWebRequest();
        // Network and HTTP errors are only logged; nextMsgId is left unchanged, so the same
        // message is requested again after the pause.
        if (request.isNetworkError || request.isHttpError) {
            Debug.Log(request.error);
            Debug.Log("response: " + request.downloadHandler.text);
            pauseNextUpdate = true;
        }
        else if (request.downloadHandler.text != "null" && request.downloadHandler.text != "") {
            Debug.Log("response: " + request.downloadHandler.text);
            // Incremented once per delivered message, before it is parsed and dispatched.
            nextMsgId++;
            Message msg = JsonUtility.FromJson<Message>(request.downloadHandler.text);
            HandleUpdateResponse(msg);
        }
        else {
            pauseNextUpdate = true;
        }
    }

    /// <summary>
    /// Messages are nested JSON: msg.message is a string holding its own JSON. The codes
    /// Message.playerJoinedId and playerLeaveId update seats on the table directly. Every other
    /// code is read as an EngineOrderMessage, whose order field is yet another JSON string decoded
    /// into the order type chosen by the code.
    /// </summary>
    private void HandleUpdateResponse(Message msg) {
        if (msg.code == Message.playerJoinedId) {
            Debug.Log("playerJoinedMessage = " + msg.message);
            PlayerJoinedMessage playerJoinedMessage = JsonUtility.FromJson<PlayerJoinedMessage>(msg.message);
            gm.table.SetOnlinePlayer(playerJoinedMessage);
        }
        else if (msg.code == Message.playerLeaveId) {
            Debug.Log("PlayerLeaveMessage = " + msg.message);
            PlayerLeaveMessage playerLeaveMessage = JsonUtility.FromJson<PlayerLeaveMessage>(msg.message);
            gm.table.PlayerLeave(playerLeaveMessage.seatNo);
        }
        else {
            EngineOrderMessage engineOrderMessage = JsonUtility.FromJson<EngineOrderMessage>(msg.message);
            EngineOrder engineOrder = null;
            if (msg.code == EngineOrder.StartRoundId) {
                engineOrder = GetEngineOrder<StartRoundOrder>(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.SetTrumpId) {
                engineOrder = GetEngineOrder<SetTrumpOrder>(msg.code, engineOrderMessage);
            }            
            else if (msg.code == EngineOrder.CheckReshuffleId) {
                // CheckReshuffle carries no payload, so the non-generic overload wraps an empty
                // string; SetStatusWithoutTrumps and Pause below do the same.
                engineOrder = GetEngineOrder(msg.code, engineOrderMessage);
            }            
            else if (msg.code == EngineOrder.ReshuffleId) {
                engineOrder = GetEngineOrder<ReshuffleOrder>(msg.code, engineOrderMessage);
            }            
            else if (msg.code == EngineOrder.ShowCardId) {
                engineOrder = GetEngineOrder<ShowCardOrder>(msg.code, engineOrderMessage);
            }            
            else if (msg.code == EngineOrder.SetStatusWithoutTrumpsId) {
                engineOrder = GetEngineOrder(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.MoveId) {
                engineOrder = GetEngineOrder<MoveOrder>(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.DefenceId) {
                engineOrder = GetEngineOrder<DefenceOrder>(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.ChangeStateId) {
                engineOrder = GetEngineOrder<ChangeStateOrder>(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.EndRoundId) {
                engineOrder = GetEngineOrder<EndRoundOrder>(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.PauseId) {
                engineOrder = GetEngineOrder(msg.code, engineOrderMessage);
            }
            else if (msg.code == EngineOrder.PlayerFinishedId) {
                engineOrder = GetEngineOrder<PlayerFinishedOrder>(msg.code, engineOrderMessage);
            }
            // Engine orders are not applied here; each one is handed to the board broker together
            // with the delays taken from the message.
            boardBroker.AddOrder(engineOrder);
        }
    }

    /// <summary>
    /// Decodes the inner order JSON into T and wraps it with the code and the delayBefore and
    /// delayAfter of the outer message.
    /// </summary>
    private EngineOrder GetEngineOrder<T>(short type, EngineOrderMessage engineOrderMessage) {
        T order = JsonUtility.FromJson<T>(engineOrderMessage.order);
        return new EngineOrder(type, engineOrderMessage.delayBefore, engineOrderMessage.delayAfter, order);
    }

    private EngineOrder GetEngineOrder(short type, EngineOrderMessage engineOrderMessage) {
        return new EngineOrder(type, engineOrderMessage.delayBefore, engineOrderMessage.delayAfter, "");
    }

    /// <summary>
    /// StopAllCoroutines comes first so the polling loop and any pending turn sends on this
    /// component stop before the leave is posted. Errors are only logged; the request's outcome
    /// does not change what follows.
    /// </summary>
    public IEnumerator Leave() {
        StopAllCoroutines();
        string jsonString = JsonUtility.ToJson(new LeaveRequest(roomId, playerGuid));
        Debug.Log("Leave: " + jsonString);
        byte[] body = Encoding.UTF8.GetBytes(jsonString);
        UnityWebRequest request = new UnityWebRequest(Const.SITE_ADDRESS + "room/leave", "POST");
        request.uploadHandler = new UploadHandlerRaw(body);
        request.SetRequestHeader("Content-Type", "application/json");
        request.downloadHandler = new DownloadHandlerBuffer();
        yield return request.SendWebRequest();
        if (request.isNetworkError) {
            Debug.Log("request.isNetworkError");
        }
        else if (request.isHttpError) {
            Debug.Log("isHttpError: " + request.responseCode);
        }

        // Destroys this component only, not its GameObject.
        Destroy(this);
    }

    /// <summary>
    /// Builds the command once and starts attempt 0; the same TurnCommand object, with the same
    /// clientMsgId, is resent on every retry.
    /// </summary>
    public void SendTurn (short type, int clientMsgId, int cardId, int address) {
        TurnCommand command = new TurnCommand(roomId, playerGuid, type, clientMsgId, cardId, address);
        StartCoroutine(SendTurn(command, 0));
    }

    /// <summary>
    /// A network error starts a fresh coroutine with attempt + 1 and no delay, up to attempt 3, so
    /// there are at most four sends. For example, failures at attempts 0, 1 and 2 each retry, and a
    /// fourth failure at attempt 3 cancels the temporary move. HTTP errors are never retried: 410
    /// is logged as Gone and any other status with its number, and both cancel the move. A
    /// successful reply is not read.
    /// </summary>
    public IEnumerator SendTurn(TurnCommand turnCommand, int attempt) {
        string jsonString = JsonUtility.ToJson(turnCommand);
        byte[] body = Encoding.UTF8.GetBytes(jsonString);
        UnityWebRequest request = new UnityWebRequest(Const.SITE_ADDRESS + "room/turn", "POST");
        request.uploadHandler = new UploadHandlerRaw(body);
        request.SetRequestHeader("Content-Type", "application/json");
        request.downloadHandler = new DownloadHandlerBuffer();
        yield return request.SendWebRequest();
        if (request.isNetworkError) {
            Debug.Log("request.isNetworkError");
            if (attempt < 3) {
                StartCoroutine(SendTurn(turnCommand, attempt + 1));
            } else {
                gm.table.CancelTempMove();
            }
        }
        else if (request.isHttpError ) {
            if (request.responseCode == 410) {
                Debug.Log("HttpStatusCode.Gone");
            } else {
                Debug.Log("isHttpError: " + request.responseCode);
            }
            gm.table.CancelTempMove();
        }
    }
}

/// <summary>
/// Id constants and payload classes built on MessageBase from UnityEngine.Networking. Each
/// Deserialize reads fields in exactly the order its Serialize writes them, so adding, removing or
/// reordering a field on one side only breaks decoding. Ints go through WritePackedUInt32 as
/// unsigned values; a negative int such as -1 becomes 4294967295 and takes the longest packed form,
/// and the cast back to int restores it.
/// </summary>
public class ClientMessage
{
    public const short OpenLobbyId = 200;
    public const short CreateTableRequestId = 201;
    public const short JoinTableRequestId = 202;
    public const short CancelTableJoiningId = 204;
    public const short StartCustomGameId = 206;
    public const short LeaveTableId = 210;
    public const short ReconnectedID = 211;
    public const short TurnID = 212;
    public const short RecieveConfirmId = 213;
    public const short DemandReshuffleId = 214;

    /// <summary>
    /// The client version is written as a 4-byte float and read with ReadSingle, not packed.
    /// </summary>
    public class OpenLobby : MessageBase
    {
        public float clientVersion;
        public int gameType; 

        public override void Serialize(NetworkWriter writer) {
            writer.Write(clientVersion);
            writer.WritePackedUInt32((uint)gameType);
        }

        public override void Deserialize(NetworkReader reader) {
            clientVersion = reader.ReadSingle();
            gameType = (int)reader.ReadPackedUInt32();
        }
    }

    /// <summary>
    /// Four strings in fixed order; rules travels as one string rather than as a Rules object.
    /// </summary>
    public class CreateTableRequest : MessageBase {
        public string tableName;
        public string password;
        public string rules;
        public string nickname;

        public override void Serialize(NetworkWriter writer) {
            writer.Write(tableName);
            writer.Write(password);
            writer.Write(rules);
            writer.Write(nickname);
        }

        public override void Deserialize(NetworkReader reader) {
            tableName = reader.ReadString();
            password = reader.ReadString();
            rules = reader.ReadString();
            nickname = reader.ReadString();
        }
    }

    public class JoinTableRequest : MessageBase
    {
        public int tableId;
        public string nickname;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.Write(nickname);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            nickname = reader.ReadString();
        }
    }

    public class JoinDefaultTable : MessageBase
    {
        public float clientVersion;
        public string nickname;
        public int gameType; 

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(clientVersion);
            writer.Write(nickname);
            writer.WritePackedUInt32((uint)gameType);
        }

        public override void Deserialize(NetworkReader reader)
        {
            clientVersion = reader.ReadSingle();
            nickname = reader.ReadString();
            gameType = (int)reader.ReadPackedUInt32();
        }
    }

    public class CancelTableJoining : MessageBase {
        public int tableId;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
        }
    }

    public class PlayerReadyToPlay : MessageBase {
        public int tableId;
        public int playerId;
        public string nickname;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.WritePackedUInt32((uint)playerId);
            writer.Write(nickname);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            playerId = (int)reader.ReadPackedUInt32();
            nickname = reader.ReadString();
        }
    }

    /// <summary>
    /// Six packed ints in the order table, message number, player, type, card, address.
    /// </summary>
    public class Turn : MessageBase {
        public int tableId;
        public int msgNo;
        public int playerId;
        public int type;
        public int cardID;
        public int address;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.WritePackedUInt32((uint)msgNo);
            writer.WritePackedUInt32((uint)playerId);
            writer.WritePackedUInt32((uint)type);
            writer.WritePackedUInt32((uint)cardID);
            writer.WritePackedUInt32((uint)address);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            msgNo = (int)reader.ReadPackedUInt32();
            playerId = (int)reader.ReadPackedUInt32();
            type = (int)reader.ReadPackedUInt32();
            cardID = (int)reader.ReadPackedUInt32();
            address = (int)reader.ReadPackedUInt32();
        }
    }

    public class DemandReshuffle : MessageBase {
        public int tableId;
        public int playerId;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.WritePackedUInt32((uint)playerId);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            playerId = (int)reader.ReadPackedUInt32();
        }
    }

    public class LeaveTable : MessageBase {
        public int tableId;
        public int playerId;


        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.WritePackedUInt32((uint)playerId);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            playerId = (int)reader.ReadPackedUInt32();
        }
    }

    public class Reconnected : MessageBase {
        public int tableId;
        public int playerId;


        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.WritePackedUInt32((uint)playerId);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            playerId = (int)reader.ReadPackedUInt32();
        }
    }

    public class StartCustomGame : MessageBase {
        public int tableId;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
        }
    }

    public class RecieveConfirm : MessageBase
    {
        public int tableId;
        public int playerId;
        public int msgNo;

        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((uint)tableId);
            writer.WritePackedUInt32((uint)playerId);
            writer.WritePackedUInt32((uint)msgNo);
        }

        public override void Deserialize(NetworkReader reader) {
            tableId = (int)reader.ReadPackedUInt32();
            playerId = (int)reader.ReadPackedUInt32();
            msgNo = (int)reader.ReadPackedUInt32();
        }
    }
}
