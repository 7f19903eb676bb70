/*
 * Defines the message ids and MessageBase payloads of a table and game protocol on Unity's UNET
 * NetworkWriter and NetworkReader. Each nested class writes its fields in a fixed order in
 * Serialize and reads them back in the same order in Deserialize, so sender and receiver must
 * share one definition. Integers travel as packed unsigned 32-bit values that are cast back to
 * int, bools and strings go through the writer directly, and arrays go through
 * GeneratedNetworkCode helpers. Messages that carry msgNo always write it first.
 */
using Unity;
using UnityEngine.Networking;

public class ServerMessage
{
  /// <summary>
  /// Every other id is TableListId plus a fixed offset, so changing this one value shifts them all;
  /// the offsets skip +1 and +20 to +26, so no constant here takes 102 or 121 to 127.
  /// </summary>
  public const short TableListId = 101; // 101
  public const short TableJoinedId = TableListId + 2; // 103
  public const short TableStateId = TableListId + 3; // 104
  public const short EnableStartCustomGameId = TableListId + 4; // 105
  public const short LeaveConfirmId = TableListId + 5; // 106
  public const short WrongVersionId = TableListId + 6; // 107
  public const short ReconnectFailedId = TableListId + 7; // 108
  public const short StartGameId = TableListId + 8; // 109
  public const short StartRoundId = TableListId + 9;  // 110
  public const short MoveId = TableListId + 10; // 111
  public const short ChangeStateId = TableListId + 11; // 112
  public const short EndRoundId = TableListId + 12; // 113
  public const short TimeoutCountdownId = TableListId + 13; // 114
  public const short SetTrumpId = TableListId + 14; // 115
  public const short CheckReshuffleId = TableListId + 15; // 116
  public const short ReshuffleId = TableListId + 16; // 117
  public const short ShowCardId = TableListId + 17; // 118
  public const short SetStatusWithoutTrumpsId = TableListId + 18; // 119
  public const short DefenceId = TableListId + 19; // 120
  public const short PlayerRemovedByTimeoutId = TableListId + 27; // 128
  public const short ReceiveMessageConfirmId = TableListId + 28; // 129

  public ServerMessage() { }

  /// <summary>
  /// Has no fields and no Serialize or Deserialize override, so what goes on the wire is whatever
  /// MessageBase itself writes.
  /// </summary>
  public class Empty : MessageBase
  {
    public Empty() { }
  }

  public class TableList : MessageBase
  {
    public int tableId;
    public string tableName;
    public string rules;
    public int nCurrentPlayers;
    public string password;
    public bool isDefault;

    public TableList() { }

    public override void Serialize(NetworkWriter writer)
    {
      // Ints are cast to uint before packing; packed encoding spends fewer bytes on small values,
      // so ids and counts near zero stay short on the wire.
      writer.WritePackedUInt32((uint)tableId);
      writer.Write(tableName);
      writer.Write(rules);
      writer.WritePackedUInt32((uint)nCurrentPlayers);
      writer.Write(password);
      writer.Write(isDefault);
    }

    /// <summary>
    /// Reads must follow exactly the order Serialize writes; swapping two reads of the same kind,
    /// such as tableId and nCurrentPlayers, would silently mix up the values rather than fail.
    /// </summary>
    public override void Deserialize(NetworkReader reader)
    {
      tableId = (int)reader.ReadPackedUInt32();
      tableName = reader.ReadString();
      rules = reader.ReadString();
      nCurrentPlayers = (int)reader.ReadPackedUInt32();
      password = reader.ReadString();
      isDefault = reader.ReadBoolean();
    }
  }

  public class TableJoined : MessageBase
  {
    public bool isJoined;
    public int tableId;
    public int nActivePlayers;
    public int nPlayers;

    public TableJoined() { }

    public override void Serialize(NetworkWriter writer)
    {
      // TableJoined writes its bool first while TableState writes tableId first, so the two
      // layouts are not interchangeable even though they carry similar fields.
      writer.Write(isJoined);
      writer.WritePackedUInt32((uint)tableId);
      writer.WritePackedUInt32((uint)nActivePlayers);
      writer.WritePackedUInt32((uint)nPlayers);
    }

    public override void Deserialize(NetworkReader reader)
    {
      isJoined = reader.ReadBoolean();
      tableId = (int)reader.ReadPackedUInt32();
      nActivePlayers = (int)reader.ReadPackedUInt32();
      nPlayers = (int)reader.ReadPackedUInt32();
    }
  }

  public class TableState : MessageBase
  {
    public int tableId;
    public bool isClosed;
    public int nActivePlayers;
    public int nPlayers;

    public TableState() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)tableId);
      writer.Write(isClosed);
      writer.WritePackedUInt32((uint)nActivePlayers);
      writer.WritePackedUInt32((uint)nPlayers);
    }

    public override void Deserialize(NetworkReader reader)
    {
      tableId = (int)reader.ReadPackedUInt32();
      isClosed = reader.ReadBoolean();
      nActivePlayers = (int)reader.ReadPackedUInt32();
      nPlayers = (int)reader.ReadPackedUInt32();
    }
  }

  public class EnableStartCustomGame : MessageBase
  {
    public bool isEnable;

    public EnableStartCustomGame() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.Write(isEnable);
    }

    public override void Deserialize(NetworkReader reader)
    {
      isEnable = reader.ReadBoolean();
    }
  }


  public class StartGame : MessageBase
  {
    public int msgNo;
    public int playerId;
    public string rules;
    /// <summary>
    /// Ids and names go out as two separate arrays, so pairing them by index depends on the sender
    /// keeping both the same length and order.
    /// </summary>
    public int[] playersId;
    public string[] playerNames;

    public StartGame() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.WritePackedUInt32((uint)playerId);
      writer.Write(rules);
      // The array helpers come from GeneratedNetworkCode rather than NetworkWriter, and
      // Deserialize must call the matching read helpers in the same order: ids first, then names.
      GeneratedNetworkCode._WriteArrayInt32_None(writer, playersId);
      GeneratedNetworkCode._WriteArrayString_None(writer, playerNames);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      playerId = (int)reader.ReadPackedUInt32();
      rules = reader.ReadString();
      playersId = GeneratedNetworkCode._ReadArrayInt32_None(reader);
      playerNames = GeneratedNetworkCode._ReadArrayString_None(reader);
    }
  }

  public class StartRound : MessageBase
  {
    public int msgNo;
    public Card[] playPile;

    public StartRound() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      // Each Card is encoded with its id, rank and suit by the GeneratedNetworkCode card helper,
      // and read back by the matching one.
      GeneratedNetworkCode._WriteArrayCard_None(writer, playPile);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      playPile = GeneratedNetworkCode._ReadArrayCard_None(reader);
    }
  }

  public class SetTrump : MessageBase
  {
    public int msgNo;
    public string trump;

    public SetTrump() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      // The trump goes out as a free string; nothing here checks it against Const.SUITS.
      writer.Write(trump);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      trump = reader.ReadString();
    }
  }

  public class Move : MessageBase
  {
    public int msgNo;
    public int sourcePileId;
    public int cardId;
    public int targetPileId;

    public Move() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.WritePackedUInt32((uint)sourcePileId);
      writer.WritePackedUInt32((uint)cardId);
      writer.WritePackedUInt32((uint)targetPileId);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      sourcePileId = (int)reader.ReadPackedUInt32();
      cardId = (int)reader.ReadPackedUInt32();
      targetPileId = (int)reader.ReadPackedUInt32();
    }
  }

  public class Defence : MessageBase
  {
    public int msgNo;
    public int sourcePileId;
    public int cardId;
    /// <summary>
    /// Same wire layout as Move, four packed integers, with address in the last slot, so only the
    /// message id tells the two apart.
    /// </summary>
    public int address;

    public Defence() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.WritePackedUInt32((uint)sourcePileId);
      writer.WritePackedUInt32((uint)cardId);
      writer.WritePackedUInt32((uint)address);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      sourcePileId = (int)reader.ReadPackedUInt32();
      cardId = (int)reader.ReadPackedUInt32();
      address = (int)reader.ReadPackedUInt32();
    }
  }

  /// <summary>
  /// Carries msgNo and nothing else: one packed integer on the wire.
  /// </summary>
  public class EmptyWithNo : MessageBase
  {
    public int msgNo;

    public EmptyWithNo() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
    }
  }

  public class Reshuffle : MessageBase
  {
    public int msgNo;
    public int initiator;

    public Reshuffle() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.WritePackedUInt32((uint)initiator);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      initiator = (int)reader.ReadPackedUInt32();
    }
  }

  public class ShowCard : MessageBase
  {
    public int msgNo;
    public int playerId;
    public int cardId;

    public ShowCard() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.WritePackedUInt32((uint)playerId);
      writer.WritePackedUInt32((uint)cardId);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      playerId = (int)reader.ReadPackedUInt32();
      cardId = (int)reader.ReadPackedUInt32();
    }
  }

  public class ChangeState : MessageBase
  {
    public int msgNo;
    public bool isPlayerActive;
    public int queuePlayerId;
    public int gameState;
    public int defenderId;
    public bool isTransferAvailable;

    public ChangeState() { }

    /// <summary>
    /// Layout is packed msgNo, a bool, three packed ints with gameState between queuePlayerId and
    /// defenderId, then a bool; moving a field on one side only would shift every later read.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.Write(isPlayerActive);
      writer.WritePackedUInt32((uint)queuePlayerId);
      writer.WritePackedUInt32((uint)gameState);
      writer.WritePackedUInt32((uint)defenderId);
      writer.Write(isTransferAvailable);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      isPlayerActive = reader.ReadBoolean();
      queuePlayerId = (int)reader.ReadPackedUInt32();
      // Read back as a plain int with no range check, so whatever number the sender wrote arrives
      // unchanged.
      gameState = (int)reader.ReadPackedUInt32();
      defenderId = (int)reader.ReadPackedUInt32();
      isTransferAvailable = reader.ReadBoolean();
    }
  }

  public class EndRound : MessageBase
  {
    public int msgNo;
    public int durakId;
    public int state;
    public bool isEpaulettes;

    public EndRound() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      // A negative durakId survives the uint cast: -1 is written as 4294967295, taking more packed
      // bytes than a small id, and the (int) cast in Deserialize turns it back into -1.
      writer.WritePackedUInt32((uint)durakId);
      writer.WritePackedUInt32((uint)state);
      writer.Write(isEpaulettes);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      durakId = (int)reader.ReadPackedUInt32();
      state = (int)reader.ReadPackedUInt32();
      isEpaulettes = reader.ReadBoolean();
    }
  }

  public class TimeoutCountdown : MessageBase
  {
    public int msgNo;
    public int time;

    public TimeoutCountdown() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      // A negative time would round-trip through the uint cast in the same way as a negative
      // durakId.
      writer.WritePackedUInt32((uint)time);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      time = (int)reader.ReadPackedUInt32();
    }
  }

  public class LeaveConfirm : MessageBase
  {
    public bool isDisconnectByTimeout;

    public LeaveConfirm() { }

    public override void Serialize(NetworkWriter writer)
    {
      // One bool and no msgNo, so this message carries no sequence number the way the msgNo
      // messages do.
      writer.Write(isDisconnectByTimeout);
    }

    public override void Deserialize(NetworkReader reader)
    {
      isDisconnectByTimeout = reader.ReadBoolean();
    }
  }

  public class PlayerRemovedByTimeout : MessageBase
  {
    public int msgNo;
    public int playerId;

    public PlayerRemovedByTimeout() { }

    public override void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint)msgNo);
      writer.WritePackedUInt32((uint)playerId);
    }

    public override void Deserialize(NetworkReader reader)
    {
      msgNo = (int)reader.ReadPackedUInt32();
      playerId = (int)reader.ReadPackedUInt32();
    }
  }

  public class RecieveMessageConfirm : MessageBase
  {
    public bool isConfirmed;

    public RecieveMessageConfirm() { }

    public override void Serialize(NetworkWriter writer)
    {
      // One bool and no msgNo, so the confirmation itself doesn't say which numbered message it
      // answers.
      writer.Write(isConfirmed);
    }

    public override void Deserialize(NetworkReader reader)
    {
      isConfirmed = reader.ReadBoolean();
    }
  }
}
