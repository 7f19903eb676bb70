/*
 * Request bodies for the room server, written as JSON by JsonUtility.ToJson, which emits public
 * fields under their own names, so renaming a field changes the wire format. ClientControl posts
 * NextMessageRequest to room/update, LeaveRequest to room/leave and TurnCommand to room/turn.
 */
using UnityEngine;

public class OpenLobbyRequest
{
    public string version;

    public OpenLobbyRequest(string _version) {
        version = _version;
    }
}

public class CreateRoomRequest
{
    public string tableName;
    public string password;
    public string rules;
    public string nickname;

    public CreateRoomRequest(
        string _tableName,
        string _password,
        string _rules,
        string _nickname) {
        tableName = _tableName;
        password = _password;
        rules = _rules;
        nickname = _nickname;
    }
}

public class JoinRoomRequest
{
    public int roomId;
    public string password;
    public string nickname;

    public JoinRoomRequest(
        int _roomId,
        string _password,
        string _nickname) {
        roomId = _roomId;
        password = _password;
        nickname = _nickname;
    }
}

public class LeaveRequest
{
    public int roomId;
    /// <summary>
    /// ClientControl fills this with the player's GUID string, not a numeric id.
    /// </summary>
    public string playerId;

    public LeaveRequest(
        int _roomId,
        string _playerId) {
        roomId = _roomId;
        playerId = _playerId;
    }
}

public class CheckRoomStateRequest
{
    public int roomId;

    public CheckRoomStateRequest(
        int _roomId) {
        roomId = _roomId;
    }
}

public class NextMessageRequest
{
    public int roomId;
    /// <summary>
    /// Id of the message the client wants next; the reply for it is either a Message or "null".
    /// </summary>
    public int nextMsgId;

    public NextMessageRequest(
        int _roomId,
        int _nextMsgId)
    {
        roomId = _roomId;
        nextMsgId = _nextMsgId;
    }
}

public class TurnCommand
{
    public const short bitoTurnId = 200;
    public const short takeTurnId = 201;
    public const short atackTurnId = 202;
    public const short transferTurnId = 203;
    public const short defendTurnId = 204;
    public const short ReshuffleTurnId = 205;

    public int roomId;
    public string playerGuid;
    public short type;
    /// <summary>
    /// clientMsgId is chosen by the caller of SendTurn and stays the same across all retries of one
    /// turn.
    /// </summary>
    public int clientMsgId;
    public int cardId;
    public int address;

    public TurnCommand(
        int _roomId,
        string _playerGuid,
        short _type,
        int _clientMsgId,
        int _cardId,
        int _address)
    {
        roomId = _roomId;
        playerGuid = _playerGuid;
        type = _type;
        clientMsgId = _clientMsgId;
        cardId = _cardId;
        address = _address;
    }
}
