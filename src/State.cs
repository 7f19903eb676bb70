/// <summary>
/// Phase of a bout. Saved games and room messages keep it as its number, so new values go last.
/// </summary>
public enum State
{
    Sleep,
    FirstAtack,
    SecondAtack,
    NextAtack,
    Defence,
    ConfirmDefence,
    Fatality,
    EndOfGame,
    EndOfGameOppLeave
}
