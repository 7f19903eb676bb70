/// <summary>
/// Who plays a hand: HumanControl for the player, Bot for the others. The broker message id is
/// handed back with the answer.
/// </summary>
public interface IPlayerControl
{
    void Set();
    void GiveAtackTurn(int brokerMsgId);
    void GiveDefenceTurn(int brokerMsgId);
}
