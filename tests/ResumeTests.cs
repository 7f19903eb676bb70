/*
 * Checks that Play after a relaunch on the same prefs file brings back the saved three-player
 * position, and that Restart drops it for a new deal. Layout turns a position into a string of
 * each hand's sorted card indexes, the trump, the deck size and the attack cards, so two equal
 * strings stand for the same position. The test then restarts several times at the moment a seat
 * holds the turn, and checks the engine snapshot after each restart.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ResumeTests
{
    static string Layout(GameManager gm)
    {
        // Hand cards are sorted so that a different order within a hand does not change the
        // string, while the attack row keeps its own order.
        return string.Join(" | ", gm.hands.Select(h => h.nickname + ":" + string.Join(",", h.cardControls.Select(c => c.card.index).OrderBy(i => i))))
            + " | trump " + gm.table.trump + " | deck " + gm.playPile.cardControls.Count
            + " | table " + string.Join(",", gm.atackSet.cardControls.Select(c => c.card.index));
    }

    [Fact]
    public void PlayAfterARestartResumesTheSavedGame_RestartDealsAnew()
    {
        string prefs = Client.NewPrefs();
        GameManager gm = Client.Start(prefs);
        Client.Do("click FirstRun/BtnOk");
        gm.ruleControl.rules.nPlayers = 3;
        gm.ruleControl.SaveRuleSet(true);
        Client.Do("click BtnPlay");
        Assert.True(Client.WaitForTurn(gm));
        string saved = Layout(gm);
        Assert.True(PlayerPrefs.HasKey(Key.save));

        // Starting again on the same prefs path acts as a relaunch, and gm now refers to the new
        // GameManager.
        gm = Client.Start(prefs);
        Client.Do("click BtnPlay");
        // Play on prefs that hold a save must rebuild the same hands, trump, deck count and table.
        Assert.Equal(saved, Layout(gm));
        Assert.True(Client.WaitForTurn(gm, 5));

        // The first Escape opens the exit confirmation and the second closes it again.
        Client.Do("key Escape");
        Assert.True(gm.exitConfirmationPanel.activeSelf);
        Client.Do("key Escape");
        Assert.False(gm.exitConfirmationPanel.activeSelf);

        Client.Do("click BtnRestart");
        Client.Do("click RestartConfirm/BtnYes");
        // The player's turn of the old deal ends with it.
        PlayerLoop.Run(0.1f);
        Assert.False(gm.table.humanControl.isPlayerTurn || gm.table.humanControl.buttonBito.interactable);
        PlayerLoop.Run(10);
        // The new deal has all 36 cards on the board, N_DEAL_CARDS in the player's hand and
        // exactly three seats with cards.
        Assert.Equal(36, gm.gameboard.cardControlList.Count(c => c != null));
        Assert.Equal(Const.N_DEAL_CARDS, gm.hands[0].cardControls.Count);
        Assert.Equal(3, gm.hands.Count(h => h.cardControls.Count > 0));
        Assert.NotEqual(saved, Layout(gm));

        // Restarts as soon as a seat has the turn, a bot's move pending or the player's: no move of
        // the old deal reaches the new one.
        for (int i = 0; i < 8; i++)
        {
            while (gm.table.state == State.Sleep) PlayerLoop.Run(0.02f);
            Client.Do("click BtnRestart");
            Client.Do("click RestartConfirm/BtnYes");
            PlayerLoop.Run(3);
            // Cards in the five piles plus every starting player's hand must add up to 36, so a
            // restart in mid-move neither loses nor doubles a card.
            Snapshot snapshot = gm.gameEngine.GetSnapshot();
            Pile[] piles = { snapshot.discardPile, snapshot.playPile, snapshot.trumpPile, snapshot.attackPile, snapshot.defPile };
            Assert.Equal(36, piles.Concat(snapshot.startPlayers).Sum(p => p.cards.Count));
        }
    }
}
