/// <summary>
/// Returns a new Rules with four players, deckSise 0, and reshuffleSameSuit, firstDefendFiveCards
/// and maxAtackSix on, with every other flag set here off; RuleControl saves it on first launch.
/// </summary>
public class DefaultRules
{
    public static Rules Get()
    {
        Rules rules = new Rules();
        rules.nPlayers = 4;
        rules.deckSise = 0;
        rules.izPodDuraka = false;
        rules.attackOnlyNeighbors = false;
        rules.isTransfer = false;
        rules.isSpadesBySpades = false;
        rules.isTrumpDiamonds = false;
        rules.reshuffleSameSuit = true;
        rules.firstDefendFiveCards = true;
        rules.firstTurnNotTransfer = false;
        rules.maxAtackSix = true;
        rules.noAtackIfPlayerTake = false;

        return rules;
    }
}
