/*
 * Plays attack and defence turns for the card hand on the same GameObject and answers through
 * boardBroker. The broker starts a turn with GiveAtackTurn or GiveDefenceTurn. Each starts a
 * coroutine that waits the broker's pause, reads table and engine state, and replies with exactly
 * one of attack, defence, transfer, take or bito, tagged with the stored message id. Attack
 * choices use rule checks on easy difficulty or crowded tables, and otherwise a recursive search
 * over one-on-one exchanges that scores outcomes. Helpers share scratch state in sameRankCards and
 * bestCard/bestCost, so each reader must run right after the call that fills it, and Set must run
 * before any turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bot : MonoBehaviour, IPlayerControl
{
    private Table table;
    private Player player;
    private GameEngine gameEngine;
    private AtackSet atackSet;
    private DefSet defSet;
    private Rules rules;
    /// <summary>
    /// Set at the start of each Attack from table.defender; the attack heuristics compare rank
    /// counts against its card count.
    /// </summary>
    private Hand defender;
    /// <summary>
    /// Chosen by ResetStyle. 0 makes the bot more willing to spend trumps when defending and
    /// attacking, and 1 removes one of the defence conditions that let a trump be used.
    /// </summary>
    private int style;
    /// <summary>
    /// Output of the recursive attack search: the first card of the best-scoring line.
    /// GetBestCardForAtack clears it before each search and reads it afterwards.
    /// </summary>
    private Card bestCard;
    /// <summary>
    /// Score of bestCard. The root search call resets it to -1000, and a line replaces the current
    /// best only with a strictly higher score, so on a tie the line explored first stays.
    /// </summary>
    private int bestCost;
    /// <summary>
    /// Scratch map of rank to number of cards of that rank. UpdateSameRank clears and refills it
    /// for whatever list it is given, so every read depends on the most recent call.
    /// </summary>
    private Dictionary<string, int> sameRankCards = new Dictionary<string, int>();

    private int difficult = 1;

    private bool isInitialized = false;
    private BoardBroker boardBroker;
    private Hand hand;
    /// <summary>
    /// Id of the broker message that started the current turn; every boardBroker reply passes it
    /// back.
    /// </summary>
    private int brokerMsgId;

    /// <summary>
    /// Caches the shared table, broker and engine from GameManager.instance, and the Hand component
    /// that must sit on this GameObject. It must be called before any turn, because every turn
    /// method dereferences these fields.
    /// </summary>
    public void Set()
    {
        table = GameManager.instance.table;
        boardBroker = GameManager.instance.boardBroker;
        gameEngine = GameManager.instance.gameEngine;
        hand = GetComponent<Hand>();
        atackSet = table.atackSet;
        defSet = table.defSet;
        rules = table.rules;
        ResetStyle();
        isInitialized = false;
    }

    // ----------------------------------------------------------
    // -------- Initialize  States ----------------------
    // ----------------------------------------------------------

    private void Initialize()
    {
        player = GetPlayer();
    }

    /// <summary>
    /// Turns the hand into a seat through the table, then the seat into the engine's Player. That
    /// Player's cards list is the card model that all decision code reads.
    /// </summary>
    private Player GetPlayer()
    {
        int seat = table.GetSeat(hand);
        return gameEngine.GetPlayer(seat);
    }

    // ----------------------------------------------------------
    // -------- GiveTurn ----------------------
    // ----------------------------------------------------------

    public void GiveAtackTurn(int _brokerMsgId)
    {
        // Re-resolves the Player for this hand's seat before the turn is played.
        if (!isInitialized)
        {
            Initialize();
        }

        brokerMsgId = _brokerMsgId;
        // The decision runs as a coroutine so that the broker's pause can pass before the reply is
        // sent.
        StartCoroutine(Attack());
    }

    public void GiveDefenceTurn(int _brokerMsgId)
    {
        if (!isInitialized)
        {
            Initialize();
        }

        brokerMsgId = _brokerMsgId;

        // In ConfirmDefence state the bot answers bito at once, with no pause and no card choice.
        if (table.state == State.ConfirmDefence)
        {
            boardBroker.BitoTurn(brokerMsgId);
        }
        else
        {
            StartCoroutine(Defence());
        }


    }

    private void ResetStyle()
    {
        // Random.Range with int arguments excludes the upper bound, so style is 0, 1 or 2.
        style = Random.Range(0, 3);  // 0 - crazy, 1 - middle, 2 - conservative
    }

    // ----------------------------------------------------------
    // -------- AI Defence ----------------------
    // ----------------------------------------------------------

    public IEnumerator Defence()
    {
        Debug.Log("Bot " + hand.nickname + " Defence Turn");
        yield return new WaitForSeconds(boardBroker.PauseTime());

        // Defence cards pair with attack cards by position, so the attack card at index defSet
        // count is the first one not yet covered.
        Card atackCard = atackSet.cardControls[defSet.cardControls.Count].card;

        List<Card> tempCards = new List<Card>();

        // Computed before the transfer check because the transfer decision also depends on whether
        // the bot could defend at all.
        Card defenceCard = GetCardForDefend();

        // Transfer candidates are hand cards of the same rank as the uncovered attack card. They
        // are collected only when the rules allow transfers and the table currently permits one.
        if (rules.isTransfer && table.isTransferAvailable)
        {
            for (int i = 0; i < hand.cardControls.Count; i++)
            {
                if (hand.cardControls[i].card.rank == atackCard.rank)
                {
                    tempCards.Add(hand.cardControls[i].card);
                }
            }
        }

        // ----------------------------------------------------------
        // -------- Transfer ----------------------
        // ----------------------------------------------------------
        if (tempCards.Count > 0)
        {
            // A transfer goes ahead if the deck still has cards, if the bot cannot beat every
            // uncovered attack card, or if the attack pile size differs from the bot's hand size.
            if (!table.IsDeckOver() || defenceCard == null || atackSet.cardControls.Count != hand.cardControls.Count)
            {
                // Declines the transfer only when the first candidate is the trump ace and the bot
                // holds more than two cards; in that case the code falls through to normal
                // defence.
                if (!(tempCards[0].rank == "A" && tempCards[0].suit == table.trump && hand.cardControls.Count > 2))
                {
                    // The lowest candidate is passed on, so the higher cards of that rank stay in
                    // hand.
                    boardBroker.TransferTurn(GetLowestCard(tempCards), brokerMsgId);
                    yield break;
                }
            }
        }


        // ----------------------------------------------------------
        // -------- Defence  ----------------------
        // ----------------------------------------------------------
        if (defenceCard != null)
        {
            // A non-trump defence card is always played, and so is any card when style is 0. A
            // trump is played only if the play pile has fewer than 5 cards, or, outside style 1,
            // its rank index in Const.RANKS is at least 5, or the attack holds two or more cards
            // and the rank index is at least 2.
            if (defenceCard.suit != table.trump || style == 0 || (table.playPile.cardControls.Count < 5 || (style != 1 && System.Array.IndexOf(Const.RANKS, defenceCard.rank) >= 5) || (table.atackSet.cardControls.Count >= 2 && System.Array.IndexOf(Const.RANKS, defenceCard.rank) >= 2)))
            {
                // The current defSet count is the slot index, which matches the attack card chosen
                // above.
                boardBroker.DefenceTurn(defenceCard, table.defSet.cardControls.Count, brokerMsgId);
                yield break;
            }
        }
        // Reached when there is no card that can defend, or when the trump was judged too valuable
        // to spend; the bot takes the cards.
        boardBroker.TakeTurn(brokerMsgId);
    }

    /// <summary>
    /// Simulates covering every uncovered attack card in order from a working copy of the bot's
    /// cards. Each chosen cover is removed, so one card is never used twice. It returns null if any
    /// attack card cannot be beaten, and otherwise returns the cover for the first uncovered card.
    /// It assumes at least one attack card is uncovered.
    /// </summary>
    private Card GetCardForDefend()
    {
        Card atackCard = atackSet.cardControls[defSet.cardControls.Count].card;
        List<Card> tempCards = new List<Card>();
        List<Card> resultCards = new List<Card>();
        List<Card> playerCards = new List<Card>(player.cards);

        // Starts at defSet count because the attack cards before that index are already covered.
        for (int j = defSet.cardControls.Count; j < atackSet.cardControls.Count; j++)
        {
            atackCard = atackSet.cardControls[j].card;
            tempCards.Clear();

            for (int i = 0; i < playerCards.Count; i++)
            {
                if (table.isCardHigher(atackCard, playerCards[i]))
                {
                    tempCards.Add(playerCards[i]);
                }
            }

            if (tempCards.Count > 0)
            {
                Card test = GetBestDefenceCard(tempCards);
                resultCards.Add(test);
                // Removing the chosen card from the copy means a later attack card must be beaten
                // by a different card.
                playerCards.Remove(test);
            }
            else
            {
                return null;
            }
        }

        return resultCards[0];
    }

    /// <summary>
    /// Picks which of several beating cards to use. On difficulty 0, or once the play pile has any
    /// cards, it is simply the lowest card. Otherwise each card gets a risk score, and the lowest
    /// card among those with the smallest score is returned.
    /// </summary>
    private Card GetBestDefenceCard(List<Card> cards)
    {
        if (PlayerPrefs.GetInt(Key.difficulty) == 0 || table.playPile.cardControls.Count > 0)
        {
            return GetLowestCard(cards);
        }
        Debug.Log("GetBestDefenceCard complicated");
        if (cards.Count == 0) return null;
        if (cards.Count == 1) return cards[0];

        List<int> values = new List<int>();
        for (int i = 0; i < cards.Count; i++)
        {
            values.Add(0);
            // A rank already on the table scores 0. Otherwise a trump adds 3, and each opponent
            // card of the same rank adds 1. For example, with a non-trump 9 whose rank is not on
            // the table while opponents hold two 9s, the score is 2. A trump jack with no matches
            // scores 3, and a card whose rank is already on the table scores 0 and is chosen.
            if (GetCardWithRank(table.atackSet.cardControls, cards[i].rank) == null && GetCardWithRank(table.defSet.cardControls, cards[i].rank) == null)
            {
                List<Card> tempCards = new List<Card>(cards);
                tempCards.RemoveAt(i);

                if (cards[i].suit == table.trump)
                {
                    values[i] += 3;
                }

                // Reads every other player's actual cards from the engine, not only the cards
                // visible on the table.
                foreach (Player enemy in gameEngine.players)
                {
                    if (enemy != player)
                    {
                        foreach (Card card in enemy.cards)
                        {
                            if (card.rank == cards[i].rank)
                            {
                                values[i] += 1;
                            }
                        }
                    }
                }
            }
        }

        int minValue = values[0];
        for (int i = 1; i < values.Count; i++)
        {
            if (values[i] < minValue)
            {
                minValue = values[i];
            }
        }

        List<Card> suitableCards = new List<Card>();
        for (int i = 0; i < values.Count; i++)
        {
            if (values[i] == minValue)
            {
                suitableCards.Add(cards[i]);
            }
        }

        // Ties are broken by GetLowestCard, so trumps are kept back when possible.
        return GetLowestCard(suitableCards);
    } 

    private void SelectBestDefCard(List<Card> botCards, List<Card> enemyCards, List<Card> atackCards, List<Card> defCards, int previousValue, Card firstCard, int iteration)
    {
        List<Card> matchCards = new List<Card>();
        int i;
        for (i = 0; i < botCards.Count; i++)
        {
            if (table.isCardHigher(atackCards[atackCards.Count - 1], botCards[i]))
            {
                matchCards.Add(botCards[i]);
            }
        }
        if (matchCards.Count == 0)
        {
            return;
        }

        List<int> values = new List<int>();

        if (iteration == 0)
        {
            bestCost = -1000;
        }

        for (int j = 0; j < matchCards.Count; j++)
        {
            if (iteration == 0)
            {
                firstCard = matchCards[j];
            }
            List<Card> clonBotCards = new List<Card>(botCards);
            List<Card> clonEnemyCards = new List<Card>(enemyCards);
            List<Card> clonAtackCards = new List<Card>(atackCards);
            List<Card> clonDefCards = new List<Card>(defCards);

            values.Add(previousValue);

            int rankCost = System.Array.IndexOf(Const.RANKS, matchCards[j].rank) + 1;

            if (matchCards[j].suit != gameEngine.trump)
            {
                values[j] += rankCost;
            }
            else
            {
                values[j] += rankCost - 10;
            }

            clonDefCards.Add(matchCards[j]);
            clonBotCards.Remove(matchCards[j]);

            if (clonBotCards.Count == 0)
            {
                values[j] += 1000;
                SetBestAtackCard(firstCard, values[j]);
                return;
            }

            if (GetBestCardForAtack(clonEnemyCards, clonAtackCards, clonDefCards, false, false) == null)
            {
                values[j] += 100;
                UpdateSameRank(clonBotCards);

                if (clonBotCards.Count == 1 || sameRankCards.Count == 1)
                {
                    values[j] += 500;
                }

                if (LeftNoTrumps(clonBotCards))
                {
                    values[j] -= 100;
                }
            }

            Card defCard = GetCardForDefend(matchCards[j], enemyCards);

            if (defCard == null)
            {
                if (clonBotCards.Count == 0)
                {
                    values[j] += 1000;
                }
                else if (clonBotCards.Count == 1)
                {
                    values[j] += 500;
                }
                else
                {
                    if (clonAtackCards.Count > 1 && matchCards[j].suit == table.trump && LeftNoTrumps(clonBotCards))
                    {
                        return;
                    }
                    if (iteration != 0 || firstCard.suit != table.trump || clonBotCards.Count < 2)
                    {
                        values[j] += 100;
                    }
                }

                if (clonAtackCards.Count > 1 && matchCards[j].suit == table.trump)
                {
                    if (matchCards[j].rank == "A" || matchCards[j].rank == "K")
                    {
                        if (GetSameRankCardsCount(clonBotCards) > 1)
                        {
                            Debug.Log("ОТдаем козарного короля или туза");
                            values[j] -= 100;
                        }
                    }
                }

                if (values[j] > bestCost)
                {
                    Debug.Log("defCard == null");
                    SetBestAtackCard(firstCard, values[j]);
                }
            }
            else
            {
                clonDefCards.Add(defCard);
                clonEnemyCards.Remove(defCard);

                if (defCard.suit == gameEngine.trump)
                {
                    values[j] += 3;
                }

                if (clonEnemyCards.Count == 0)
                {
                    if (clonBotCards.Count > 0)
                    {
                        values[j] -= 500;
                    }
                    else
                    {
                        values[j] += 100;
                    }

                    if (values[j] > bestCost)
                    {
                        SetBestAtackCard(firstCard, values[j]);
                    }
                }
                else
                {
                    SelectBestAtackCard(clonBotCards, clonEnemyCards, clonAtackCards, clonDefCards, values[j], firstCard, iteration + 1);
                }
            }
        }
    }

    // ----------------------------------------------------------
    // -------- AI Attack  ----------------------
    // ----------------------------------------------------------

    public IEnumerator Attack()
    {
        Debug.Log("Bot " + hand.nickname + " Atack Turn");
        // Captured before the pause so the heuristics below use one consistent defender.
        defender = table.defender;

        // In SecondAtack the bot replies at once, without a pause.
        if (table.state != State.SecondAtack)
        {
            yield return new WaitForSeconds(boardBroker.PauseTime());
        }

        if (table.state == State.SecondAtack && rules.isTransfer)
        {
            // With transfer rules, the bot declines to throw in more cards if there are fewer than
            // 4 players and the deck still has cards. It also declines unless it holds exactly one
            // card, or holds at most 3 with 2 players, at most 4 with 3 players, or any number
            // with 4 players.
            if ((gameEngine.players.Count < 4 && !gameEngine.IsDeckOver()) || (hand.cardControls.Count != 1 && (hand.cardControls.Count > 3 || gameEngine.players.Count != 2) && (hand.cardControls.Count > 4 || gameEngine.players.Count != 3) && gameEngine.players.Count != 4))
            {
                boardBroker.BitoTurn(brokerMsgId);
                yield break;
            }
        }

        // isFirstAtack is true only in FirstAtack state, and isNoFatalityState is false only in
        // Fatality.
        Card atackCard = GetBestCardForAtack(player.cards, gameEngine.attackPile.cards, gameEngine.defPile.cards, table.state == State.FirstAtack, table.state != State.Fatality);

        if (atackCard != null)
        {
            // A null card from the chooser means the bot has nothing it wants to play, so it
            // passes with bito.
            boardBroker.AttackTurn(atackCard, brokerMsgId);
        }
        else
        {
            boardBroker.BitoTurn(brokerMsgId);
        }
    }

    //Выбор карты для отдачи хода Атакующему, и также выбор лучшей карты для подкидывания при Иде к Отбою;
    private Card GetBestCardForAtack(List<Card> cards, List<Card> atackCards, List<Card> defCards, bool isFirstAtack, bool isNoFatalityState)
    {
        // Fills sameRankCards with the counts of the candidate cards; the one-on-one endgame
        // checks and the LOW branch below read these counts. The checks run in order: endgame
        // finishing moves, then an opening pair, then either the rule-based LOW choice or the
        // MEDIUM search. The first check that produces a card returns it.
        UpdateSameRank(cards);
        List<Card> matchCards = GetMatchCards(cards, atackCards, defCards);

        //-----------РАЗГРОМ 1х1 !--------------
        if (gameEngine.players.Count == 2 && gameEngine.IsDeckOver())
        {
            // Only an opening move in the one-on-one endgame tries a run of top trumps, then top
            // spades when the spades rule is on.
            if (isFirstAtack)
            {
                Card rowCard = GetRowCard(table.trump);
                if (rowCard == null && rules.isSpadesBySpades)
                {
                    rowCard = GetRowCard("S");
                }

                if (rowCard != null)
                {
                    return rowCard;
                }
            }

            bool isMatch = false;
            for (int i = 0; i < matchCards.Count; i++)
            {
                if (matchCards[i].rank == "A")
                {
                    isMatch = true;
                    break;
                }
            }

            // Applies when the bot holds aces, the move is an opening or an ace already fits the
            // table, and the bot has at most two distinct ranks. Aces are thrown if the opponent
            // cannot run out of cards first: there are no more aces than the defender's cards, or,
            // when only aces remain, at most two more.
            if (sameRankCards.ContainsKey("A") && (isFirstAtack || isMatch) && sameRankCards.Count <= 2)
            {
                Card aceCard = null; //карта которую лучше бы отдать

                if ((sameRankCards["A"] <= defender.cardControls.Count) || (sameRankCards.Count == 1 && sameRankCards["A"] <= defender.cardControls.Count + 2))
                {
                    // Keeps the last trump or spade ace found in player.cards. A non-trump,
                    // non-spade ace is never returned here.
                    for (int i = 0; i < player.cards.Count; i++)
                    {
                        if (player.cards[i].rank == "A")
                        {
                            if ((player.cards[i].suit == table.trump) || (rules.isSpadesBySpades && player.cards[i].suit == "S"))
                            {
                                aceCard = player.cards[i];
                            }
                        }
                    }
                }

                if (aceCard != null)
                {
                    return aceCard;
                }
            }
        }



        //-----------АТАКУЕМ ДВОЙКОЙ------------

        if (isFirstAtack && !gameEngine.IsDeckOver())
        {
            // On an opening with cards left in the deck, a pair of low cards is led so that the
            // second card can be thrown in later.
            string[] ranks = new string[] { "6", "7", "8", "9" }; //от младших к старшим(они реже)

            Card coupleCard = null;

            for (int i = 0; i < ranks.Length; i++)
            {
                string rank = ranks[i];

                // For a rank held two or more times, coupleCard ends as the last non-trump card of
                // that rank. With three or more copies, or with no trump among them, the loop
                // stops and keeps that card; otherwise it is dropped and the next rank is tried.
                if (sameRankCards.ContainsKey(rank) && sameRankCards[rank] >= 2)
                {
                    bool haveTrump = false;                    

                    foreach (Card card in player.cards)
                    {
                        if (card.rank == rank) 
                        {
                            if (card.suit == table.trump)
                            {
                                haveTrump = true;                                
                            }
                            else
                            {
                                coupleCard = card;
                            }
                        }
                    }

                    if (sameRankCards[rank] >= 3 || !haveTrump)
                    {
                        //Если сразу несколько карт одного ранга или есть только одна не трефного цвета - отдаем ее
                        break;
                    }
                    else
                    {
                        coupleCard = null; // иначе - пытаемся не отдавать козырь
                    }
                }
            }

            if (coupleCard != null)
            {
                Debug.Log("Atack by Couple = " + coupleCard.index);
                return coupleCard;
            }
        }


        // -----------LOW---------------
        if (PlayerPrefs.GetInt(Key.difficulty) == 0 || gameEngine.playPile.cards.Count > 0 || gameEngine.players.Count > 2 || table.state == State.Fatality)
        {
            // Reached on difficulty 0, once the play pile has cards, with more than two players,
            // or in Fatality. The lowest fitting card is proposed and then has to pass the
            // conditions below.
            Card atackCard = GetLowestCard(matchCards);

            if (atackCard != null)
            {
                Debug.Log("Try atackCard = " + atackCard.index + ", style = " + style);
            }

            if (atackCard != null)
            {
                //В случае если битка - готовы выбросить любую карту.

                if (isFirstAtack || (atackCard.suit != table.trump && !IsGoodSpade(atackCard) && (table.state != State.SecondAtack || !rules.noAtackIfPlayerTake || !isCardRankEqualOrBetter("Q", atackCard.rank)))
                    || ((player.cards.Count == 1 && gameEngine.IsDeckOver())
                    || (style == 0 && atackCard.suit == table.trump && isNoFatalityState && IsDefenderPreviousPlayer() && atackCard != GetLastTrump() && System.Array.IndexOf(Const.RANKS, atackCard.rank) > 3)
                    || (rules.isSpadesBySpades && atackCard.suit == "S" && isNoFatalityState && IsDefenderPreviousPlayer() && atackCard != GetLastBigSpade())
                    || (gameEngine.IsDeckOver() && IsDefenderPreviousPlayer() && sameRankCards.Count <= 2 && sameRankCards[atackCard.rank] <= defender.cardControls.Count) //Атакующий выбрасывает парную карту последним, если позволяет ранг (атакуем двумя козырями)
                    || (gameEngine.IsDeckOver() && IsDefenderPreviousPlayer() && defender.cardControls.Count == 1) // если local игрок последний, и отбивается ход сопернику, то выбрасываем больший козырь итак прореха   
                    || (gameEngine.players.Count == 2 && defender.cardControls.Count == 1 && (gameEngine.attackPile.cards.Count + player.cards.Count <= 7)))           //Выбрасываем козырь в 1x1 если ход по "переберу" или (если атакующий делал ход последним - тк будет считать ход соперника)
                )
                {
                    return atackCard;
                }
            }

            return null;
        }
        // -----------MEDIUM-----------------
        else
        {
            Debug.Log("!!!---");
            // Cleared so that a search which records nothing leaves the method returning null.
            bestCard = null;
            // GetEnemyCards returns a live list, but the search copies every list before changing
            // it, so the game's cards are not modified.
            SelectBestAtackCard(player.cards, GetEnemyCards(), gameEngine.attackPile.cards, gameEngine.defPile.cards, 0, null, 0);  //Пытаемся найти лучший путь битка
            Card atackCard = null;
            if (bestCard != null)
            {
                // Maps the chosen card back to the instance in player.cards by matching index.
                foreach (Card card in player.cards)
                {
                    if (card.index == bestCard.index)
                    {
                        atackCard = card;
                        break;
                    }
                }

                return atackCard;
            }

            return null;
        }
    }

    /// <summary>
    /// Returns true when comparedRank's index in Const.RANKS is less than or equal to rank's index.
    /// Both are plain array positions, so a rank missing from the array gives -1.
    /// </summary>
    private bool isCardRankEqualOrBetter(string rank, string comparedRank)
    {
        int atakRank = System.Array.IndexOf(Const.RANKS, rank);
        if (System.Array.IndexOf(Const.RANKS, comparedRank) <= atakRank)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the cards list itself of the last player in gameEngine.players that is not this bot,
    /// or an empty list if there is none. In a two-player game that list is the single opponent's
    /// hand.
    /// </summary>
    private List<Card> GetEnemyCards()
    {
        List<Card> enemyCards = new List<Card>();

        foreach (Player enemy in gameEngine.players)
        {
            if (enemy != player)
            {
                enemyCards = enemy.cards;
            }
        }

        return enemyCards;
    }

    //Выбор карты для битки, противнику нечего крыть - выгодно выбрать карту с минимальной длиной
    private Card GetRowCard(string suit)
    {
        // Picks the lowest card of a run from the top of the given suit. Starting at the ace and
        // going down to the jack, each step needs the whole run in hand. The step also caps how
        // many distinct ranks the bot may hold and compares rank counts with the opponent's card
        // count. The card returned is the first card of that rank in hand.cardControls.
        // sameRankCards must have been filled from player.cards first, and each lookup key is
        // guaranteed by the IsContainCard checks before it.
        Card card = null;
        int lastCardsOfEnemy = GetEnemyCards().Count;

        if (sameRankCards.Count <= 2 && IsContainCard(player.cards, "A" + suit) && sameRankCards["A"] <= lastCardsOfEnemy)
        {
            card = GetCardWithRank(hand.cardControls, "A");
        }
        else if (sameRankCards.Count <= 3 && IsContainCard(player.cards, "A" + suit) && IsContainCard(player.cards, "K" + suit) && sameRankCards["K"] <= lastCardsOfEnemy && sameRankCards["A"] <= lastCardsOfEnemy + sameRankCards["K"])
        {
            card = GetCardWithRank(hand.cardControls, "K");
        }
        else if (sameRankCards.Count <= 4 && IsContainCard(player.cards, "A" + suit) && IsContainCard(player.cards, "K" + suit) && IsContainCard(player.cards, "Q" + suit) && sameRankCards["Q"] <= lastCardsOfEnemy && sameRankCards["K"] <= lastCardsOfEnemy + sameRankCards["Q"] && sameRankCards["A"] <= lastCardsOfEnemy + sameRankCards["K"] + sameRankCards["Q"])
        {
            card = GetCardWithRank(hand.cardControls, "Q");
        }
        else if (sameRankCards.Count <= 5 && IsContainCard(player.cards, "A" + suit) && IsContainCard(player.cards, "K" + suit) && IsContainCard(player.cards, "Q" + suit) && IsContainCard(player.cards, "J" + suit) && sameRankCards["J"] <= lastCardsOfEnemy && sameRankCards["Q"] <= lastCardsOfEnemy + sameRankCards["J"] && sameRankCards["K"] <= lastCardsOfEnemy + sameRankCards["Q"] + sameRankCards["J"])
        {
            card = GetCardWithRank(hand.cardControls, "J");
        }

        return card;
    }

    /// <summary>
    /// Returns the first card with this rank in list order, of any suit, or null.
    /// </summary>
    private Card GetCardWithRank(List<CardControl> cardControls, string rank)
    {
        foreach (CardControl cardControl in cardControls)
        {
            if (cardControl.card.rank == rank)
            {
                return cardControl.card;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches the whole index string. Callers query it with the rank followed by the suit, for
    /// example "A" + suit.
    /// </summary>
    private bool IsContainCard(List<Card> cards, string index)
    {
        foreach (Card card in cards)
        {
            if (card.index == index)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With an empty attack pile any card may open. Otherwise a card fits if its rank appears among
    /// the attack or defence cards. A card whose rank is in both lists is added twice.
    /// </summary>
    private List<Card> GetMatchCards(List<Card> botCards, List<Card> atackCards, List<Card> defCards)
    {
        List<Card> matchCards;
        if (atackCards.Count == 0)
        {
            matchCards = new List<Card>(botCards);
        }
        else
        {
            matchCards = new List<Card>();

            foreach (Card card in botCards)
            {
                if (atackCards.Count > 0)
                {
                    foreach (Card atackCard in atackCards)
                    {

                        if (card.rank == atackCard.rank)
                        {
                            matchCards.Add(card);
                            break;
                        }
                    }
                }
                if (defCards.Count > 0)
                {
                    foreach (Card defCard in defCards)
                    {
                        if (card.rank == defCard.rank)
                        {
                            matchCards.Add(card);
                            break;
                        }
                    }
                }
            }
        }

        return matchCards;
    }

    //первой итерацией(iterator == 0) выбирается карта, которая:
    //1. Не трефная и не редкая в колоде (6,7)
    //2. Старшая для остальных игроков
    //3. Подкидывает или игрок пас и не собирается подкидывать в будущем
    //первым шагом проверяется возможность сбоить

    //Чтобы понять, насколько возможно такое развитие событий, что компьютер пропустит вперёд игрока,
    //обсчитав возможные ходы противника. 
    //Медленный (рекурсивный) алгоритм, перебирает все возможные ходы (атака и защита) - рассматривая выгодные для Атакующего (выбирая максимально удобный вариант).
    //Ценность карт зависит от масти и старшинству. И зависит от количества карт
    private void SelectBestAtackCard(List<Card> botCards, List<Card> enemyCards, List<Card> atackCards, List<Card> defCards, int previousValue, Card firstCard, int iteration)
    {
        // Depth-first search in which the bot attacks and the opponent answers with its lowest
        // beating card, until one side has nothing left to play. Each branch works on copies of
        // the four lists. A score is built up along the branch, and the first card of the best
        // branch is recorded through SetBestAtackCard. At the root, firstCard is each candidate in
        // turn; deeper levels carry it unchanged.
        List<Card> matchCards = GetMatchCards(botCards, atackCards, defCards);

        if (matchCards.Count == 0)
        {
            // A leaf with nothing left to throw is scored here. At the root nothing is recorded,
            // and bestCard stays null.
            if (iteration != 0)
            {
                int currentValue = previousValue;

                // GetSameRankCardsCount overwrites sameRankCards. An opponent left holding a
                // single rank costs 50, except when both sides hold one card and the bot can beat
                // the opponent's last card.
                if (GetSameRankCardsCount(enemyCards) == 1)
                {
                    if (enemyCards.Count != 1 || botCards.Count != 1 || GetCardForDefend(enemyCards[0], botCards) == null)
                    {
                        currentValue -= 50;
                    }
                }

                if (botCards.Count == 0)
                {
                    currentValue += 500;
                }
                else
                {
                    bool isAllHisCardsTrump = true;
                    bool isAllMyCardsTrump = true;

                    // isAllHisCardsTrump stays true only if every bot card is trump.
                    // isAllMyCardsTrump stays true only if no bot card is trump.
                    foreach (Card card in botCards)
                    {
                        if (card.suit == table.trump)
                        {
                            isAllMyCardsTrump = false;
                        }
                        else
                        {
                            isAllHisCardsTrump = false;
                        }
                    }

                    if (isAllHisCardsTrump)
                    {
                        currentValue += 50;
                    }

                    // A line that opened with a trump and leaves the bot with no trumps loses 900
                    // when it was a lone opening card and the bot still holds two or more cards.
                    // In every other case the line is discarded without being recorded.
                    if (isAllMyCardsTrump && firstCard.suit == table.trump)
                    {
                        if (iteration == 1 && atackCards.Count == 1 && botCards.Count >= 2)
                        {
                            currentValue -= 900;
                        }
                        else
                        {
                            Debug.Log("Не выбрасываем последнего козыря");
                            return;
                        }
                    }

                    // The flag is reused for the opponent: it stays true only if the opponent
                    // holds no trump, and that adds 20.
                    isAllMyCardsTrump = true;
                    foreach (Card card in enemyCards)
                    {
                        if (card.suit == table.trump)
                        {
                            isAllMyCardsTrump = false;
                            break;
                        }
                    }
                    if (isAllMyCardsTrump)
                    {
                        currentValue += 20;
                    }
                }

                Debug.Log("Iteration = " + iteration + ", currentValue = " + currentValue + ", firstCard = " + firstCard.index);

                if (currentValue > bestCost)
                {
                    SetBestAtackCard(firstCard, currentValue);
                    return;
                }
            }
        }
        else
        {

            List<int> values = new List<int>();

            // The root call resets the best score, so the previous search's result never competes
            // with this one.
            if (iteration == 0)
            {
                bestCost = -1000;
            }

            for (int it = 0; it < matchCards.Count; it++)
            {
                if (iteration == 0)
                {
                    firstCard = matchCards[it];
                }

                List<Card> clonBotCards = new List<Card>(botCards);
                List<Card> clonEnemyCards = new List<Card>(enemyCards);
                List<Card> clonAtackCards = new List<Card>(atackCards);
                List<Card> clonDefCards = new List<Card>(defCards);

                values.Add(previousValue);

                // Card cost is its index in Const.RANKS plus 1, and 10 less for a trump. For
                // example, index 2 adds 3 for a plain card and -7 for a trump.
                int rankCost = System.Array.IndexOf(Const.RANKS, matchCards[it].rank) + 1;

                if (matchCards[it].suit != gameEngine.trump)
                {
                    values[it] += rankCost;
                }
                else
                {
                    values[it] += rankCost - 10;
                }

                bool isTransfer = false;

                // Only on an empty attack pile can the opponent transfer, and only if it holds the
                // same rank.
                if (atackCards.Count == 0 && rules.isTransfer)
                {
                    for (int i = 0; i < enemyCards.Count; i++)
                    {
                        if (matchCards[it].rank == enemyCards[i].rank)
                        {
                            isTransfer = true;
                            break;
                        }
                    }
                }

                UpdateSameRank(botCards);

                // When the bot holds enough other cards (copies of that rank plus one is at most
                // the number of remaining cards), a line the opponent can transfer is scored 100
                // lower, may be recorded, and is not explored further.
                if (isTransfer && sameRankCards[matchCards[it].rank] + 1 <= botCards.Count - sameRankCards[matchCards[it].rank])
                {
                    values[it] -= 100;

                    if (values[it] > bestCost)
                    {
                        SetBestAtackCard(firstCard, values[it]);
                    }

                    continue;
                }

                clonAtackCards.Add(matchCards[it]);
                clonBotCards.Remove(matchCards[it]);

                // The opponent is assumed to beat the card with its lowest beating card.
                Card defCard = GetCardForDefend(matchCards[it], enemyCards);

                if (defCard == null)
                {
                    // If the opponent cannot beat the card, emptying the bot's hand adds 1000 and
                    // leaving one card adds 500. Otherwise the bonus is 100, except for an opening
                    // trump at the root while the bot keeps two or more cards.
                    if (clonBotCards.Count == 0)
                    {
                        values[it] += 1000;
                    }
                    else if (clonBotCards.Count == 1)
                    {
                        values[it] += 500;
                    }
                    else
                    {
                        // A thrown-in trump that leaves the bot with no trumps ends this branch
                        // without a score.
                        if (clonAtackCards.Count > 1 && matchCards[it].suit == table.trump && LeftNoTrumps(clonBotCards))
                        {
                            continue;
                        }
                        if (iteration != 0 || firstCard.suit != table.trump || clonBotCards.Count < 2)
                        {
                            values[it] += 100;
                        }
                    }

                    // Throwing in a trump ace or king scores 100 lower when the bot would still
                    // hold more than one distinct rank.
                    if (clonAtackCards.Count > 1 && matchCards[it].suit == table.trump)
                    {
                        if (matchCards[it].rank == "A" || matchCards[it].rank == "K")
                        {
                            if (GetSameRankCardsCount(clonBotCards) > 1)
                            {
                                Debug.Log("ОТдаем козарного короля или туза");
                                values[it] -= 100;
                            }
                        }
                    }

                    if (values[it] > bestCost)
                    {
                        Debug.Log("defCard == null");
                        SetBestAtackCard(firstCard, values[it]);
                    }
                }
                else
                {
                    clonDefCards.Add(defCard);
                    clonEnemyCards.Remove(defCard);

                    // A line that forces the opponent to spend a trump earns 3.
                    if (defCard.suit == gameEngine.trump)
                    {
                        values[it] += 3;
                    }

                    // If the opponent runs out of cards while the bot still holds some, the line
                    // scores 500 lower; if both run out, it scores 100 higher.
                    if (clonEnemyCards.Count == 0)
                    {
                        if (clonBotCards.Count > 0)
                        {
                            values[it] -= 500;
                        }
                        else
                        {
                            values[it] += 100;
                        }

                        if (values[it] > bestCost)
                        {
                            SetBestAtackCard(firstCard, values[it]);
                        }
                    }
                    else
                    {
                        // Recurses with the running score and the same firstCard, so the leaf
                        // credits its result to the root choice.
                        SelectBestAtackCard(clonBotCards, clonEnemyCards, clonAtackCards, clonDefCards, values[it], firstCard, iteration + 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true for an empty list.
    /// </summary>
    private bool LeftNoTrumps(List<Card> cards)
    {
        bool isLeftNoTrumps = true;
        foreach (Card card in cards)
        {
            if (card.suit == table.trump)
            {
                isLeftNoTrumps = false;
                break;
            }
        }
        return isLeftNoTrumps;
    }

    /// <summary>
    /// Only writes the fields. Callers check the score against bestCost first, except the
    /// empty-hand case in SelectBestDefCard.
    /// </summary>
    private void SetBestAtackCard(Card card, int value)
    {
        Debug.Log("SetBestAtatckCard " + card.index + ", value = " + value);
        bestCard = card;
        bestCost = value;
    }

    //Minimum card for defend
    private Card GetCardForDefend(Card atackCard, List<Card> defenderCards)
    {
        // Returns the lowest card in defenderCards that beats atackCard by table.isCardHigher, or
        // null. The lowest is chosen by GetLowestCard, which also applies its trump and spade
        // preferences.
        List<Card> matchCards = new List<Card>();

        matchCards.Clear();
        for (int i = 0; i < defenderCards.Count; i++)
        {
            if (table.isCardHigher(atackCard, defenderCards[i]))
            {
                matchCards.Add(defenderCards[i]);
            }
        }
        if (matchCards.Count > 0)
        {
            return GetLowestCard(matchCards);
        }
        return null;
    }

    private void UpdateSameRank(List<Card> cards)
    {
        // Cleared first, so only the counts of the list passed in remain.
        sameRankCards.Clear();
        for (int i = 0; i < cards.Count; i++)
        {
            Card card = cards[i];
            if (sameRankCards.ContainsKey(card.rank))
            {
                sameRankCards[card.rank] += 1;
            }
            else
            {
                sameRankCards.Add(card.rank, 1);
            }
        }
    }

    private int GetSameRankCardsCount(List<Card> cards)
    {
        // Returns the number of distinct ranks and overwrites sameRankCards as a side effect.
        UpdateSameRank(cards);
        return sameRankCards.Count;
    }

    private bool IsDefenderPreviousPlayer()
    {
        // True when, counting back from the current queue position, the previous player is the
        // defender.
        if (gameEngine.GetPreviousPlayer(gameEngine.queue) == gameEngine.defender)
        {
            return true;
        }
        return false;
    }

    private bool IsGoodSpade(Card atackCard)
    {
        // Only under the spades rule: a spade whose rank index is 0 to 2 counts as one worth
        // keeping.
        if (rules.isSpadesBySpades && atackCard.suit == "S" && System.Array.IndexOf(Const.RANKS, atackCard.rank) <= 2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null for an empty list and the only card for a list of one. Otherwise a single pass
    /// keeps replacing the current minimum: non-trumps win over trumps, and lower ranks win by
    /// Tools.IsRankHigher. When attacking under the spades rule, the bot's only trump and its only
    /// spade with rank index up to 3 are held back, and are chosen only if nothing else is
    /// available.
    /// </summary>
    private Card GetLowestCard(List<Card> cards)
    {
        if (cards.Count == 0)
        {
            return null;
        }

        if (cards.Count == 1)
        {
            return cards[0];
        }

        Card lastTrump = null;
        Card bigSpade = null;

        // While defending, or without the spades rule, both stay null, so only the trump and rank
        // tests apply.
        if (!GameState.isDefence(table.state) && rules.isSpadesBySpades)
        {
            lastTrump = GetLastTrump();
            bigSpade = GetLastBigSpade();
            if (bigSpade != null) Debug.Log("lastSpade = " + bigSpade.index);
        }

        Card minCard = cards[0];

        for (int i = 1; i < cards.Count; i++)
        {
            if (minCard == lastTrump || (minCard == bigSpade && cards[i] != lastTrump) ||
                (minCard.suit == table.trump && cards[i] != bigSpade && (cards[i].suit != table.trump || !Tools.IsRankHigher(minCard.rank, cards[i].rank))) ||
                (minCard.suit != table.trump && cards[i].suit != table.trump && cards[i] != bigSpade && !Tools.IsRankHigher(minCard.rank, cards[i].rank)))
            {
                minCard = cards[i];
            }
        }

        return minCard;
    }

    private List<Card> CardControlsToCard(List<CardControl> cardControls)
    {
        List<Card> cards = new List<Card>();
        foreach (CardControl cardControl in cardControls)
        {
            cards.Add(cardControl.card);
        }
        return cards;
    }

    /// <summary>
    /// Returns the bot's trump only when exactly one trump is in player.cards; otherwise null.
    /// </summary>
    private Card GetLastTrump()
    {
        Card trumpCard = null;
        for (int i = 0; i < player.cards.Count; i++)
        {
            if (player.cards[i].suit == table.trump)
            {
                if (trumpCard == null)
                {
                    trumpCard = player.cards[i];
                }
                else
                {
                    return null;
                }
            }
        }
        return trumpCard;
    }

    /// <summary>
    /// Returns the bot's spade only when exactly one spade is in player.cards and its rank index in
    /// Const.RANKS is 3 or less; otherwise null.
    /// </summary>
    private Card GetLastBigSpade()
    {
        Card spadeCard = null;
        for (int i = 0; i < player.cards.Count; i++)
        {
            if (player.cards[i].suit == "S")
            {
                if (spadeCard == null)
                {
                    spadeCard = player.cards[i];
                }
                else
                {
                    return null;
                }
            }
        }

        if (spadeCard != null && System.Array.IndexOf(Const.RANKS, spadeCard.rank) <= 3)
        {
            return spadeCard;
        }
        else
        {
            return null;
        }
    }
}
