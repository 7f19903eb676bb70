/// <summary>
/// PlayerPrefs key strings for appearance choices and the first-run marker.
/// </summary>
public class Pref
{
    public static string isFirstRun = "isFirstRun";
    public static string deck = "Deck";           // image set
    public static string back = "Back";
    public static string background = "Background";
}
