/*
 * Each test starts a two-player game and then sets trump to hearts. It empties the attack row, the
 * defence row and the bot's hand, and makes the bot the defender. Lay then places cards by index,
 * such as 7S, taking the card controls from the gameboard's list. The tests call Table's checks
 * directly, or play a card and read the debug log.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that Table checks for the player's cards, on a dealt two-player game whose table is
/// laid out by hand.
/// </summary>
public class TableRulesTests
{
    readonly GameManager gm;
    readonly Table table;

    public TableRulesTests()
    {
        gm = Client.Start(Client.NewPrefs());
        Client.Do("click FirstRun/BtnOk");
        gm.ruleControl.rules.nPlayers = 2;
        // With the one-suit redeal rule off, the opening deal cannot raise an offer that would
        // disturb the table laid out by hand.
        gm.ruleControl.rules.reshuffleSameSuit = false;
        gm.ruleControl.SaveRuleSet(true);
        Client.Do("click BtnPlay");
        table = gm.table;
        table.trump = "H";
        // The player's hand, hands[0], is left as dealt.
        foreach (CardSetControl set in new CardSetControl[] { table.atackSet, table.defSet, table.hands[1] }) set.ClearCards();
        table.defender = table.hands[1];
    }

    Card Card(string index) { return Control(index).card; }
    CardControl Control(string index) { return gm.gameboard.cardControlList.First(c => c.card.index == index); }

    void Lay(CardSetControl set, params string[] indexes)
    {
        foreach (string index in indexes)
        {
            set.cardControls.Add(Control(index));
            // Each defence card also gets an address equal to the count before adding, 0 for the
            // first and 1 for the second, so addresses stays as long as the card list.
            if (set == table.defSet) table.defSet.addresses.Add(table.defSet.addresses.Count);
        }
    }

    [Fact]
    public void HigherCardOfTheSuitOrATrumpBeats_SpadesOnlyBySpades()
    {
        // isCardHigher(a, b) tells whether b beats a: 9S beats 7S, AC of another suit does not,
        // and the trump 6H beats AS but not the other way round.
        Assert.True(table.isCardHigher(Card("7S"), Card("9S")));
        Assert.False(table.isCardHigher(Card("9S"), Card("7S")));
        Assert.False(table.isCardHigher(Card("7S"), Card("AC")));
        Assert.True(table.isCardHigher(Card("AS"), Card("6H")));
        Assert.False(table.isCardHigher(Card("6H"), Card("AS")));

        table.rules.isSpadesBySpades = true;
        // With spades only by spades, the trump 6H no longer beats 7S, while 8S does, and 6H still
        // beats 7C.
        Assert.False(table.isCardHigher(Card("7S"), Card("6H")));
        Assert.True(table.isCardHigher(Card("7S"), Card("8S")));
        Assert.True(table.isCardHigher(Card("7C"), Card("6H")));
    }

    [Fact]
    public void AttackNeedsARankOnTheTableAndRoomInTheBout()
    {
        // An opening attack takes any card.
        table.state = State.FirstAtack;
        Assert.True(table.isCardMatchForAtack(Card("KD")));

        Lay(table.atackSet, "7S");
        Lay(table.defSet, "9S");
        Lay(table.defender, "6C", "8C");
        table.state = State.NextAtack;
        // Ranks 7 and 9 lie on the table, so 7C and 9D may be added but TD may not.
        Assert.True(table.isCardMatchForAtack(Card("7C")));
        Assert.True(table.isCardMatchForAtack(Card("9D")));
        Assert.False(table.isCardMatchForAtack(Card("TD")));

        // Unbeaten cards may not outnumber the defender's hand.
        Lay(table.atackSet, "7D", "7H");
        // 7D and 7H are unbeaten, which equals the defender's two cards, so a third unbeaten card
        // is refused.
        Assert.False(table.isCardMatchForAtack(Card("7C")));

        // Six cards at most, five in the first bout.
        Lay(table.defender, "AC", "AD", "AH", "KC", "KH", "QC");
        Lay(table.defSet, "8D", "8H");
        Lay(table.atackSet, "9D", "9H");
        // The row now holds five attack cards (7S, 7D, 7H, 9D, 9H). With firstDefendFiveCards a
        // sixth is refused; without it, a sixth is allowed. After 8S makes six, maxAtackSix
        // refuses a seventh until it too is switched off.
        Assert.False(table.isCardMatchForAtack(Card("9C")));
        table.rules.firstDefendFiveCards = false;
        Assert.True(table.isCardMatchForAtack(Card("9C")));
        Lay(table.atackSet, "8S");
        Assert.False(table.isCardMatchForAtack(Card("9C")));
        table.rules.maxAtackSix = false;
        Assert.True(table.isCardMatchForAtack(Card("9C")));
    }

    [Fact]
    public void DefenceFindsTheFirstUnbeatenCard_TheDialogsDefenceBeatsIt_TransferOnlyBeforeAnyDefence()
    {
        Lay(table.atackSet, "7S", "7C");
        table.state = State.Defence;
        // The result is the slot of the first unbeaten card the card can beat: 8C skips 7S and
        // beats 7C at 1; the trump 6H beats 7S at 0; 6C beats neither and gives -1.
        Assert.Equal(1, table.isCardMatchForDef(Card("8C")));
        Assert.Equal(0, table.isCardMatchForDef(Card("6H")));
        Assert.Equal(-1, table.isCardMatchForDef(Card("6C")));

        table.rules.isTransfer = true;
        table.isTransferAvailable = true;
        // A transfer needs a card of the attack's rank and isTransferAvailable to be set.
        Assert.True(table.isCardMatchForTransfer(Card("7D")));
        Assert.False(table.isCardMatchForTransfer(Card("8D")));
        table.isTransferAvailable = false;
        Assert.False(table.isCardMatchForTransfer(Card("7D")));
        table.isTransferAvailable = true;

        // With spades only by spades 7H may pass the attack on or beat 7C alone: Defend in the
        // dialog beats 7C.
        table.rules.isSpadesBySpades = true;
        Lay(table.hands[0], "7H");
        // The turn flag is set by hand because the state was set directly rather than reached by
        // play.
        table.humanControl.isPlayerTurn = true;
        var log = new System.IO.StringWriter();
        Debug.log = log;
        Client.Play(Control("7H"));
        Client.Do("click Dialog/BtnSecond");
        Assert.Contains("DefenceTurn, card = 7H, address = 1", log.ToString());
        table.rules.isSpadesBySpades = false;

        Lay(table.defSet, "8S");
        // Once 7S is beaten, no transfer is allowed, and 6H now goes to 7C at slot 1.
        Assert.False(table.isCardMatchForTransfer(Card("7D")));
        Assert.Equal(1, table.isCardMatchForDef(Card("6H")));
    }

    /// <summary>Gives a bot only these cards, lets it choose, and returns the first card as it was.</summary>
    CardControl BotOneSuit(params string[] indexes)
    {
        foreach (Hand hand in table.hands) hand.ClearCards();
        Lay(table.hands[1], indexes);
        CardControl first = Control(indexes[0]);
        // The bot's decision and any redeal take frames. Unity's == on a destroyed control is true
        // against null, so a null result means the card was dealt anew.
        table.CheckReshuffle();
        PlayerLoop.Run(10);
        return first;
    }

    [Fact]
    public void AHandOfOneSuitIsOfferedANewDeal_ABotTakesItUnlessTheSuitIsTrumps_OnceAGame()
    {
        table.rules.reshuffleSameSuit = true;
        foreach (Hand hand in table.hands) hand.ClearCards();
        // The player's hand is tested for a new-deal offer, and the dialog's first button accepts
        // it.
        Lay(table.hands[0], "6C", "7C", "8C", "9C", "TC", "AH");
        CardControl old = Control("6C");
        table.CheckReshuffle();
        Assert.True(gm.gameboard.dialogWindow.activeSelf);
        Client.Do("click Dialog/BtnFirst");
        PlayerLoop.Run(10);
        Assert.True(old == null);

        // One new deal a game: a bot's request for the redealt one is refused.
        table.trump = "H";
        // A second request in the same game is refused, so the bot's first card survives.
        Assert.False(BotOneSuit("6D", "7D", "8D", "9D", "TD", "AC") == null);
        // The next game may be dealt anew again; its own deal makes no offer here.
        table.rules.reshuffleSameSuit = false;
        gm.gameEngine.StartNextGame();
        PlayerLoop.Run(10);
        table.rules.reshuffleSameSuit = true;

        table.trump = "H";
        // A bot whose hand is all hearts, the trump suit, keeps it, and no dialog appears.
        old = BotOneSuit("6H", "7H", "8H", "9H", "TH", "AC");
        Assert.False(old == null);
        Assert.False(gm.gameboard.dialogWindow.activeSelf);
        // The diamond hand is dealt anew, which also destroys the hearts control kept in old.
        BotOneSuit("6D", "7D", "8D", "9D", "TD", "AC");
        Assert.True(old == null);
    }
}
