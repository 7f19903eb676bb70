/*
 * Plays whole single-player games against bots through the UI. StartWithRules prepares a profile
 * with the given player count and transfer rule. PlayToEnd acts for the player and records each
 * kind of move it made in a shared set. The theory plays up to eight games, until the required
 * kinds of move have all happened, and after each game it checks the end message, the games
 * counter and that no save remains. ServicesTests uses both helpers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SingleGameTests
{
    internal static GameManager StartWithRules(string prefs, int nPlayers, bool isTransfer)
    {
        GameManager gm = Client.Start(prefs);
        // The first-run panel only shows on fresh prefs, so the click is conditional and the
        // helper also works on an existing profile.
        if (gm.firstRunPanel.panel.activeSelf) Client.Do("click FirstRun/BtnOk");
        Rules rules = gm.ruleControl.rules;
        rules.nPlayers = nPlayers;
        rules.isTransfer = isTransfer;
        gm.ruleControl.SaveRuleSet(true);
        PlayerPrefs.SetInt(Key.animationSpeed, 2);
        return gm;
    }

    /// <summary>
    /// Plays the player's turns until the end message: takes the first time it could defend, then
    /// defends by click and once by drag, transfers when it can; attacks with a card that may go,
    /// first trying one that may not, and passes.
    /// </summary>
    internal static void PlayToEnd(GameManager gm, HashSet<string> done)
    {
        // The loop ends when WaitForTurn with 300 returns false, and the caller then reads the end
        // message.
        while (Client.WaitForTurn(gm, 300))
        {
            Table table = gm.table;
            CardControl[] cards = Client.HandCards(gm);
            // The attack count before the move tells an opening (0) from a bout already in
            // progress.
            int before = table.atackSet.cardControls.Count;
            if (table.state == State.Defence)
            {
                CardControl transfer = cards.FirstOrDefault(c => table.isCardMatchForTransfer(c.card));
                CardControl defence = cards.FirstOrDefault(c => table.isCardMatchForDef(c.card) >= 0);
                // Priority: transfer whenever possible; take the first time a defence exists;
                // after one click defence, drag once onto slot 0; then defend by click; with
                // nothing to beat, take.
                if (transfer != null)
                {
                    Client.Play(transfer);
                    // A card that may also defend asks first: Transfer is the first option.
                    if (gm.gameboard.dialogWindow.activeSelf) Client.Do("click BtnFirst");
                    Assert.Contains(transfer, table.atackSet.cardControls);
                    done.Add("transfer");
                }
                else if (defence != null && !done.Contains("take")) { Client.Do("click BtnBito"); done.Add("take"); }
                else if (defence != null && table.isCardMatchForDef(defence.card) == 0 && done.Contains("defence") && !done.Contains("drag"))
                {
                    // The first slot of the attack row lies left in the table's upper half.
                    PlayerLoop.Drag(defence.gameObject, new Vector2(150, 800));
                    // The drag must land the card in the defence row just as a click would.
                    Assert.Contains(defence, table.defSet.cardControls);
                    done.Add("drag");
                }
                else if (defence != null)
                {
                    Client.Play(defence);
                    Assert.Contains(defence, table.defSet.cardControls);
                    done.Add("defence");
                }
                else { Client.Do("click BtnBito"); done.Add("take"); }
            }
            else
            {
                // An empty table is opened with a card: Pass stays off.
                Assert.False(before == 0 && table.humanControl.buttonBito.interactable);
                // A card that may not go is tried once on a non-empty table and must stay in the
                // hand, unselected. A valid card is played only on an opening, or after a pass has
                // been recorded; otherwise the player passes.
                CardControl attack = cards.FirstOrDefault(c => table.isCardMatchForAtack(c.card));
                CardControl wrong = cards.FirstOrDefault(c => !table.isCardMatchForAtack(c.card));
                if (wrong != null && before > 0 && !done.Contains("refused"))
                {
                    Client.Play(wrong);
                    Assert.Contains(wrong, gm.hands[0].cardControls);
                    Assert.Null(table.humanControl.selectedCardByPlayer);
                    done.Add("refused");
                }
                else if (attack != null && (before == 0 || done.Contains("pass")))
                {
                    Client.Play(attack);
                    Assert.Contains(attack, table.atackSet.cardControls);
                    done.Add("attack");
                }
                else { Client.Do("click BtnBito"); done.Add("pass"); }
            }
            // Half a second of frames lets bots and animations move on before waiting for the next
            // turn.
            PlayerLoop.Run(0.5f);
        }
    }

    /// <summary>
    /// The two-player transfer game with auto-turn must show all seven kinds of move; the
    /// four-player game only the basic four.
    /// </summary>
    [Theory]
    [InlineData(2, true, true, new[] { "attack", "defence", "drag", "take", "pass", "refused", "transfer" })]
    [InlineData(4, false, false, new[] { "attack", "defence", "take", "pass" })]
    public void GamesAgainstBotsRunToTheEndMessage(int nPlayers, bool isTransfer, bool isAutoTurn, string[] required)
    {
        GameManager gm = StartWithRules(Client.NewPrefs(), nPlayers, isTransfer);
        Tools.SetBoolPlayerPref(Key.isAutoTurn, isAutoTurn);
        Client.Do("click BtnPlay");
        Assert.Equal(nPlayers, gm.hands.Count(h => h.isSeatOccupied));

        var done = new HashSet<string>();
        // Play stops after 8 games or as soon as every required kind of move has happened.
        for (int game = 1; game <= 8 && !done.IsSupersetOf(required); game++)
        {
            if (game > 1) Client.Do("click BtnNext");
            PlayToEnd(gm, done);
            string end = gm.msgEndGame.text.text;
            // The end message must be one of three forms: the player lost, a draw, or an occupied
            // seat's nickname followed by "is the durak!".
            Assert.True(end.StartsWith("You are the durak!") || end.StartsWith("Draw!") || gm.hands.Any(h => h.isSeatOccupied && end.StartsWith(h.nickname + " is the durak!")), end);
            // Each finished game adds one to the counter for this player count, so after game n it
            // reads n, and a finished game leaves no save.
            Assert.Equal(game, PlayerPrefs.GetInt("statSingleGames" + nPlayers));
            Assert.False(PlayerPrefs.HasKey(Key.save));
        }
        Assert.Subset(done, new HashSet<string>(required));

        // One more Next must deal a full new game: 36 cards on the board and N_DEAL_CARDS in the
        // player's hand.
        Client.Do("click BtnNext");
        PlayerLoop.Run(5);
        Assert.Equal(36, gm.gameboard.cardControlList.Count);
        Assert.Equal(Const.N_DEAL_CARDS, gm.hands[0].cardControls.Count);
        Client.Do("key Escape");
        Client.Do("click ExitConfirm/BtnYes");
        Assert.Equal(gm.mainMenuPanel, gm.activePanels[0]);
    }
}
