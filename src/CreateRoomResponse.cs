/*
 * Holds the room id and player guid that JsonUtility reads from the server's create-room reply.
 */
using System;

[Serializable]
public class CreateRoomResponse
{
    public int roomId;
    public string playerGuid;

    public CreateRoomResponse(int _roomId, string _playerGuid)
    {
        roomId = _roomId;
        playerGuid = _playerGuid;
    }
}
