/*
 * Runs a card game in which attackers lay cards and a defender covers or takes them, and reports
 * every change as an EngineOrder sent to the IOrderReceiver. StartGame or LoadGame builds the
 * piles and the deck. StartNextGame deals and picks who opens, and each NextTurn issues a fresh
 * message id. The public turn handlers accept a call only if it carries that id; they move cards
 * between hands and table piles, change state, and then call NextTurn, NextRound or EndOfRound.
 * Players are tracked both by fixed seat in startPlayers and in turn order in players, and players
 * who run out of cards are removed from the second.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameEngine : MonoBehaviour
{
    public Rules rules;
    public List<Card> deck;
    public Pile discardPile;
    public Pile playPile;
    public Pile trumpPile;
    public Pile attackPile;
    public Pile defPile;
    /// <summary>
    /// Holds one entry per card in defPile, in the same order, with the address passed to Defence
    /// for that card. It is cleared whenever defPile is emptied.
    /// </summary>
    public List<int> defAddress;
    public Player queue;//очередь хода. атакующий или подкидывающий
    public Player defender;
    public State state;
    /// <summary>
    /// The attacker at the moment Fatality began. When passes bring the turn back to this player,
    /// GameTurnBito ends the round and the defender takes the cards.
    /// </summary>
    public Player lastFatalityPlayer;
    /// <summary>
    /// The player who laid the latest attack or transfer card. When passes bring the turn back to
    /// this player, the defender is asked to confirm.
    /// </summary>
    public Player lastAttacker;
    /// <summary>
    /// The player who opened the current bout. NextRound starts the drawing order from this player.
    /// </summary>
    public Player firstAttacker;
    /// <summary>
    /// True from StartNextGame until the first NextRound of a game. It enables firstTurnNotTransfer
    /// and the nFirstDefCards limits.
    /// </summary>
    public bool isFirstBito;
    /// <summary>
    /// Becomes an empty string when isSpadesBySpades turns a spade trump off. The lowest-trump
    /// search and the status order check for that value.
    /// </summary>
    public string trump;//trump card suit
    /// <summary>
    /// A rank string compared with attack cards for the two-player endgame double play in
    /// GameTurnAtack.
    /// </summary>
    public string epaulets;
    public bool epauletsAtack;
    /// <summary>
    /// Indexed by seat. GetSeatNo and GetPlayer translate between seats and players, and snapshots
    /// store seats.
    /// </summary>
    public Player[] startPlayers;
    /// <summary>
    /// Players still in the game, in turn order. Empty hands are removed, so indexes here can
    /// differ from seat numbers.
    /// </summary>
    public List<Player> players;
    /// <summary>
    /// The player who held cards when the last game ended, or null. StartNextGame uses it to choose
    /// who opens.
    /// </summary>
    public Player durak;
    /// <summary>
    /// Set after a redeal so that Reshuffle acts once per game.
    /// </summary>
    bool isReshuffle;
    bool isRemoveLastPlayer;
	//time
    public float quikPause = 0.02f;
    public float commonPause;
    /// <summary>
    /// Delay used for the round-end pause, the end order and Reshuffle. StartNextGame resets it to
    /// commonPause and FinishGame cuts it to quikPause.
    /// </summary>
    public float pauseTime;

    /// <summary>
    /// One generator shared by the trump pick, the random opener and every draw from playPile.
    /// </summary>
    System.Random random = new System.Random();
    public IOrderReceiver iOrderReceiver;

    /// <summary>
    /// The most cards a first bout may hold when rules.firstDefendFiveCards is on.
    /// </summary>
    const int nFirstDefCards = 5;

    /// <summary>
    /// Creates empty piles with their fixed ids and builds the deck. rules must already be set,
    /// because CreateDeck reads rules.deckSise.
    /// </summary>
    private void Initialize()
    {  
        discardPile = new Pile();
        discardPile.Set(Const.DISCARD_PILE_ID);
        playPile = new Pile();
        playPile.Set(Const.PLAY_PILE_ID);
        trumpPile = new Pile();
        trumpPile.Set(Const.TRUMP_PILE_ID);
        attackPile = new Pile();
        attackPile.Set(Const.ATTACK_PILE_ID);
        defPile = new Pile();
        defPile.Set(Const.DEF_PILE_ID);
        defAddress = new List<int>();        
        CreateDeck();
    }

    /// <summary>
    /// Each seat's index becomes both its startPlayers slot and its Player id, which move orders
    /// then carry as a pile id. rules is stored before Initialize because the deck depends on it.
    /// durak is cleared so the first game opens by lowest trump.
    /// </summary>
    public void StartGame(string[] playerNames, Rules _rules, IOrderReceiver _iOrderReceiver, float _pauseTime)
    {
        startPlayers = new Player[playerNames.Length];
        for(int i = 0; i < playerNames.Length; i++)
        {
            startPlayers[i] = new Player();
            startPlayers[i].Set(i, playerNames[i]);
        }
        rules = _rules;
        iOrderReceiver = _iOrderReceiver;
        commonPause = _pauseTime;

        Initialize();
        durak = null;
        epaulets = "6";
        StartNextGame();
    }

    /// <summary>
    /// The deck is rebuilt first, and each saved card is replaced by the deck card with the same
    /// id, so hands and piles share Card objects with deck and Remove finds them. startPlayers must
    /// exist before saved seat numbers are turned back into players. The message id counter is not
    /// saved; NextTurn continues from this engine's own counter.
    /// </summary>
    public void LoadGame(Snapshot snapshot, IOrderReceiver _iOrderReceiver, float _pauseTime)
    {
        iOrderReceiver = _iOrderReceiver;
        commonPause = _pauseTime;
        pauseTime = commonPause;
        rules = snapshot.rules;
        CreateDeck();
        discardPile = GetNewPile(snapshot.discardPile);
        playPile = GetNewPile(snapshot.playPile);
        trumpPile = GetNewPile(snapshot.trumpPile);
        attackPile = GetNewPile(snapshot.attackPile);
        defPile = GetNewPile(snapshot.defPile);
        defAddress = snapshot.defAddress;

        startPlayers = new Player[snapshot.startPlayers.Length];
        for (int i = 0; i < snapshot.startPlayers.Length; i++)
        {
            startPlayers[i] = new Player();
            startPlayers[i].Set(snapshot.startPlayers[i].id, snapshot.startPlayers[i].nickname);
            foreach (Card card in snapshot.startPlayers[i].cards)
            {
                startPlayers[i].cards.Add(GetCard(card.id));
            }
        }
        players = new List<Player>();
        foreach (int playerNo in snapshot.playersSeatNo)
        {
            players.Add(GetPlayer(playerNo));
        }
        queue = GetPlayer(snapshot.queueSeatNo);
        defender = GetPlayer(snapshot.defenderSeatNo);
        state = snapshot.state;
        lastFatalityPlayer = GetPlayer(snapshot.lastFatalityPlayerSeatNo);
        lastAttacker = GetPlayer(snapshot.lastAttackerSeatNo);
        firstAttacker = GetPlayer(snapshot.firstAttackerSeatNo);

        isFirstBito = snapshot.isFirstBito;
        trump = snapshot.trump;
        epaulets = snapshot.epaulets;
        epauletsAtack = snapshot.epauletsAtack;
        durak = GetPlayer(snapshot.durakSeatNo);
        isReshuffle = snapshot.isReshuffle;

        // A finished game is only reported again. Otherwise play resumes by announcing the saved
        // state.
        if (state == State.EndOfGame)
        {
            SendOrder(EngineOrder.EndRoundId, 0, 0, new EndRoundOrder(State.EndOfGame, GetSeatNo(durak), epauletsAtack));
        }
        else
        {
            NextTurn();
        }
    }

    /// <summary>
    /// Only the saved id and card ids are used; the saved Card objects are not kept.
    /// </summary>
    private Pile GetNewPile(Pile savePile)
    {
        Pile newPile = new Pile();
        newPile.Set(savePile.id);
        foreach (Card card in savePile.cards)
        {
            newPile.cards.Add(GetCard(card.id));
        }
        return newPile;
    }

    /// <summary>
    /// Compares by reference. Returns -1 for null or for a player with no seat, and GetPlayer maps
    /// -1 back to null.
    /// </summary>
    private int GetSeatNo(Player player)
    {
        for (int i = 0; i < startPlayers.Length; i++)
        {
            if (startPlayers[i] == player)
            {
                return i;
            }
        }
        return -1;
    }

    public Player GetPlayer(int seatNo)
    {
        if (seatNo == -1)
        {
            return null;
        }
        return startPlayers[seatNo];
    }

    /// <summary>
    /// Every visible effect of the engine goes through here. Both delays are passed on unchanged
    /// with the order.
    /// </summary>
    public void SendOrder(short type, float delayBefore, float delayAfter, object order)
    {
        EngineOrder engineOrder = new EngineOrder(type, delayBefore, delayAfter, order);
        iOrderReceiver.AddOrder(engineOrder);
    }

    /// <summary>
    /// Clears every pile and hand, deals a new game from the full deck, and chooses the opener and
    /// defender. Seats whose nickname is null or empty are left out of players.
    /// </summary>
    public void StartNextGame()
    {
        Debug.Log("StartNextGame");
        // Servers run the engine too; only the client has GameManager and its ads.
        if (GameManager.instance != null)
        {
            GameManager.instance.adMobManager.CheckShowInterstitialAd();
        }
        pauseTime = commonPause;
        players = new List<Player>();
        foreach (Player player in startPlayers)
        {
            if (player.nickname != null && player.nickname != "")
            {
                players.Add(player);
            }
        }

        discardPile.cards.Clear();
        playPile.cards.Clear();
        trumpPile.cards.Clear();
        attackPile.cards.Clear();
        defPile.cards.Clear();
        defAddress.Clear();
        foreach (Player player in players)
        {
            player.cards.Clear();
        }
        state = State.FirstAtack;
        isFirstBito = true;
        epauletsAtack = false;
        isReshuffle = false;

        // The play pile starts as a copy of the unshuffled deck list. Randomness comes from
        // DealCard picking a random index on every draw.
        playPile.cards = new List<Card>(deck);
        SendOrder(EngineOrder.StartRoundId, 0, 0, new StartRoundOrder(playPile.cards));

        // With isTrumpDiamonds no card is moved to trumpPile, so the deck runs out as soon as
        // playPile is empty.
        if (rules.isTrumpDiamonds)
        {
            trump = "D";
        }
        else
        {
            // When ifTrumpIsSpade is 0, the pick is redrawn until it is not a spade. Any other
            // value keeps a spade, which the check below turns into no trump while the card stays
            // in trumpPile.
            int n = random.Next(playPile.cards.Count);
            if (rules.isSpadesBySpades)
            {
                if (rules.ifTrumpIsSpade == 0)
                {
                    while (playPile.cards[n].suit == "S")
                    {
                        n = random.Next(playPile.cards.Count);
                    }
                }
            }
            Move(playPile, playPile.cards[n], trumpPile, 0);
            trump = trumpPile.cards[0].suit;
            if(rules.isSpadesBySpades)
            {
                if(trump == "S")
                {
                    trump = "";
                }
            }
        }
        SendOrder(EngineOrder.SetTrumpId, 0, 0, new SetTrumpOrder(trump));

        for (int i = 0; i < players.Count; i++)
        {
            MoveCardToPlayer(players[i], Const.N_DEAL_CARDS);
        }
        SendOrder(EngineOrder.CheckReshuffleId, 0, 0, "");

        // First game, or no previous loser: the holder of the lowest trump opens. If nobody holds a
        // trump, cardId stays -1 and a random player opens.
        if (durak == null || durak.nickname == null)
        {
            if (trump != "")
            {
                Card trumpCard = null;
                foreach (Player player in players)
                {
                    foreach (Card card in player.cards)
                    {
                        if (card.suit == trump)
                        {
                            // Const.RANKS runs from the highest rank down, so a higher index is a
                            // lower trump.
                            if (trumpCard == null || Array.IndexOf(Const.RANKS, card.rank) > Array.IndexOf(Const.RANKS, trumpCard.rank))
                            {
                                trumpCard = card;
                                queue = player;
                            }
                        }
                    }
                }
                int cardId = -1;
                if (trumpCard != null)
                {
                    cardId = trumpCard.id;
                }
                else
                {
                    queue = players[random.Next(players.Count)];
                }
                SendOrder(EngineOrder.ShowCardId, 1, 1.5f, new ShowCardOrder(GetSeatNo(queue), cardId));
            }
            else
            {
                queue = players[random.Next(players.Count)];
                SendOrder(EngineOrder.ShowCardId, 1, 1.5f, new ShowCardOrder(GetSeatNo(queue), -1));
            }
        }
        else
        {
            Debug.Log("durak = " + durak.nickname);
            // The defender is always the player after the opener. So with izPodDuraka the loser of
            // the last game is skipped as first defender (except with two players). Otherwise the
            // opener is the player before the loser, so the loser defends first.
            if (rules.izPodDuraka)
            {
                queue = GetNextPlayer(durak);
            }
            else
            {
                queue = GetPreviousPlayer(durak);
            }
            if (trump == "")
            {
                SendOrder(EngineOrder.SetStatusWithoutTrumpsId, 0, 0.5f, null);
            }
        }
        defender = GetNextPlayer(queue);
        firstAttacker = queue;
        NextTurn();
    }

    /// <summary>
    /// Only one reshuffle per game is allowed. The flag is set once the redeal is made, so a second
    /// call, for the old deal or the redealt one, does nothing until the next game's StartNextGame.
    /// </summary>
    public void Reshuffle(int seatNo)
    {
        Debug.Log("Reshuffle, initiator = " + GetPlayer(seatNo).nickname + ", pause: " + pauseTime * 5);
        if (isReshuffle == false)
        {
            SendOrder(EngineOrder.ReshuffleId, 0, pauseTime * 5, new ReshuffleOrder(seatNo));
            // StartNextGame clears isReshuffle, so the flag must be set after it or the redeal
            // would erase it.
            StartNextGame();
            isReshuffle = true;
        }
    }

    /// <summary>
    /// Ends a bout. isBito true discards the table; false gives it all to the defender, whose hand
    /// is itself a Pile. Then hands are refilled, the next opener is chosen, and empty hands drop
    /// out. Finally the game either ends or the next bout starts.
    /// </summary>
    private void NextRound(bool isBito)
    {
        Debug.Log("Next Round, isBito = " + isBito);
        SendOrder(EngineOrder.PauseId, pauseTime, 0, "");


        isFirstBito = false;

        Pile targetPile = isBito ? discardPile : defender;

        while (attackPile.cards.Count > 0)
        {
            Move(attackPile, attackPile.cards[0], targetPile, 0);
        }


        while (defPile.cards.Count > 0)
        {
            Move(defPile, defPile.cards[0], targetPile, 0);
        }
        defAddress.Clear();

        // Взять недостающие карты, если стопка не пустая
        if (IsDeckOver() == false)
        {
            // Draw order starts at firstAttacker and goes round the table without the defender,
            // then adds the defender last.
            List<Player> getQueue = new List<Player>();
            for (int i = players.IndexOf(firstAttacker); i < players.Count; i++)
            {
                if (players[i] != defender)
                {
                    getQueue.Add(players[i]);
                }
            }
            for (int i = 0; i < players.IndexOf(firstAttacker); i++)
            {
                if (players[i] != defender)
                {
                    getQueue.Add(players[i]);
                }
            }
            getQueue.Add(defender);

            // Fills the shortest hands first, one card per pass. For example, with hands of 2 and
            // 4, three cards left and six dealt per hand, the passes give 3, then 4, then 5 and 5.
            // The other branch would give 5 and 4.
            if (rules.equallyEndDistribution)
            {
                for (int n = 0; n < Const.N_DEAL_CARDS; n++)
                {
                    foreach (Player player in getQueue)
                    {
                        if (player.cards.Count == n)
                        {
                            MoveCardToPlayer(player, 1);
                        }
                    }
                }
            }
            else
            {
                foreach (Player player in getQueue)
                {
                    // Each player asks for the gap up to Const.N_DEAL_CARDS. A full hand asks for
                    // zero and gets nothing.
                    MoveCardToPlayer(player, Const.N_DEAL_CARDS - player.cards.Count);
                }
            }
        }

        // After a successful defence the defender opens next. After a take the defender is passed
        // over.
        if (isBito)
        {
            queue = defender;
        }
        else
        {
            queue = GetNextPlayer(defender);
        }

        // Просчитать игроков, которые закончили раунд
        for (int i = players.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt does not skip an entry. queue is moved on before
            // removal, because GetNextPlayer needs it still in players.
            if (players[i].cards.Count == 0)
            {
                // Player has no cards => it's out
                if (players[i] == queue)
                {
                    queue = GetNextPlayer(queue);
                }

                SendOrder(EngineOrder.PlayerFinishedId, 0, 0, new PlayerFinishedOrder(GetSeatNo(players[i])));
                players.RemoveAt(i);
            }
        }

        // If one player is left, that player loses. If none is left, durak is null.
        if (players.Count <= 1)
        {
            if (players.Count == 1)
            {
                durak = players[0];
            }
            else
            {
                durak = null; 
            }
            EndOfRound(false);
            return;
        }
        firstAttacker = queue;
        defender = GetNextPlayer(queue);
        state = State.FirstAtack;
        NextTurn();
    }

    /// <summary>
    /// Wraps from the last player to the first. player must be in players.
    /// </summary>
    public Player GetNextPlayer(Player player)
    {
        int index = players.IndexOf(player);
        if (index == players.Count - 1)
        {
            return players[0];
        }
        else
        {
            return players[index + 1];
        }
    }

    /// <summary>
    /// Wraps from the first player to the last.
    /// </summary>
    public Player GetPreviousPlayer(Player player)
    {
        int index = players.IndexOf(player);
        if (index == 0)
        {
            return players[players.Count - 1];
        }
        else
        {
            return players[index - 1];
        }
    }

    /// <summary>
    /// Draws up to nCards at random from playPile. Once playPile is empty, the card in trumpPile is
    /// given as the last card and drawing stops.
    /// </summary>
    void MoveCardToPlayer(Player player, int nCards)
    {
        if (IsDeckOver() == false)
        {
            for (int i = 0; i < nCards; i++)
            {
                if (playPile.cards.Count == 0)
                {
                    if (trumpPile.cards.Count > 0)
                    {
                        Move(trumpPile, trumpPile.cards[0], player, 0);
                    }
                    break;
                }
                else
                {
                    DealCard(player, Const.PAUSE_FEW_CARD_DRAW);
                }
            }
        }
    }

    void DealCard(Player player, float pause)
    {
        int n = random.Next(playPile.cards.Count);
        Card card = playPile.cards[n];
        Move(playPile, card, player, pause);
    }

    /// <summary>
    /// Reports state, opener and defender under a new message id. isToBeAttacked is true only
    /// outside a first bout under firstTurnNotTransfer, with nothing yet defended, and when the
    /// player after the defender holds more cards than the attack pile, for example 3 against 2.
    /// </summary>
    void NextTurn()
    {
        bool isToBeAttacked; 
		if(!(isFirstBito && rules.firstTurnNotTransfer))
		{
			if(defPile.cards.Count == 0 && GetNextPlayer(defender).cards.Count > attackPile.cards.Count)
			{
				isToBeAttacked = true;
			}
			else
			{
				isToBeAttacked = false;
			}
		}
		else
		{
			isToBeAttacked = false;
		}
        SendOrder(EngineOrder.ChangeStateId, 0, 0, new ChangeStateOrder(true, state, GetSeatNo(queue), GetSeatNo(defender), isToBeAttacked, GetNextBrokerMsgId()));
    }

    /// <summary>
    /// Linear search by id. Logs and returns null when the card is not in the hand.
    /// </summary>
    public Card GetCard(Player player, int cardId)
    {
        foreach (Card card in player.cards)
        {
            if (card.id == cardId)
            {
                return card;
            }
        }
        Debug.Log("cardId " + cardId + " not found in " + player.nickname);
        return null;
    }

    /// <summary>
    /// CreateDeck gives each card an id equal to its deck index, but this lookup still scans the
    /// whole list.
    /// </summary>
    public Card GetCard(int cardId)
    {
        foreach (Card card in deck)
        {
            if (card.id == cardId)
            {
                return card;
            }
        }
        Debug.Log("GetCard " + cardId + " not found");
        return null;
    }

    ///////////////////////////
    /// GameTurn Functions


    public void GameTurnAtack(int cardId, int brokerMsgId)
    {
        // Stale or repeated calls whose id differs from the one sent by the last NextTurn are
        // dropped.
        if (expectedMsgId != brokerMsgId)
        {
            return;
        }
        Card card = GetCard(cardId);
        Debug.Log(queue.nickname + " atack with " + card.index);
        lastAttacker = queue;
        Move(queue, card, attackPile, 0);
        // In a two-player endgame, an attack card of the epaulets rank also pulls down the
        // attacker's last card if that card has the same rank. epauletsAtack is then reported when
        // the round ends.
        if (card.rank == epaulets && players.Count == 2 && IsDeckOver() && queue.cards.Count == 1 && queue.cards[0].rank == epaulets)
        {
            Debug.Log("Погоны!");
            Move(queue, queue.cards[0], attackPile, 0);
            epauletsAtack = true;
        }

        // Закончить игру если у соперников больше нет карт, а у зашитника карт в руке много
        if (CheckEndGame())
        {
            Debug.Log("Закончить игру если у соперников больше нет карт, а у зашитника карт в руке много");
            return;
        }

        // Игрок сделал ход последней картой и в колоде больше нет карт
        if (queue.cards.Count == 0 && IsDeckOver())
        {
            Debug.Log("Игрок сделал ход последней картой и в колоде больше нет карт");
            // The leaving attacker is kept in _queue so its seat can be reported after the turn
            // has moved on.
            Player _queue = queue;
            MoveTurnToNextPlayer();
            lastAttacker = queue;

            SendOrder(EngineOrder.PlayerFinishedId, 0, 0, new PlayerFinishedOrder(GetSeatNo(_queue)));
            if (state != State.Fatality)
            {
                state = State.Defence;
            }
            else
            {
                // If the Fatality starter is leaving, the marker moves to the new attacker so a
                // full circle of passes can still end Fatality.
                if (_queue == lastFatalityPlayer)
                {
                    lastFatalityPlayer = queue;
                }
            }
            players.Remove(_queue);


            // Выход игрока, с использованием фаталити
            if (players.Count == 1 && state == State.Fatality)
            {
                // Only the defender is left with cards, so the defender loses.
                durak = defender;
                EndOfRound(false);
                return;
            }
        }

        // Under isTransfer the attacker may keep adding while the attack pile is smaller than the
        // defender's hand, for example 2 laid against 4 held.
        if (rules.isTransfer && (state == State.FirstAtack || state == State.SecondAtack))
        {
            if (attackPile.cards.Count < defender.cards.Count)
            {

                Debug.Log("Переводной: можно положить еще карты");
                state = State.SecondAtack;
                NextTurn();
                return;
            }
        }
        // Uncovered cards (attack minus defence) must stay below the defender's hand size. Under
        // maxAtackSix the table is also capped at Const.N_DEAL_CARDS.
        if (rules.noAtackIfPlayerTake && (state == State.FirstAtack || state == State.NextAtack || state == State.SecondAtack))
        {
            if(attackPile.cards.Count - defPile.cards.Count < defender.cards.Count)
            {
                if(rules.maxAtackSix == false || attackPile.cards.Count < Const.N_DEAL_CARDS)
                { 
                    Debug.Log("noAtackIfPlayerTake: можно положить еще карты");
                    state = State.SecondAtack;
                    NextTurn();
                    return;
                }
            }
        }
        // Outside Fatality the defender answers next.
        if (state != State.Fatality)
        {
            Debug.Log("Конец хода атаки");
            state = State.Defence;
        }
        // передать ход фаталольщиком, если все подкинули карт, которые он хочет
        else if (rules.maxAtackSix && attackPile.cards.Count == Const.N_DEAL_CARDS || attackPile.cards.Count == defPile.cards.Count + defender.cards.Count ||
            isFirstBito && rules.firstDefendFiveCards && attackPile.cards.Count == nFirstDefCards)
        {
            // Because && binds tighter than ||, any one limit ends Fatality: the six-card cap, as
            // many cards as the defender holds plus has played, or nFirstDefCards in a first bout.
            // The defender then takes the table.
            Debug.Log("Нельзя больше подкидывать в Fatality");
            SendOrder(EngineOrder.PauseId, pauseTime, 0, ""); // waiting for new screen
            NextRound(false);
            Debug.Log("Нельзя больше подкидывать в Fatality - 2");
            return;
        }
        else
        {
            Debug.Log("Nothing!!!");
        }
        // Any other Fatality attack keeps the state and passes the turn on for more cards.
        NextTurn();
    }

    /// <summary>
    /// The defender adds a card and so becomes the attacker, and the next player defends.
    /// SecondAtack is set only if the new defender holds more cards than the pile; otherwise state
    /// is left unchanged. CheckEndGame then runs with the transferring player as queue.
    /// </summary>
    public void GameTurnTransfer(int cardId, int brokerMsgId)
    {
        if (expectedMsgId != brokerMsgId)
        {
            return;
        }
        Card card = GetCard(cardId);
        Debug.Log(defender.nickname + " tranfer with " + card.index);
        Move(defender, card, attackPile, 0);
        lastAttacker = defender;
        queue = defender;
        defender = GetNextPlayer(queue);
        if (defender.cards.Count > attackPile.cards.Count)
        {
            state = State.SecondAtack;
        }
        if (CheckEndGame())
        {
            return;
        }
        NextTurn();
    }

    /// <summary>
    /// Moves the card directly rather than through Move, so a DefenceOrder carrying the address is
    /// sent instead of a MoveOrder.
    /// </summary>
    public void Defence(int cardId, int address, int brokerMsgId)
    {
        if (expectedMsgId != brokerMsgId)
        {
            return;
        }
        Card card = GetCard(cardId);
        Debug.Log(defender.nickname + " defend with " + card.index);
        defender.cards.Remove(card);
        defPile.cards.Add(card);
        defAddress.Add(address);
        SendOrder(EngineOrder.DefenceId, 0, 0, new DefenceOrder(defender.id, card.id, address));
        // If a limit is reached or the defender's hand is empty, nothing more can be added and
        // only confirmation remains. As in GameTurnAtack, each clause alone is enough.
        if (rules.maxAtackSix && defPile.cards.Count == Const.N_DEAL_CARDS || defender.cards.Count == 0 || 
            isFirstBito && rules.firstDefendFiveCards && defPile.cards.Count == nFirstDefCards)
        {
            Debug.Log("Defence 1, defender.cards.Count = " + defender.cards.Count);
            state = State.ConfirmDefence; 
        }
        else if (attackPile.cards.Count == defPile.cards.Count)
        {
            Debug.Log("Defence 2");
            state = State.NextAtack; // может положить карты, если он еще держит у себя зашищающие карты  
            // An attacker with no cards cannot add any, so the bout is passed at once under the
            // current id.
            if (queue.cards.Count == 0)
            {
                Debug.Log("Defence 3");
                GameTurnBito(expectedMsgId);
                return;
            }
        }
        NextTurn();
    }

    public void ConfirmDefence()
    {
        NextRound(true);
    }

    /// <summary>
    /// True once both the hidden stock and the trump card are gone.
    /// </summary>
    public bool IsDeckOver()
    {
        if (trumpPile.cards.Count == 0 && playPile.cards.Count == 0)
        {
            return true;
        }
        return false;
    }

    // Закончить игру если у соперников больше нет карт, а у зашитника карт в руке много
    bool CheckEndGame()
    {
        // Applies in a two-player game when the attacker's hand is empty. If the defender's cards,
        // held plus played, outnumber the attack, the defender cannot clear them and loses now.
        // For example, a hand of 2 plus 1 defended is 3, which beats an attack of 2.
        if (queue.cards.Count == 0 && players.Count == 2 && defender.cards.Count + defPile.cards.Count > attackPile.cards.Count)
        {
            durak = defender;
            EndOfRound(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handles a pass. In SecondAtack it ends the adding phase, and in ConfirmDefence it closes the
    /// bout as a discard. Otherwise the turn goes to the next attacker: reaching lastFatalityPlayer
    /// ends Fatality with a take, and reaching lastAttacker asks the defender to confirm.
    /// </summary>
    public void GameTurnBito(int brokerMsgId)
    {
        if (expectedMsgId != brokerMsgId)
        {
            return;
        }
        Debug.Log("GameTurn ButtonPlay, state = " + state);
        if (state == State.SecondAtack)
        {
            state = State.Defence;
            NextTurn();
        }
        else if (state == State.ConfirmDefence)
        {
            ConfirmDefence();
        }
        else
        {
            if (state == State.Fatality)
            {
                Debug.Log("GameTurn ButtonPlay - Bito, lastFatalityPlayer = " + lastFatalityPlayer.nickname + ", queue = " + queue.nickname);
            }
            MoveTurnToNextPlayer();
            if (state == State.Fatality && lastFatalityPlayer == queue)
            {
                NextRound(false);
            }
            else if (lastAttacker == queue)
            {
                state = State.ConfirmDefence;
                NextTurn();
            }
            else
            {
                NextTurn();
            }
        }
    }

    /// <summary>
    /// With noAtackIfPlayerTake, or when no further card could be added, the defender takes at
    /// once. Otherwise Fatality starts, and the current attacker is marked so passes can circle
    /// back to them.
    /// </summary>
    public void GameTurnTake(int brokerMsgId)
    {
        if (expectedMsgId != brokerMsgId)
        {
            return;
        }
        //If atack pile size == defenders deck size we do +1 action to automatically finish the turn
        //Or If player won't be able to atack in principle
        if (rules.noAtackIfPlayerTake || rules.maxAtackSix && attackPile.cards.Count == Const.N_DEAL_CARDS || attackPile.cards.Count == defender.cards.Count + defPile.cards.Count ||
            isFirstBito && rules.firstDefendFiveCards && attackPile.cards.Count == nFirstDefCards)
        {
            // raund is over
            NextRound(false);
            return;
        }
        else
        {
            state = State.Fatality;
            lastFatalityPlayer = queue;
            NextTurn();
        }

    }

    /// <summary>
    /// Skips the defender. With attackOnlyNeighbors at four players it also skips the seat two
    /// places from the defender. For example, with the defender at index 1, moving on from index 2
    /// lands on 3, which is skipped, so the turn goes to 0.
    /// </summary>
    void MoveTurnToNextPlayer()
    {
        queue = GetNextPlayer(queue);
        if (queue == defender || (rules.attackOnlyNeighbors && players.Count == 4 
            && Math.Abs(players.IndexOf(queue) - players.IndexOf(defender)) == 2))
        {
            queue = GetNextPlayer(queue);
        }
    }

    /// <summary>
    /// Shortens pauses for the rest of this game. StartNextGame restores commonPause.
    /// </summary>
    public void FinishGame()
    {
        pauseTime = quikPause;
    }

    ////////////////////////
    //End of remote functions

    ////////////////////////
    //Local functions

    /// <summary>
    /// Plays a timed-out turn: the defender takes or confirms, an empty table gets the attacker's
    /// first card, anything else passes.
    /// </summary>
    public void PlayerTimeout()
    {
        // These calls pass expectedMsgId, so they always clear the id check.
        if (state == State.Defence)
        {
            GameTurnTake(expectedMsgId);
        }
        else if (state == State.FirstAtack && attackPile.cards.Count == 0)
        {
            // Plays the first card in the attacker's hand.
            GameTurnAtack(queue.cards[0].id, expectedMsgId);
        }
        else
        {
            GameTurnBito(expectedMsgId);
        }
    }

    public void RemovePlayerByTimeout()
    {
        isRemoveLastPlayer = true;
        PlayerTimeout();
    }

    /// <summary>
    /// isLastOppLeaveGame selects which end state is reported. The loser's seat is sent as -1 when
    /// durak is null.
    /// </summary>
    public void EndOfRound(bool isLastOppLeaveGame)
    {
        if (isLastOppLeaveGame)
        {
            state = State.EndOfGameOppLeave;
        }
        else
        {
            state = State.EndOfGame;
        }
        SendOrder(EngineOrder.EndRoundId, pauseTime, 0, new EndRoundOrder(state, GetSeatNo(durak), epauletsAtack)); // waiting for new screen
    }

    ////////////////////////
    //End of Local functions

    void Move(Pile sourcePile, Card card, Pile targetPile, float pause)
    {
        // Card transfers during play, apart from Defence, go through here so the receiver gets a
        // MoveOrder with both pile ids.
        sourcePile.cards.Remove(card);
        targetPile.cards.Add(card);
        SendOrder(EngineOrder.MoveId, 0, pause, new MoveOrder(sourcePile.id, card.id, targetPile.id));
    }

    /// <summary>
    /// Increments before returning, so the first id issued is 1.
    /// </summary>
    int GetNextBrokerMsgId()
    {
        expectedMsgId++;
        return expectedMsgId;
    }

    /// <summary>
    /// deckSise 0 or 2 gives the 36-card setting and any other value gives 52. A value of 2 or more
    /// adds every card twice, each copy with its own id.
    /// </summary>
    void CreateDeck()
    {        
        deck = new List<Card>();
        int cardMax;
        if (rules.deckSise == 0 || rules.deckSise == 2)
        {
            cardMax = 36;
        }
        else
        {
            cardMax = 52;
        }
        bool isDuble = false;
        if (rules.deckSise >= 2)
        {
            isDuble = true;
        }
        // Takes cardMax / 4 ranks from the start of Const.RANKS: 9 ranks for 36 and 13 for 52.
        for (int i = 0; i < cardMax / 4; i++)
        {
            foreach (string suit in Const.SUITS)
            {
                deck.Add(CreateCard(deck.Count, i, suit));
                if (isDuble)
                {
                    deck.Add(CreateCard(deck.Count, i, suit));
                }
            }
        }
    }

    Card CreateCard(int id, int rankNo, string suit)
    {
        Card card = new Card();
        string rank = Const.RANKS[rankNo];
        card.Set(id, rank, suit);
        return card;
    }

    /// <summary>
    /// The id of the last ChangeStateOrder. The turn handlers compare incoming ids against it.
    /// </summary>
    int expectedMsgId = 0;
    /// <summary>
    /// Stores rules, the piles, defAddress and startPlayers as live references, not copies. Players
    /// are stored as seat numbers through GetSeatNo, with -1 meaning none.
    /// </summary>
    public Snapshot GetSnapshot()
    {
        Snapshot snapshot = new Snapshot();
        snapshot.rules = rules;
        snapshot.discardPile = discardPile;
        snapshot.playPile = playPile;
        snapshot.trumpPile = trumpPile;
        snapshot.attackPile = attackPile;
        snapshot.defPile = defPile;
        snapshot.defAddress = defAddress;
        snapshot.queueSeatNo = GetSeatNo(queue);
        snapshot.defenderSeatNo = GetSeatNo(defender);
        snapshot.state = state;
        snapshot.lastFatalityPlayerSeatNo = GetSeatNo(lastFatalityPlayer);
        snapshot.lastAttackerSeatNo = GetSeatNo(lastAttacker);
        snapshot.firstAttackerSeatNo = GetSeatNo(firstAttacker);
        snapshot.isFirstBito = isFirstBito;
        snapshot.trump = trump;
        snapshot.epaulets = epaulets;
        snapshot.epauletsAtack = epauletsAtack;
        snapshot.startPlayers = startPlayers;
        List<int> playersid = new List<int>();
        foreach (Player player in players)
        {
            playersid.Add(GetSeatNo(player));
        }
        snapshot.playersSeatNo = playersid;
        snapshot.durakSeatNo = GetSeatNo(durak);
        snapshot.isReshuffle = isReshuffle;

        return snapshot;
    }
}

/// <summary>
/// Defence and ConfirmDefence both count as the defender's turn.
/// </summary>
public class GameState
{
    public static bool isDefence(State state)
    {
        if (state == State.Defence || state == State.ConfirmDefence)
        {
            return true;
        }
        return false;
    }
}
