// Stand-in for the game's server: one room, its seated players and its numbered messages. A full
// room runs the project's GameEngine; each order becomes a room message that every player reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Room : IOrderReceiver
{
    public class Seat
    {
        public string guid = Guid.NewGuid().ToString();
        public string nickname;
        public bool isLeave;
    }

    public int id;
    public string name;
    public string password;
    public Rules rules;
    public bool isQuikTable;
    public readonly List<Seat> seats = new List<Seat>();
    public readonly List<Message> messages = new List<Message>();
    public GameEngine engine;
    ChangeStateOrder turn;

    // A seat that was left before the start is free again; a started room takes nobody.
    public bool isFull { get { return engine != null || nJoinedPlayers == rules.nPlayers; } }
    int nJoinedPlayers { get { return seats.Count(s => !s.isLeave); } }

    public ListedRoom ToListed()
    {
        return new ListedRoom { id = id, name = name, isPassword = password != "", rules = rules, isQuikTable = isQuikTable, nJoinedPlayers = nJoinedPlayers };
    }

    void Post(short code, object payload)
    {
        messages.Add(new Message(messages.Count, code, JsonUtility.ToJson(payload)));
    }

    public Seat Join(string nickname)
    {
        var seat = new Seat { nickname = nickname };
        int seatNo = seats.FindIndex(s => s.isLeave);
        if (seatNo < 0) seats.Add(seat); else seats[seatNo] = seat;
        Post(Message.playerJoinedId, new PlayerJoinedMessage(seats.IndexOf(seat), nickname));
        if (isFull)
        {
            engine = new GameObject("Room " + id).AddComponent<GameEngine>();
            engine.StartGame(seats.Select(s => s.nickname).ToArray(), rules, this, Const.PAUSE_MIDDLE);
        }
        return seat;
    }

    public void AddOrder(EngineOrder engineOrder)
    {
        if (engineOrder.order is ChangeStateOrder changeState) turn = changeState;
        string order = engineOrder.order == null || engineOrder.order is string ? "" : JsonUtility.ToJson(engineOrder.order);
        Post(engineOrder.type, new EngineOrderMessage(engineOrder.delayBefore, engineOrder.delayAfter, order));
    }

    /// <summary>
    /// Hands a player's turn to the engine; false when the game is not running, the player left,
    /// it is not that player's turn, the message id is not the one asked for, or the card is not
    /// in the player's hand.
    /// </summary>
    public bool Turn(TurnCommand command)
    {
        int seatNo = seats.FindIndex(s => s.guid == command.playerGuid);
        if (engine == null || seatNo < 0 || seats[seatNo].isLeave || engine.state == State.EndOfGame || engine.state == State.EndOfGameOppLeave) return false;
        if (command.type == TurnCommand.ReshuffleTurnId)
        {
            engine.Reshuffle(seatNo);
            return true;
        }
        int turnSeatNo = GameState.isDefence(turn.state) ? turn.defenderSeatNo : turn.queueSeatNo;
        if (seatNo != turnSeatNo || command.clientMsgId != turn.brokerMsgId) return false;
        bool isCardTurn = command.type >= TurnCommand.atackTurnId && command.type <= TurnCommand.defendTurnId;
        if (isCardTurn && engine.GetCard(engine.GetPlayer(seatNo), command.cardId) == null) return false;
        switch (command.type)
        {
            case TurnCommand.bitoTurnId: engine.GameTurnBito(command.clientMsgId); break;
            case TurnCommand.takeTurnId: engine.GameTurnTake(command.clientMsgId); break;
            case TurnCommand.atackTurnId: engine.GameTurnAtack(command.cardId, command.clientMsgId); break;
            case TurnCommand.transferTurnId: engine.GameTurnTransfer(command.cardId, command.clientMsgId); break;
            case TurnCommand.defendTurnId: engine.Defence(command.cardId, command.address, command.clientMsgId); break;
            default: return false;
        }
        return true;
    }

    /// <summary>
    /// The seat empties for the others; a game left with one player ends.
    /// </summary>
    public void Leave(string guid)
    {
        int seatNo = seats.FindIndex(s => s.guid == guid);
        if (seatNo < 0 || seats[seatNo].isLeave) return;
        seats[seatNo].isLeave = true;
        Post(Message.playerLeaveId, new PlayerLeaveMessage(seatNo));
        if (engine != null && engine.state != State.EndOfGame && seats.Count(s => !s.isLeave) < 2)
        {
            engine.EndOfRound(true);
        }
    }
}
