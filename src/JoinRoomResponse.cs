/// <summary>
/// Holds the player guid and seat number read from the server's join-room reply.
/// </summary>
public class JoinRoomResponse
{
    public string playerGuid;
    public int seatNo;

    public JoinRoomResponse(string _playerGuid, int _seatNo)
    {
        playerGuid = _playerGuid;
        seatNo = _seatNo;
    }
}
