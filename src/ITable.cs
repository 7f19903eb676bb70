/// <summary>
/// A server table that remote players are seated at.
/// </summary>
public interface ITable
{
}
