/// <summary>
/// Join results; the waiting panel picks its message by these numbers.
/// </summary>
public class ServerObject
{
    public enum login_error
    {
        STATUS_OK,
        ERROR_WRONG_BOARD_ID,
        ERROR_WRONG_STATE,
        ERROR_WRONG_VERSION,
        ERROR_NO_CONNECTION,
        ERROR_CONNECTION,
        ERROR_JOIN
    }
}
