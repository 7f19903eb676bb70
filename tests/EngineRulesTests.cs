/*
 * Drives GameEngine directly, with the test object as its IOrderReceiver, so every order the
 * engine emits lands in the orders list. Each turn call passes the brokerMsgId of the newest
 * ChangeStateOrder, read through Id(), and a call carrying an older id is expected to change
 * nothing. NewGame starts a real game, and a test then overwrites queue, defender, state and hands
 * to reach a fixed position before it steps through the turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine's turn rules, driven as the board broker drives them: each turn answers the message
/// id of the last ChangeStateOrder.
/// </summary>
public class EngineRulesTests : IOrderReceiver
{
    readonly List<EngineOrder> orders = new List<EngineOrder>();

    /// <summary>
    /// Each test instance gets a freshly reset player loop and client scene on its own prefs file
    /// before any engine is created.
    /// </summary>
    public EngineRulesTests() { Client.Start(Client.NewPrefs()); }

    void IOrderReceiver.AddOrder(EngineOrder engineOrder) { orders.Add(engineOrder); }

    /// <summary>
    /// Newest order of type T among everything received; LINQ's Last throws if no such order has
    /// arrived yet.
    /// </summary>
    T Last<T>() { return orders.Select(o => o.order).OfType<T>().Last(); }
    /// <summary>
    /// The id the engine accepts on the next turn call.
    /// </summary>
    int Id() { return Last<ChangeStateOrder>().brokerMsgId; }

    GameEngine NewGame(Rules rules, params string[] names)
    {
        // Cleared so that Last and Id see only orders from this game, not from an earlier deal in
        // the same loop.
        orders.Clear();
        GameEngine engine = new GameObject("Engine").AddComponent<GameEngine>();
        engine.StartGame(names, rules, this, 0);
        return engine;
    }

    /// <summary>Gives each player the named cards, in seat order, from the deck.</summary>
    static void Deal(GameEngine engine, params string[][] hands)
    {
        for (int i = 0; i < hands.Length; i++)
        {
            // Looks up each index in engine.deck; an index that is not in the deck makes First
            // throw.
            engine.players[i].cards = hands[i].Select(index => engine.deck.First(c => c.index == index)).ToList();
        }
    }

    [Fact]
    public void TheLowestTrumpOpens_AnyPlayerWhenNobodyHoldsATrump()
    {
        Rules rules = DefaultRules.Get();
        rules.nPlayers = 2;
        rules.isTrumpDiamonds = true;
        bool seenNoTrump = false;
        // Deals up to 5000 games and stops at the first one in which neither hand holds a diamond;
        // the final assertion fails if no such deal came up.
        for (int i = 0; i < 5000 && !seenNoTrump; i++)
        {
            GameEngine engine = NewGame(rules, "a", "b");
            ChangeStateOrder state = Last<ChangeStateOrder>();
            Assert.InRange(state.queueSeatNo, 0, 1);
            // With two seats the defender is always the other seat, for example queue 0 gives
            // defender 1.
            Assert.Equal(1 - state.queueSeatNo, state.defenderSeatNo);
            List<Card> trumps = engine.players.SelectMany(p => p.cards).Where(c => c.suit == "D").ToList();
            seenNoTrump = trumps.Count == 0;
            if (!seenNoTrump)
            {
                // Takes the trump with the greatest position in Const.RANKS, which this test
                // expects to be the card the engine shows and moves to the opener.
                Card lowest = trumps.OrderBy(c => Array.IndexOf(Const.RANKS, c.rank)).Last();
                Assert.Equal(lowest.id, Last<ShowCardOrder>().cardId);
                Assert.Contains(lowest, engine.queue.cards);
            }
            // Each engine is destroyed so that the loop does not leave thousands of game objects
            // in the scene.
            UnityEngine.Object.Destroy(engine.gameObject);
        }
        Assert.True(seenNoTrump);
    }

    [Fact]
    public void StaleTurnsAreIgnored_TransferPassesTheAttackOn_TakeLetsOthersThrowIn()
    {
        Rules rules = DefaultRules.Get();
        rules.nPlayers = 3;
        rules.isTransfer = true;
        GameEngine engine = NewGame(rules, "a", "b", "c");
        engine.queue = engine.players[0];
        engine.defender = engine.players[1];
        engine.lastAttacker = engine.firstAttacker = engine.queue;
        engine.state = State.FirstAtack;
        // b holds 6C, the same rank as a's 6S, so b can pass the attack on; c starts with six
        // cards, so taking two makes eight.
        Deal(engine, new[] { "6S", "9C", "9D" }, new[] { "6C", "7S", "KD" }, new[] { "6D", "8S", "AS", "AH", "KC", "QH" });
        Player a = engine.players[0], b = engine.players[1], c = engine.players[2];
        engine.GameTurnBito(Id());

        // One below the current id counts as stale; the attack pile must stay empty after this
        // call.
        int stale = Id() - 1;
        engine.GameTurnAtack(engine.GetCard(a, a.cards[0].id).id, stale);
        Assert.Empty(engine.attackPile.cards);

        engine.GameTurnAtack(a.cards[0].id, Id());
        // With three players a first attack leads to SecondAtack, and the Bito that follows hands
        // the bout to the defender.
        Assert.Equal(State.SecondAtack, engine.state);
        engine.GameTurnBito(Id());
        Assert.Equal(State.Defence, engine.state);
        Assert.True(Last<ChangeStateOrder>().isTransferAvailable);

        // b passes 6C onto 6S: b becomes the queue player, c the defender, and the pile holds both
        // sixes in play order.
        engine.GameTurnTransfer(b.cards[0].id, Id());
        Assert.Same(b, engine.queue);
        Assert.Same(c, engine.defender);
        Assert.Equal(new[] { "6S", "6C" }, engine.attackPile.cards.Select(card => card.index));

        engine.GameTurnBito(Id());
        // c takes, so the engine moves to Fatality with b as the last player to throw in; the two
        // Bitos that follow end the throwing.
        engine.GameTurnTake(Id());
        Assert.Equal(State.Fatality, engine.state);
        Assert.Same(b, engine.lastFatalityPlayer);
        engine.GameTurnBito(Id());
        engine.GameTurnBito(Id());
        // 6 cards plus the 2 from the pile give 8; c took, so its turn is skipped and a attacks b
        // next.
        Assert.Equal(8, c.cards.Count);
        Assert.Empty(engine.attackPile.cards);
        Assert.Same(a, engine.queue);
        Assert.Same(b, engine.defender);
    }

    [Fact]
    public void BeatenBoutGoesToTheDiscardPile_HandsRefill_TheDefenderAttacksNext()
    {
        Rules rules = DefaultRules.Get();
        rules.nPlayers = 2;
        GameEngine engine = NewGame(rules, "a", "b");
        engine.queue = engine.lastAttacker = engine.firstAttacker = engine.players[0];
        engine.defender = engine.players[1];
        engine.state = State.FirstAtack;
        Deal(engine, new[] { "6S", "6C", "9D", "TD", "JD", "QD" }, new[] { "7S", "8C", "KH", "AH", "KS", "AS" });
        Player a = engine.players[0], b = engine.players[1];
        engine.GameTurnBito(Id());

        engine.GameTurnAtack(a.cards[0].id, Id());
        Assert.Equal(State.Defence, engine.state);
        // 7S beats 6S in slot 0; a then adds the second six, and 8C beats it in slot 1.
        engine.Defence(b.cards[0].id, 0, Id());
        Assert.Equal(State.NextAtack, engine.state);
        engine.GameTurnAtack(a.cards[0].id, Id());
        engine.Defence(b.cards[0].id, 1, Id());
        engine.GameTurnBito(Id());
        // Once every attack card is beaten, the first Bito only asks for confirmation and the
        // second one closes the bout.
        Assert.Equal(State.ConfirmDefence, engine.state);
        engine.GameTurnBito(Id());

        // The four beaten cards, sorted by index, end up in the discard pile rather than in a
        // hand.
        Assert.Equal(new[] { "6C", "6S", "7S", "8C" }, engine.discardPile.cards.Select(card => card.index).OrderBy(i => i));
        // Both hands are refilled from the deck to six, and b, having beaten the bout, attacks
        // next.
        Assert.Equal(6, a.cards.Count);
        Assert.Equal(6, b.cards.Count);
        Assert.Same(b, engine.queue);
        Assert.Equal(State.FirstAtack, engine.state);
    }
}
