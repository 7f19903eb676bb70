using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board's side of a game: lays the real card objects out as the engine's orders say, drives
/// the seats' displays and the status line, and gives each turn to the IPlayerControl of its hand.
/// Seat numbers are the engine's; the local player's seat is shown on hand 0.
/// </summary>
public class Table : MonoBehaviour
{
    public GameManager gm;
    public Hand[] hands;
    public HumanControl humanControl;
    public Stack playPile;
    public Stack discardPile;
    public Stack trumpPile;
    public AtackSet atackSet;
    public DefSet defSet;
    public Rules rules;
    public string trump;
    public State state;
    public bool isFinish;
    public bool isTransferAvailable;
    public Hand defender;
    public Hand queue;
    public int playerSeatNo;
    public bool isPlayerTurn;
    public bool isGameOverShown;

    // The first bout of a deal, for rules.firstDefendFiveCards.
    bool isFirstBito;
    // An online move shown before the server has confirmed it.
    CardControl tempCard;

    public void Initialize()
    {
        gm = GameManager.instance;
        hands = gm.hands;
        playPile = gm.playPile;
        discardPile = gm.discardPile;
        trumpPile = gm.trumpPile;
        atackSet = gm.atackSet;
        defSet = gm.defSet;
        humanControl = hands[0].GetComponent<HumanControl>();
        rules = gm.ruleControl.GetRuleSet();
    }

    //-----------------------------------------------------------------------
    // prepare hands
    //-----------------------------------------------------------------------
    /// <summary>
    /// Seats the player on hand 0 and the bots after, up to rules.nPlayers, and starts the engine.
    /// </summary>
    public void PrepareHands()
    {
        Initialize();
        playerSeatNo = 0;
        string[] nameKeys = { Key.playerName, Key.botName1, Key.botName2, Key.botName3 };
        string[] playerNames = new string[rules.nPlayers];
        ClearHands();
        for (int i = 0; i < rules.nPlayers; i++)
        {
            playerNames[i] = PlayerPrefs.GetString(nameKeys[i]);
            hands[i].Set(playerNames[i]);
        }
        gm.boardBroker.StartSingleGame(playerNames, rules);
    }

    /// <summary>
    /// Online: the seats fill from the room's messages while the waiting panel counts them.
    /// </summary>
    public void PrepareOnlineTable(Rules _rules, int seatNo)
    {
        Initialize();
        rules = _rules;
        playerSeatNo = seatNo;
        ClearHands();
        ClearTable();
        gm.waitingPanel.SetWaitingOpponents(0, rules.nPlayers);
        gm.waitingPanel.Open();
    }

    public void SetOnlinePlayer(PlayerJoinedMessage msg)
    {
        GetHand(msg.seatNo).Set(msg.name);
        gm.waitingPanel.SetWaitingOpponents(CountSeatedPlayers(), rules.nPlayers);
    }

    public void PlayerLeave(int seatNo)
    {
        GetHand(seatNo).Unset();
        gm.waitingPanel.SetWaitingOpponents(CountSeatedPlayers(), rules.nPlayers);
    }

    int CountSeatedPlayers()
    {
        int n = 0;
        foreach (Hand hand in hands)
        {
            if (hand.isSeatOccupied) n++;
        }
        return n;
    }

    /// <summary>
    /// Empties the seats and ends every seat's pending turn, so no move of the last deal reaches
    /// the next one.
    /// </summary>
    public void ClearHands()
    {
        humanControl.UnsetPlayerTurn();
        foreach (Hand hand in hands)
        {
            hand.HideScore();
            ((MonoBehaviour)hand.iPlayerControl).StopAllCoroutines();
            hand.Unset();
            hand.isGameOver = false;
            hand.ActivateSemafor(false);
            hand.ActivateState(false, false);
        }
    }

    /// <summary>
    /// Destroys the card objects of the last deal and empties every pile.
    /// </summary>
    public void ClearTable()
    {
        foreach (CardControl control in gm.gameboard.cardControlList)
        {
            Destroy(control.gameObject);
        }
        gm.gameboard.cardControlList.Clear();
        foreach (Hand hand in hands)
        {
            hand.ClearCards();
        }
        playPile.ClearCards();
        discardPile.ClearCards();
        trumpPile.ClearCards();
        atackSet.ClearCards();
        defSet.ClearCards();
        gm.gameboard.SetNCardsInDeck(0);
    }

    public CardControl CreateCardObject(GameObject prefab, Transform parent)
    {
        return Instantiate(prefab, parent).GetComponent<CardControl>();
    }

    //-----------------------------------------------------------------------
    // prepare round
    //-----------------------------------------------------------------------
    public void PrepareTable(List<Card> playDeck)
    {
        // Old card objects are cleared first, so a repeated call does not leave duplicates.
        ClearTable();

        for (int i = 0; i < playDeck.Count; i++)
        {
            // Every card starts in the play pile and is registered on the gameboard so
            // GetCardControl can find it by id.
            CardControl control = CreateCardObject(GameManager.instance.prefabClearCard, playPile.transform);
            control.SetCard(playDeck[i], this);
            gm.gameboard.cardControlList.Add(control);
        }
    }

    //-----------------------------------------------------------------------
    // set pile
    //-----------------------------------------------------------------------
    public void SetPile(Pile pile)
    {
        CardSetControl csc = GetSetControl(pile.id);

        // The pile is rebuilt from scratch, in the order of pile.cards.
        csc.cardControls.Clear();
        foreach(Card card in pile.cards)
        {
            csc.Add(GetCardControl(card.id), true);
        }

        // Only the play pile updates the deck counter shown on the board.
        if (csc == playPile)
        {
            GameManager.instance.gameboard.SetNCardsInDeck(playPile.cardControls.Count);
        }
    }

    //-----------------------------------------------------------------------
    // set defence pile
    //-----------------------------------------------------------------------
    public void SetDefPile(List<Card> cards, List<int> addresses)
    {
        // The addresses list must be at least as long as cards; each card takes the address at its
        // own position.
        defSet.cardControls.Clear();
        for (int i = 0; i < cards.Count; i++)
        {
            // The address has to be set before Add, which places the card at that address.
            defSet.nextAddress = addresses[i];
            defSet.Add(GetCardControl(cards[i].id), true);
        }
    }

    //-----------------------------------------------------------------------
    // load
    //-----------------------------------------------------------------------
    /// <summary>
    /// Lays a saved game out again: seats, every pile, the defence addresses and the trump.
    /// </summary>
    public void ApplySnapshot(Snapshot snapshot)
    {
        Initialize();
        rules = snapshot.rules;
        playerSeatNo = 0;
        ClearHands();

        List<Card> cards = new List<Card>();
        Pile[] piles = { snapshot.discardPile, snapshot.playPile, snapshot.trumpPile, snapshot.attackPile, snapshot.defPile };
        foreach (Pile pile in piles)
        {
            cards.AddRange(pile.cards);
        }
        foreach (Player player in snapshot.startPlayers)
        {
            cards.AddRange(player.cards);
            if (player.nickname != null && player.nickname != "")
            {
                GetHand(player.id).Set(player.nickname);
                GetHand(player.id).isGameOver = !snapshot.playersSeatNo.Contains(player.id);
            }
        }
        PrepareTable(cards);
        SetTrump(snapshot.trump);
        SetPile(snapshot.discardPile);
        SetPile(snapshot.playPile);
        SetPile(snapshot.trumpPile);
        SetPile(snapshot.attackPile);
        foreach (Player player in snapshot.startPlayers)
        {
            SetPile(player);
        }
        SetDefPile(snapshot.defPile.cards, snapshot.defAddress);
        isFirstBito = snapshot.isFirstBito;
        state = snapshot.state;
        SetHands();
    }

    //-----------------------------------------------------------------------
    // engine orders
    //-----------------------------------------------------------------------
    public void StartRound(List<Card> cards)
    {
        isFinish = false;
        isGameOverShown = false;
        isFirstBito = true;
        state = State.Sleep;
        gm.gameboard.CloseDialogWindow();
        gm.gameboard.ShowSuit("");
        foreach (Hand hand in hands)
        {
            hand.isGameOver = false;
            hand.HideScore();
        }
        PrepareTable(cards);
        Pile pile = new Pile();
        pile.Set(Const.PLAY_PILE_ID);
        pile.cards = cards;
        SetPile(pile);
    }

    public void SetTrump(string _trump)
    {
        trump = _trump;
        gm.gameboard.ShowSuit(trump);
    }

    /// <summary>
    /// Gets each seated hand's control ready; online only the local player's hand plays here.
    /// </summary>
    public void SetHands()
    {
        for (int i = 0; i < hands.Length; i++)
        {
            if (hands[i].isSeatOccupied && (gm.isSingle || i == 0))
            {
                hands[i].iPlayerControl.Set();
            }
        }
    }

    /// <summary>
    /// A hand with five or more cards of one suit may ask for a new deal: the player through the
    /// dialog, a bot when that suit is not trumps.
    /// </summary>
    public void CheckReshuffle()
    {
        if (!rules.reshuffleSameSuit)
        {
            return;
        }
        for (int i = 0; i < hands.Length; i++)
        {
            string suit = GetSameSuit(hands[i]);
            if (suit == null || !hands[i].isSeatOccupied)
            {
                continue;
            }
            if (i == 0)
            {
                gm.gameboard.ShowReshuffleDialog(this);
                return;
            }
            if (gm.isSingle && suit != trump)
            {
                gm.boardBroker.ReshuffleTurn(GetSeat(hands[i]));
                return;
            }
        }
    }

    string GetSameSuit(Hand hand)
    {
        foreach (string suit in Const.SUITS)
        {
            int n = 0;
            foreach (CardControl control in hand.cardControls)
            {
                if (control.card.suit == suit) n++;
            }
            if (n >= Const.N_DEAL_CARDS - 1)
            {
                return suit;
            }
        }
        return null;
    }

    public void PlayerDemandReshuflle()
    {
        gm.boardBroker.ReshuffleTurn(playerSeatNo);
    }

    public void Reshuffle(int initiatorSeatNo)
    {
        gm.gameboard.CloseDialogWindow();
        GetHand(initiatorSeatNo).ShowBubbleReshuffle();
    }

    /// <summary>
    /// The first attacker is shown; a bot's lowest trump is turned up for a moment.
    /// </summary>
    public void ShowCard(int seatNo, int cardId)
    {
        Hand hand = GetHand(seatNo);
        hand.ShowBubbleFirstTurn();
        if (cardId >= 0 && hand != hands[0])
        {
            GetCardControl(cardId).RotateToFront(true);
        }
    }

    public void SetStatusWithoutTrumps()
    {
        gm.statusLine.Show(true, gm.localizationManager.GetLocalizedValue("gb_notrumps"));
    }

    public void Move(int sourcePileId, int cardId, int targetPileId)
    {
        CardControl control = GetCardControl(cardId);
        if (sourcePileId == Const.ATTACK_PILE_ID)
        {
            isFirstBito = false;
        }
        if (targetPileId == Const.ATTACK_PILE_ID)
        {
            gm.gameboard.CloseDialogWindow();
        }
        if (control == tempCard)
        {
            tempCard = null;
            return;
        }
        GetSetControl(sourcePileId).Move(control, GetSetControl(targetPileId));
        gm.gameboard.SetNCardsInDeck(playPile.cardControls.Count);
    }

    public void Defence(int sourcePileId, int cardId, int address)
    {
        CardControl control = GetCardControl(cardId);
        if (control == tempCard)
        {
            tempCard = null;
            return;
        }
        defSet.nextAddress = address;
        GetSetControl(sourcePileId).Move(control, defSet);
    }

    /// <summary>
    /// Shows whose move it is and hands the turn to that hand's control with the order's message
    /// id; online only the local player's turns are given here.
    /// </summary>
    public void ChangeState(ChangeStateOrder order)
    {
        state = order.state;
        isTransferAvailable = order.isTransferAvailable;
        queue = GetHand(order.queueSeatNo);
        defender = GetHand(order.defenderSeatNo);
        foreach (Hand hand in hands)
        {
            hand.ActivateSemafor(false);
            hand.ActivateState(false, false);
            hand.HideScore();
        }
        queue.ActivateState(true, true);
        defender.ActivateState(true, false);
        if (state == State.Fatality)
        {
            defender.ShowBubbleTake();
        }

        Hand active = GameState.isDefence(state) ? defender : queue;
        active.ActivateSemafor(true);
        isPlayerTurn = active == hands[0];
        if (order.setPlayerActive && (gm.isSingle || isPlayerTurn))
        {
            if (GameState.isDefence(state))
            {
                active.iPlayerControl.GiveDefenceTurn(order.brokerMsgId);
            }
            else
            {
                active.iPlayerControl.GiveAtackTurn(order.brokerMsgId);
            }
        }
    }

    /// <summary>
    /// result 1: the local player is the durak, 0: another player is, 2: a draw.
    /// </summary>
    public void EndRound(State _state, int durakSeatNo, bool isEpaulettes)
    {
        state = _state;
        isGameOverShown = true;
        humanControl.UnsetPlayerTurn();
        foreach (Hand hand in hands)
        {
            hand.ActivateSemafor(false);
            hand.ActivateState(false, false);
        }
        int result = 2;
        string durak = "";
        if (durakSeatNo >= 0)
        {
            Hand durakHand = GetHand(durakSeatNo);
            durak = durakHand.nickname;
            result = durakHand == hands[0] ? 1 : 0;
        }
        gm.msgEndGame.ShowResult(result, state, this, durak, isEpaulettes);
    }

    /// <summary>
    /// A player out of cards leaves the game; the local player then gets the button that finishes
    /// the game quickly.
    /// </summary>
    public void PlayerFinished(int seatNo)
    {
        Hand hand = GetHand(seatNo);
        hand.isGameOver = true;
        hand.ActivateSemafor(false);
        if (hand == hands[0] && gm.isSingle)
        {
            humanControl.StartCoroutine(humanControl.SetButtonForQuikFinish());
        }
    }

    //-----------------------------------------------------------------------
    // online moves shown before the server confirms them
    //-----------------------------------------------------------------------
    public void TempMove(int cardId)
    {
        tempCard = GetCardControl(cardId);
        hands[0].Move(tempCard, atackSet);
    }

    public void TempDefence(int cardId, int address)
    {
        tempCard = GetCardControl(cardId);
        defSet.nextAddress = address;
        hands[0].Move(tempCard, defSet);
    }

    /// <summary>
    /// The server refused the move: the card goes back to the hand and the turn stays.
    /// </summary>
    public void CancelTempMove()
    {
        if (tempCard == null)
        {
            return;
        }
        CardSetControl set = atackSet.cardControls.Contains(tempCard) ? atackSet : defSet;
        set.Move(tempCard, hands[0]);
        tempCard = null;
        humanControl.SetPlayerTurn();
    }

    //-----------------------------------------------------------------------
    // rules
    //-----------------------------------------------------------------------
    public bool IsDeckOver()
    {
        return playPile.cardControls.Count == 0 && trumpPile.cardControls.Count == 0;
    }

    /// <summary>
    /// True when card beats atackCard: a higher card of its suit, or a trump on a plain card.
    /// With spades by spades only a higher spade beats a spade.
    /// </summary>
    public bool isCardHigher(Card atackCard, Card card)
    {
        if (card.suit == atackCard.suit)
        {
            return Tools.IsRankHigher(atackCard.rank, card.rank);
        }
        if (rules.isSpadesBySpades && atackCard.suit == "S")
        {
            return false;
        }
        return card.suit == trump;
    }

    /// <summary>
    /// Any card opens an empty table; later cards need a rank on the table and room in the bout:
    /// fewer unbeaten cards than the defender holds, at most six, five in the first bout.
    /// </summary>
    public bool isCardMatchForAtack(Card card)
    {
        int nAtack = atackSet.cardControls.Count;
        if (state == State.FirstAtack && nAtack == 0)
        {
            return true;
        }
        if (!humanControl.isCardMatchForAtack(card))
        {
            return false;
        }
        return nAtack - defSet.cardControls.Count < defender.cardControls.Count
            && (!rules.maxAtackSix || nAtack < Const.N_DEAL_CARDS)
            && (!rules.firstDefendFiveCards || !isFirstBito || nAtack < 5);
    }

    public bool isCardMatchForDef(Card card, Card atackCard)
    {
        return isCardHigher(atackCard, card);
    }

    /// <summary>
    /// The address of the first unbeaten attack card that card beats, or -1.
    /// </summary>
    public int isCardMatchForDef(Card card)
    {
        if (state != State.Defence)
        {
            return -1;
        }
        for (int i = 0; i < atackSet.cardControls.Count; i++)
        {
            if (!defSet.addresses.Contains(i) && isCardHigher(atackSet.cardControls[i].card, card))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// A card of the attack's rank passes the attack on while nothing is beaten yet.
    /// </summary>
    public bool isCardMatchForTransfer(Card card)
    {
        return rules.isTransfer && isTransferAvailable && state == State.Defence && defSet.cardControls.Count == 0
            && atackSet.cardControls.Count > 0 && atackSet.cardControls[0].card.rank == card.rank;
    }

    //-----------------------------------------------------------------------
    // seats and piles
    //-----------------------------------------------------------------------
    public Hand GetHand(int seatNo)
    {
        return hands[(seatNo - playerSeatNo + rules.nPlayers) % rules.nPlayers];
    }

    public int GetSeat(Hand hand)
    {
        return (System.Array.IndexOf(hands, hand) + playerSeatNo) % rules.nPlayers;
    }

    /// <summary>
    /// A seat number stands for its hand; the Const pile ids for the table's piles.
    /// </summary>
    public CardSetControl GetSetControl(int pileId)
    {
        if (pileId == Const.PLAY_PILE_ID) return playPile;
        if (pileId == Const.DISCARD_PILE_ID) return discardPile;
        if (pileId == Const.TRUMP_PILE_ID) return trumpPile;
        if (pileId == Const.ATTACK_PILE_ID) return atackSet;
        if (pileId == Const.DEF_PILE_ID) return defSet;
        return GetHand(pileId);
    }

    public CardControl GetCardControl(int cardId)
    {
        return gm.gameboard.cardControlList.Find(control => control.card.id == cardId);
    }
}
