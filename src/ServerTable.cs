/*
 * Runs one networked game table on the server. StartTable turns an OpenTable's joined players into
 * RemotePlayer objects, whose order in remotePlayers is the seat order, and starts a GameEngine
 * that reports back through AddOrder. Each engine order becomes a numbered ServerMessage, which
 * SendRegistredMessage puts into every player's buffer and into history, and late joiners replay
 * that history. A ChangeState that activates a player records the expected message number and
 * starts a countdown; PlayerTurn accepts only a turn carrying that number, stops the countdown and
 * forwards the turn to the engine. Repeated timeouts shrink the turn time and finally remove the
 * player.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ServerTable : MonoBehaviour, ITable, IOrderReceiver
{
    [Header("Properties")]
    public int id;  //id table
    [Header("Parameters")]
    public int pauseBetweenRounds = 3;
    public int turnTimeout = 5;
    public Rules rules;
    public GameEngine gameEngine;

    /// <summary>
    /// Holds the running countdown instance so ChangeState, PlayerTurn and EndRound can stop that
    /// same coroutine; ChangeState stops the old one before starting a new one, so at most one
    /// runs.
    /// </summary>
    IEnumerator timeout;
    /// <summary>
    /// Set by ChangeState to the defender during a defence state and to the queue player otherwise;
    /// the countdown charges its timeouts to this player.
    /// </summary>
    RemotePlayer turnPlayer;
    /// <summary>
    /// Limits the countdown warning to one message per countdown; it is reset when a countdown ends
    /// or when the timed player answers.
    /// </summary>
    bool isTimeoutNotificationSent;
    int leftTime;
    /// <summary>
    /// A counter shared by every numbered broadcast, including countdown warnings and removals; it
    /// starts at 0, so the start message is number 1.
    /// </summary>
    int msgNo;
    /// <summary>
    /// The number of the ChangeState message that the active player must echo back. PlayerTurn sets
    /// it to 0 after accepting a turn, so a second turn with the same number is refused.
    /// </summary>
    int waitForMessageNo;
    /// <summary>
    /// The engine's id for the turn it waits for, handed back with the player's turn.
    /// </summary>
    int brokerMsgId;
    public OpenTable openTable;
    /// <summary>
    /// Every registered broadcast in send order; the first entry is the start message, which
    /// JoinActiveTable reads by position.
    /// </summary>
    public List<RegisteredMessage> history;
    /// <summary>
    /// List order is seat order: engine orders name seats as indexes into this list, and the shown
    /// code only appends to it.
    /// </summary>
    public List<RemotePlayer> remotePlayers = new List<RemotePlayer>();
    int playerIdCounter = Const.PLAYER_ID_START_NUMBER;

    [Header("Info")]
    public int nPlayers;
    /// <summary>
    /// Refreshed once a minute by CheckTableIsAlive as the count of players that have not left.
    /// </summary>
    public int nActivePlayers;
    public int lifeMinutes;

    //-----------------------------------------------------------------------
    // start table
    //-----------------------------------------------------------------------
    public void StartTable(OpenTable _openTable)
    {
        // The OpenTable is linked to this table before any player or engine exists.
        openTable = _openTable;
        openTable.SetServerTable(this);
        history = new List<RegisteredMessage>();
        id = openTable.id;
        name = openTable.name;
        rules = openTable.rules;

        // create players
        foreach (JoinedPlayer joinedPlayer in openTable.joinedPlayers)
        {
            // Players are created in joined order, which fixes their seats and their ids.
            CreateRemotePlayer(joinedPlayer.conn, joinedPlayer.nickname);
        }

        // start game
        gameEngine = gameObject.AddComponent<GameEngine>();
        List<Player> players = new List<Player>();
        foreach (RemotePlayer remotePlayer in remotePlayers)
        {
            players.Add(remotePlayer.player);
        }
        // The start message is sent before the engine starts, so it takes number 1 and the first
        // history slot ahead of any engine order.
        SendStartGame();
        // Nicknames go to the engine in seat order, so engine seat N matches remotePlayers[N].
        gameEngine.StartGame(players.ConvertAll(player => player.nickname).ToArray(), rules, this, Const.PAUSE_MIDDLE);
        // This is the player count the rules ask for, not the number of joined players.
        nPlayers = rules.nPlayers;

        StartCoroutine( CheckTableIsAlive() );
    }

    //-----------------------------------------------------------------------
    // join active table
    //-----------------------------------------------------------------------
    public void JoinActiveTable(JoinedPlayer joinedPlayer)
    {
        // A late joiner gets a copy of the whole history, so it replays every message already
        // sent, in order; its start message is a copy that holds its own id, and the history keeps
        // its own.
        RemotePlayer remotePlayer = CreateRemotePlayer(joinedPlayer.conn, joinedPlayer.nickname);
        // The buffer is replaced right after CreateRemotePlayer adds the player, so no broadcast
        // can fall between joining and copying.
        remotePlayer.buffer = new List<RegisteredMessage>(history);

        // Relies on history[0] being the start message written by SendStartGame.
        ServerMessage.StartGame msgStartGame = (ServerMessage.StartGame)remotePlayer.buffer[0].message;
        // The copied playersId and playerNames list only the players seated at the start, not the
        // late joiner.
        ServerMessage.StartGame ownStartGame = new ServerMessage.StartGame { msgNo = msgStartGame.msgNo, playerId = remotePlayer.player.id, rules = msgStartGame.rules, playersId = msgStartGame.playersId, playerNames = msgStartGame.playerNames };
        remotePlayer.buffer[0] = new RegisteredMessage(msgStartGame.msgNo, ServerMessage.StartGameId, ownStartGame);

        remotePlayer.CheckBuffer();
    }

    IEnumerator CheckTableIsAlive()
    {
        bool isCheck = true;
        while (isCheck)
        {
            // One check per minute; lifeMinutes counts these checks, so the table is destroyed at
            // the 181st check, about three hours after it started.
            yield return new WaitForSeconds(60);

            int n = 0;
            foreach (RemotePlayer remotePlayer in remotePlayers)
            {
                if (!remotePlayer.player.isLeave)
                {
                    n++;
                }
            }
            nActivePlayers = n;
            lifeMinutes++;
            if (lifeMinutes >180)
            {
                MasterServer.instance.DestroyTable(this);
            }
        }
    }

    /// <summary>
    /// Pre-increment, so the first id handed out is PLAYER_ID_START_NUMBER + 1 and ids never repeat
    /// within a table.
    /// </summary>
    int GetNextPlayerId()
    {
        playerIdCounter++;
        return playerIdCounter;
    }

    //-----------------------------------------------------------------------
    // create remote player
    //-----------------------------------------------------------------------
    public RemotePlayer CreateRemotePlayer(NetworkConnection conn, string nickname)
    {
        GameObject prefab = MasterServer.instance.remotePlayerPrefab;
        // The player object is parented to the table and named after its nickname.
        GameObject go = Instantiate(prefab, transform);
        RemotePlayer remotePlayer = go.GetComponent<RemotePlayer>();
        go.name = nickname;
        remotePlayer.Set(conn, GetNextPlayerId(), nickname, this);
        // Appending to the list makes the new player's seat equal to its index.
        remotePlayers.Add(remotePlayer);
        return remotePlayer;
    }

    //-----------------------------------------------------------------------
    // reconnect client
    //-----------------------------------------------------------------------
    public void ClientReconnect(NetworkConnection conn, int playerId)
    {
        // Only the connection is swapped; the buffer, timeout counters and seat stay. The id must
        // belong to this table, because a miss returns null.
        GetRemotePlayer(playerId).conn = conn;
    }

    //-----------------------------------------------------------------------
    // engine orders: seats are indexes in remotePlayers
    //-----------------------------------------------------------------------
    public void AddOrder(EngineOrder engineOrder)
    {
        object order = engineOrder.order;
        // Order types not listed here are ignored.
        switch (engineOrder.type)
        {
            case EngineOrder.StartRoundId: StartRound(((StartRoundOrder)order).playPile); break;
            case EngineOrder.SetTrumpId: SetTrump(((SetTrumpOrder)order).trump); break;
            case EngineOrder.CheckReshuffleId: CheckReshuffle(); break;
            case EngineOrder.ReshuffleId: Reshuffle(GetSeatPlayer(((ReshuffleOrder)order).initiatorSeatNo)); break;
            case EngineOrder.ShowCardId: ShowCard(GetSeatPlayer(((ShowCardOrder)order).seatNo).id, ((ShowCardOrder)order).cardId); break;
            case EngineOrder.SetStatusWithoutTrumpsId: SetStatusWithoutTrumps(); break;
            case EngineOrder.MoveId: Move(((MoveOrder)order).sourcePileId, ((MoveOrder)order).cardId, ((MoveOrder)order).targetPileId); break;
            case EngineOrder.DefenceId: Defence(((DefenceOrder)order).sourcePileId, ((DefenceOrder)order).cardId, ((DefenceOrder)order).address); break;
            case EngineOrder.ChangeStateId:
                ChangeStateOrder changeState = (ChangeStateOrder)order;
                // Stored before ChangeState runs, so the turn that answers this state reaches the
                // engine with this id.
                brokerMsgId = changeState.brokerMsgId;
                ChangeState(changeState.setPlayerActive, GetSeatPlayer(changeState.queueSeatNo), changeState.state, GetSeatPlayer(changeState.defenderSeatNo), changeState.isTransferAvailable);
                break;
            case EngineOrder.EndRoundId: EndRound(((EndRoundOrder)order).state, GetSeatPlayer(((EndRoundOrder)order).durakSeatNo), ((EndRoundOrder)order).isEpaulettes); break;
        }
    }

    Player GetSeatPlayer(int seatNo)
    {
        // A negative seat means no player and gives null, which EndRound turns into durakId -1;
        // any other seat must be below remotePlayers.Count.
        return seatNo < 0 ? null : remotePlayers[seatNo].player;
    }

    //-----------------------------------------------------------------------
    // start round
    //-----------------------------------------------------------------------
    public void StartRound(List<Card> playPile)
    {
        ServerMessage.StartRound msg = new ServerMessage.StartRound();
        msg.msgNo = GetMsgNo();
        Card[] cards = new Card[playPile.Count];
        for(int i = 0; i < playPile.Count; i++)     // serializing problem - can't serialize lists
        {
            cards[i] = playPile[i];
        }
        msg.playPile = cards;
        SendRegistredMessage(msg.msgNo, ServerMessage.StartRoundId, msg);
    }

    //-----------------------------------------------------------------------
    // set trump
    //-----------------------------------------------------------------------
    public void SetTrump(string _trump)
    {
        ServerMessage.SetTrump msg = new ServerMessage.SetTrump();
        msg.msgNo = GetMsgNo();
        msg.trump = _trump;
        SendRegistredMessage(msg.msgNo, ServerMessage.SetTrumpId, msg);
    }

    //-----------------------------------------------------------------------
    // check reshuffle
    //-----------------------------------------------------------------------
    public void CheckReshuffle()
    {
        // When reshuffleSameSuit is off, nothing is sent and no message number is used.
        if (rules.reshuffleSameSuit)
        {
            ServerMessage.EmptyWithNo msg = new ServerMessage.EmptyWithNo();
            msg.msgNo = GetMsgNo();
            SendRegistredMessage(msg.msgNo, ServerMessage.CheckReshuffleId, msg);
        }
    }

    //-----------------------------------------------------------------------
    // reshuffle by player demand
    //-----------------------------------------------------------------------
    public void PlayerDemandReshuffle(ClientMessage.DemandReshuffle msg)
    {
        ServerMessage.RecieveMessageConfirm confirm = new ServerMessage.RecieveMessageConfirm();
        RemotePlayer player = GetRemotePlayer(msg.playerId);

        // Confirms receipt to the requesting player and hands the demand to the engine with the
        // player's seat; the engine's Reshuffle order then goes to every player.
        player.conn.Send(ServerMessage.ReceiveMessageConfirmId, confirm);
        // The seat is the player's index in remotePlayers, matching the seats used in engine
        // orders.
        gameEngine.Reshuffle(remotePlayers.IndexOf(player));
    }

    //-----------------------------------------------------------------------
    // reshuffle
    //-----------------------------------------------------------------------
    public void Reshuffle(Player initiator)
    {
        ServerMessage.Reshuffle msg = new ServerMessage.Reshuffle();
        msg.msgNo = GetMsgNo();
        SendRegistredMessage(msg.msgNo, ServerMessage.ReshuffleId, msg);
    }

    //-----------------------------------------------------------------------
    // show card (need to show trump card if it is hidden)
    //-----------------------------------------------------------------------
    public void ShowCard(int playerId, int cardId)
    {
        Debug.Log("ShowCard");
        ServerMessage.ShowCard msg = new ServerMessage.ShowCard();
        msg.msgNo = GetMsgNo();
        msg.playerId = playerId;
        msg.cardId = cardId;
        SendRegistredMessage(msg.msgNo, ServerMessage.ShowCardId, msg);
    }

    //-----------------------------------------------------------------------
    // set without trumps status
    //-----------------------------------------------------------------------
    public void SetStatusWithoutTrumps()
    {
        ServerMessage.EmptyWithNo msg = new ServerMessage.EmptyWithNo();
        msg.msgNo = GetMsgNo();
        SendRegistredMessage(msg.msgNo, ServerMessage.SetStatusWithoutTrumpsId, msg);
    }

    //-----------------------------------------------------------------------
    // move
    //-----------------------------------------------------------------------
    public void Move(int sourcePileId, int cardId, int targetPileId)
    {
        ServerMessage.Move msg = new ServerMessage.Move();
        msg.msgNo = GetMsgNo();
        msg.sourcePileId = sourcePileId;
        msg.cardId = cardId;
        msg.targetPileId = targetPileId;
        SendRegistredMessage(msg.msgNo, ServerMessage.MoveId, msg);
    }

    //-----------------------------------------------------------------------
    // defence
    //-----------------------------------------------------------------------
    public void Defence(int sourcePileId, int cardId, int address)
    {
        ServerMessage.Defence msg = new ServerMessage.Defence();
        msg.msgNo = GetMsgNo();
        msg.sourcePileId = sourcePileId;
        msg.cardId = cardId;
        msg.address = address;
        SendRegistredMessage(msg.msgNo, ServerMessage.DefenceId, msg);
    }

    //-----------------------------------------------------------------------
    // change state
    //-----------------------------------------------------------------------
    public void ChangeState(bool setPlayerActive, Player queue, State state, Player defender, bool isTransferAvailable)
    {
        ServerMessage.ChangeState msg = new ServerMessage.ChangeState();
        msg.msgNo = GetMsgNo();
        msg.isPlayerActive = setPlayerActive;
        // Both queue and defender are dereferenced, so both seats must be non-negative for this
        // order.
        msg.queuePlayerId = queue.id;
        msg.gameState = (int)state;
        msg.defenderId = defender.id;
        msg.isTransferAvailable = isTransferAvailable;
        SendRegistredMessage(msg.msgNo, ServerMessage.ChangeStateId, msg);

        // The player whose move it is answers with this message's number within the countdown.
        if (setPlayerActive)
        {
            // PlayerTurn accepts only this number; a countdown warning sent later takes a new
            // number, which does not replace it.
            waitForMessageNo = msg.msgNo;
            // During a defence the defender is timed; otherwise the queue player is timed.
            turnPlayer = GetRemotePlayer(GameState.isDefence(state) ? defender : queue);
            // Any running countdown is stopped first, so each new active state restarts the timer
            // from full.
            if (timeout != null)
            {
                StopCoroutine(timeout);
            }
            timeout = CountPlayerTimeout();
            StartCoroutine(timeout);
        }
    }

    //-----------------------------------------------------------------------
    // get msg number
    //-----------------------------------------------------------------------
    int GetMsgNo()
    {
        msgNo++;
        return msgNo;
    }

    //-----------------------------------------------------------------------
    // count player timeout
    //-----------------------------------------------------------------------
    IEnumerator CountPlayerTimeout()
    {
        int turnTime = 0;
        // timeoutCount holds consecutive timeouts, because an accepted turn from the timed player
        // resets it. After two in a row the player gets 3 seconds and the bank is ignored; with
        // turnTimeout 5, 3 − 5 is negative, so the bank is not drawn down either.
        if (turnPlayer.timeoutCount >= 2)    // if third timeout
        {
            turnTime = 3;
        }
        else
        {
            // turnTimeout plus the banked seconds: with turnTimeout 5 and a bank of 6, the player
            // gets 11.
            turnTime = turnTimeout + turnPlayer.timeoutBank;
        }

        leftTime = turnTime;
        // leftTime counts down to 0 inclusive with a one-second wait on each pass, so the timeout
        // fires after turnTime + 1 seconds.
        while (leftTime >= 0)
        {
            // The warning is sent once, on the first pass with at most 7 seconds left; with
            // turnTimeout 5 and a bank of 2 or less, it goes out at once with the full time.
            if (!isTimeoutNotificationSent && leftTime <= 7)  // left 7 second
            {
                isTimeoutNotificationSent = true;
                ServerMessage.TimeoutCountdown msg = new ServerMessage.TimeoutCountdown();
                msg.time = leftTime;
                msg.msgNo = GetMsgNo();
                SendRegistredMessage(msg.msgNo, ServerMessage.TimeoutCountdownId, msg);
            }

            yield return new WaitForSeconds(1);

            // Bank seconds are spent in the final passes: turnTime 11 with turnTimeout 5
            // decrements the bank when leftTime is 5 down to 0, six times, taking a bank of 6 to
            // 0.
            if (turnTime - turnTimeout > leftTime)
            {
                turnPlayer.timeoutBank--;
            }
            leftTime--;
        }

        // Cleared so the next countdown can warn again.
        isTimeoutNotificationSent = false;
        // The fourth timeout in a row removes the player, once; at every other timeout the engine
        // plays the timed-out turn.
        turnPlayer.timeoutCount++;
        if (turnPlayer.timeoutCount == 4) // playerTable is leave by timeout
        {
            PlayerLeaveTable(turnPlayer, true);
        }
        else
        {
            gameEngine.PlayerTimeout();
        }
    }

    //-----------------------------------------------------------------------
    // convert player to remote player
    //-----------------------------------------------------------------------
    RemotePlayer GetRemotePlayer(Player player)
    {
        // Matches by reference and returns null when the player is not seated at this table.
        foreach (RemotePlayer remotePlayer in remotePlayers)
        {
            if (player == remotePlayer.player)
            {
                return remotePlayer;
            }
        }
        return null;
    }

    //-----------------------------------------------------------------------
    // end round
    //-----------------------------------------------------------------------
    public void EndRound(State state, Player playerDurak, bool isEpaulettes)
    {
        ServerMessage.EndRound msg = new ServerMessage.EndRound();
        msg.msgNo = GetMsgNo();
        msg.durakId = playerDurak == null ? -1 : playerDurak.id;
        msg.state = (int)state;
        msg.isEpaulettes = isEpaulettes;
        SendRegistredMessage(msg.msgNo, ServerMessage.EndRoundId, msg);
        // The countdown is stopped whatever state ends the round, so no timeout fires after the
        // round ends.
        if (timeout != null)
        {
            StopCoroutine(timeout);
        }
        // A finished game deals again at the table; a table its opponents left closes.
        if (state == State.EndOfGame)
        {
            StartCoroutine(StartNextGame());
        }
        else
        {
            StartCoroutine(CloseTable());
        }
    }

    //-----------------------------------------------------------------------
    // close table after end round
    //-----------------------------------------------------------------------
    IEnumerator CloseTable()
    {
        yield return new WaitForSeconds(30);
        MasterServer.instance.DestroyTable(this);
    }

    //-----------------------------------------------------------------------
    // start next round
    //-----------------------------------------------------------------------
    IEnumerator StartNextGame()
    {
        // The engine starts the next game 5 seconds after the EndRound message.
        yield return new WaitForSeconds(5);
        gameEngine.StartNextGame();
    }

    //-----------------------------------------------------------------------
    // send registred message
    //-----------------------------------------------------------------------
    void SendRegistredMessage(int msgNo, short msgID, MessageBase msg)
    {
        Debug.Log("SendRegistredMessage " + msgNo + ", msgID = " + msgID);
        // One RegisteredMessage instance is shared by every buffer and by the history.
        RegisteredMessage rMsg = new RegisteredMessage(msgNo, msgID, msg);

        // Every seated player gets the message, including players marked as left.
        foreach (RemotePlayer remotePlayer in remotePlayers)
        {
            remotePlayer.PutMessageInBuffer(rMsg);
        }
        history.Add(rMsg);
    }

    //-----------------------------------------------------------------------
    // send start message
    //-----------------------------------------------------------------------
    /// <summary>
    /// Each player gets the start with its own id; the history keeps one copy for late joiners.
    /// </summary>
    void SendStartGame()
    {
        // All per-player copies share one number, so each player sees the same sequence.
        int startMsgNo = GetMsgNo();
        RegisteredMessage rMsg = null;
        foreach (RemotePlayer remotePlayer in remotePlayers)
        {
            ServerMessage.StartGame msg = new ServerMessage.StartGame();
            msg.msgNo = startMsgNo;
            msg.playerId = remotePlayer.player.id;
            // Rules travel as JSON text; playersId and playerNames are in seat order.
            msg.rules = JsonUtility.ToJson(rules);
            msg.playersId = remotePlayers.ConvertAll(player => player.player.id).ToArray();
            msg.playerNames = remotePlayers.ConvertAll(player => player.player.nickname).ToArray();
            rMsg = new RegisteredMessage(startMsgNo, ServerMessage.StartGameId, msg);
            remotePlayer.PutMessageInBuffer(rMsg);
        }
        // The history keeps the copy made for the last seated player, which is why JoinActiveTable
        // replaces its playerId.
        history.Add(rMsg);
    }

    //-----------------------------------------------------------------------
    // player turn
    //-----------------------------------------------------------------------
    public void PlayerTurn(ClientMessage.Turn msg)
    {
        ServerMessage.RecieveMessageConfirm confirmMsg = new ServerMessage.RecieveMessageConfirm();
        // The sender must be seated here; an unknown id yields null, which fails when the
        // confirmation is sent.
        RemotePlayer remotePlayer = GetRemotePlayer(msg.playerId);

        Debug.Log("PlayerTurn, type = " + msg.type);
        // A turn is accepted only if it echoes the number of the ChangeState that activated a
        // player.
        if (waitForMessageNo == msg.msgNo)
        {
            confirmMsg.isConfirmed = true;
            waitForMessageNo = 0;

            // The countdown is stopped only when the timed player itself answers.
            if (remotePlayer == turnPlayer)
            {
                isTimeoutNotificationSent = false;
                if (timeout != null)
                {
                    StopCoroutine(timeout);
                }
                remotePlayer.timeoutCount = 0;
                // Each answered turn adds 3 seconds while the bank is at most 12, so the bank tops
                // out at 15: 12 becomes 15, and 13 stays 13.
                if (remotePlayer.timeoutBank <=12)
                {
                    remotePlayer.timeoutBank += 3;
                }
            }
        }
        else
        {
            Debug.Log("Wrong msgNo!" + msg.msgNo);
            confirmMsg.isConfirmed = false;
        }

        // The confirmation goes back before the engine acts, for both accepted and refused turns;
        // a refused turn never reaches the engine.
        remotePlayer.conn.Send(ServerMessage.ReceiveMessageConfirmId, confirmMsg);
        if (confirmMsg.isConfirmed)
        {
            HandTurnToEngine(msg);
        }
    }

    //-----------------------------------------------------------------------
    // get remote player
    //-----------------------------------------------------------------------
    public RemotePlayer GetRemotePlayer(int playerId)
    {
        // Returns null when no seated player has this id.
        return remotePlayers.Find(remotePlayer => remotePlayer.player.id == playerId);
    }

    /// <summary>
    /// Turn types are the TurnCommand ids: pass, take, attack, transfer, defend.
    /// </summary>
    void HandTurnToEngine(ClientMessage.Turn msg)
    {
        // cardID and address are used only by the card-playing commands, and unknown types are
        // dropped.
        switch (msg.type)
        {
            // This is the brokerMsgId saved by the latest ChangeState order.
            case TurnCommand.bitoTurnId: gameEngine.GameTurnBito(brokerMsgId); break;
            case TurnCommand.takeTurnId: gameEngine.GameTurnTake(brokerMsgId); break;
            case TurnCommand.atackTurnId: gameEngine.GameTurnAtack(msg.cardID, brokerMsgId); break;
            case TurnCommand.transferTurnId: gameEngine.GameTurnTransfer(msg.cardID, brokerMsgId); break;
            case TurnCommand.defendTurnId: gameEngine.Defence(msg.cardID, msg.address, brokerMsgId); break;
        }
    }

    //-----------------------------------------------------------------------
    // get card by id
    //-----------------------------------------------------------------------
    Card GetPlayerCard(int cardId, Player player)
    {
        // A linear search of the player's hand that returns null when the card is not held.
        foreach (Card card in player.cards)
        {
            if (card.id == cardId)
            {
                return card;
            }
        }
        return null;
    }

    //-----------------------------------------------------------------------
    // player leave from table
    //-----------------------------------------------------------------------
    public void PlayerLeaveTable(int playerId)
    {
        // A voluntary leave passes false, so the player stays seated in the engine and is not
        // removed.
        PlayerLeaveTable(GetRemotePlayer(playerId), false);
    }

    /// <summary>
    /// The player is told with LeaveConfirm and its messages stop; its turns time out and the
    /// engine plays them. A removal by timeout is its turn, which the engine plays at once.
    /// </summary>
    void PlayerLeaveTable(RemotePlayer remotePlayer, bool isDisconnectByTimeout)
    {
        // isLeave is set first, so CheckTableIsAlive stops counting the player.
        remotePlayer.player.isLeave = true;
        ServerMessage.LeaveConfirm msg = new ServerMessage.LeaveConfirm();
        msg.isDisconnectByTimeout = isDisconnectByTimeout;
        remotePlayer.conn.Send(ServerMessage.LeaveConfirmId, msg);
        remotePlayer.StopMessage();
        if (isDisconnectByTimeout)
        {
            RemovePlayer(remotePlayer.player.id);
        }
    }

    void RemovePlayer(int playerId)
    {
        // The engine drops the player before the removal notice is broadcast under a new message
        // number.
        gameEngine.RemovePlayerByTimeout();

        ServerMessage.PlayerRemovedByTimeout msg = new ServerMessage.PlayerRemovedByTimeout();
        msg.playerId = playerId;
        msg.msgNo = GetMsgNo();
        SendRegistredMessage(msg.msgNo, ServerMessage.PlayerRemovedByTimeoutId, msg);
    }
}
