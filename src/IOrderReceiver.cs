/// <summary>
/// Takes the orders that GameEngine sends, in the order they are made.
/// </summary>
public interface IOrderReceiver
{
    void AddOrder(EngineOrder engineOrder);
}
