/// <summary>
/// Payload shapes for room updates. A Message carries a numeric code and a message string that is
/// itself JSON. Codes 200 and 201 make ClientControl parse that string as PlayerJoinedMessage or
/// PlayerLeaveMessage. Other codes use EngineOrderMessage, whose order field is another nested JSON
/// string paired with the delays.
/// </summary>
public class Message
{
    public const short playerJoinedId = 200;
    public const short playerLeaveId = 201;

    public int id;
    public short code;
    public string message;

    public Message(int _id, short _code, string _message)
    {
        id = _id;
        code = _code;
        message = _message;
    }
}

public class PlayerJoinedMessage
{
    public int seatNo;
    public string name;

    public PlayerJoinedMessage(int _seatNo, string _name)
    {
        seatNo = _seatNo;
        name = _name;
    }
}

public class PlayerLeaveMessage
{
    public int seatNo;

    public PlayerLeaveMessage(int _seatNo)
    {
        seatNo = _seatNo;
    }
}

public class EngineOrderMessage
{
    public float delayBefore;
    public float delayAfter;
    public string order;

    public EngineOrderMessage(float _delayBefore, float _delayAfter, string _order)
    {
        delayBefore = _delayBefore;
        delayAfter = _delayAfter;
        order = _order;
    }
}
