/*
 * Describes engine instructions: an EngineOrder pairs a short type code with delays before and
 * after it and an untyped payload object, and the other classes here are the payload shapes.
 * Nothing in this file ties a code to a payload class, so whoever reads order must cast it to the
 * class that matches type. The codes 100 to 111 overlap numerically with ServerMessage ids but
 * belong to a separate set, so a code only means something together with the class it came from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EngineOrder
{
  public const short StartRoundId = 100;
  public const short SetTrumpId = 101;
  public const short CheckReshuffleId = 102;
  public const short ReshuffleId = 103;
  public const short ShowCardId = 104;
  public const short SetStatusWithoutTrumpsId = 105;
  public const short MoveId = 106;
  public const short DefenceId = 107;
  public const short ChangeStateId = 108;
  public const short EndRoundId = 109;
  public const short PauseId = 110;
  public const short PlayerFinishedId = 111;

  public short type;
  public float delayBefore;
  public float delayAfter;
  /// <summary>
  /// Any class fits here; a cast to the wrong payload class fails only when a consumer reads it.
  /// </summary>
  public object order;

  public EngineOrder(short _type, float _delayBefore, float _delayAfter, object _order)
  {
    type = _type;
    delayBefore = _delayBefore;
    delayAfter = _delayAfter;
    order = _order;
  }
}

[System.Serializable]
public class StartRoundOrder
{
  public List<Card> playPile;

  public StartRoundOrder(List<Card> _playpile)
  {
    // Copying means later adds or removes on the caller's list leave this order unchanged, but the
    // Card objects are shared, so edits to a card still show through.
    playPile = new List<Card>(_playpile);
  }
}

[System.Serializable]
public class TestStartRoundOrder
{
  /// <summary>
  /// Unlike StartRoundOrder, this uses an array and an empty constructor, so playPile stays null
  /// until it is assigned.
  /// </summary>
  public Card[] playPile;

  public TestStartRoundOrder()
  { }
}

public class SetTrumpOrder
{
  public string trump;

  public SetTrumpOrder(string _trump)
  {
    trump = _trump; 
  }
}

public class ReshuffleOrder
{
  public int initiatorSeatNo;

  public ReshuffleOrder(int _initiatorSeatNo)
  {
    initiatorSeatNo = _initiatorSeatNo;
  }
}

public class ShowCardOrder
{
  public int seatNo;
  public int cardId;

  public ShowCardOrder(int _seatNo, int _cardId)
  {
    seatNo = _seatNo;
    cardId = _cardId;
  }
}

public class MoveOrder
{
  public int sourcePileId;
  public int cardId;
  public int targetPileId;

  public MoveOrder(int _sourcePileId, int _cardId, int _targetPileId)
  {
    sourcePileId = _sourcePileId;
    cardId = _cardId;
    targetPileId = _targetPileId;
  }
}

public class DefenceOrder
{
  public int sourcePileId;
  public int cardId;
  /// <summary>
  /// Takes the place of MoveOrder's target pile id; the other two fields match MoveOrder.
  /// </summary>
  public int address;

  public DefenceOrder(int _sourcePileId, int _cardId, int _address)
  {
    sourcePileId = _sourcePileId;
    cardId = _cardId;
    address = _address;
  }
}

/// <summary>
/// Seats are numbers in startPlayers. brokerMsgId is the id the engine expects back with the turn.
/// </summary>
public class ChangeStateOrder
{
  public bool setPlayerActive;
  public State state;
  public int queueSeatNo;
  public int defenderSeatNo;
  public bool isTransferAvailable;
  public int brokerMsgId;

  public ChangeStateOrder(bool _setPlayerActive, State _state, int _queueSeatNo, int _defenderSeatNo, bool _isTransferAvailable, int _brokerMsgId)
  {
    setPlayerActive = _setPlayerActive;
    state = _state;
    queueSeatNo = _queueSeatNo;
    defenderSeatNo = _defenderSeatNo;
    isTransferAvailable = _isTransferAvailable;
    brokerMsgId = _brokerMsgId;
  }
}

/// <summary>
/// durakSeatNo is -1 for a draw.
/// </summary>
public class EndRoundOrder
{
  public State state;
  public int durakSeatNo;
  public bool isEpaulettes;

  public EndRoundOrder(State _state, int _durakSeatNo, bool _isEpaulettes)
  {
    state = _state;
    durakSeatNo = _durakSeatNo;
    isEpaulettes = _isEpaulettes;
  }
}

public class PlayerFinishedOrder
{
  public int seatNo;

  public PlayerFinishedOrder(int _seatNo)
  {
    seatNo = _seatNo;
  }
}
