/*
 * Connects the card table view to whichever game logic is active: the local GameEngine in
 * single-player, or the ClientControl sender in multiplayer. Player actions leave through the turn
 * methods, while engine orders come in through AddOrder, wait in a list, and are applied to the
 * Table one at a time by a coroutine that honours each order's delays. SetSingle or SetMultiplayer
 * must run first, because they fill the table, engine and client references the other methods use.
 * In single-player the game is saved to PlayerPrefs on state changes, and the save is deleted once
 * a round ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BoardBroker : MonoBehaviour, IOrderReceiver
{
    List<Card> startPlayPile;

    /// <summary>
    /// Pending orders, oldest first. The order being handled stays at index 0 until it has been
    /// applied and its delays have passed, so orders added meanwhile queue up behind it.
    /// </summary>
    public List<EngineOrder> engineOrders = new List<EngineOrder>();
    /// <summary>
    /// True while a HandleOrders coroutine is running, so AddOrder never starts a second one.
    /// </summary>
    public bool isOrdersHandling;
    Table table;
    public bool isSingle;
    GameEngine gameEngine;
    /// <summary>
    /// While true, PauseTime returns a very short pause. It is cleared by SetSingle and by every
    /// StartRound order.
    /// </summary>
    bool isQuikFinish;
    ClientControl clientControl;

    public void SetMultiplayer()
    {
        isSingle = false;
        table = GameManager.instance.table;
        clientControl = GetComponent<ClientControl>();
    }

    public void SetSingle()
    {
        isSingle = true;
        table = GameManager.instance.table;
        gameEngine = GameManager.instance.gameEngine;
        isQuikFinish = false;
    }

    public void StartSingleGame(string[] playerNames, Rules rules)
    {
        SetSingle();
        // PauseTime is read once here and passed to the engine as a single value.
        gameEngine.StartGame(playerNames, rules, this, PauseTime());
    }

    public void LoadSingleGame()
    {
        SetSingle();
        string jsonData = PlayerPrefs.GetString(Key.save);
        Debug.Log("jsonload:" + jsonData);
        // The same snapshot restores the table view first and then the engine.
        Snapshot snapshot = JsonUtility.FromJson<Snapshot>(jsonData);
        table.ApplySnapshot(snapshot);
        gameEngine.LoadGame(snapshot, this, PauseTime());
    }

    void SaveGame()
    {
        string json = JsonUtility.ToJson(gameEngine.GetSnapshot());
        Debug.Log("jsonSave:" + json);
        PlayerPrefs.SetString(Key.save, json);
    }

    public void AddOrder(EngineOrder engineOrder)
    {
        Debug.Log("AddOrder " + engineOrder.type +
            ", delayBefore = " + engineOrder.delayBefore +
            ", delayAfter = " + engineOrder.delayAfter);
        engineOrders.Add(engineOrder);
        // If the loop is already running, it will reach the new order because it checks Count
        // again on every pass.
        if (!isOrdersHandling)
        {
            StartCoroutine(HandleOrders());
        }
    }

    IEnumerator HandleOrders()
    {
        isOrdersHandling = true;
        while (engineOrders.Count > 0)
        {
            // The order is read without being removed, so a non-empty list still means handling is
            // in progress.
            EngineOrder engineOrder = engineOrders[0];
            if (engineOrder.delayBefore != 0)
            {
                yield return new WaitForSeconds(engineOrder.delayBefore);
            }

            ApplyOrder(engineOrder.type, engineOrder.order);
            if (engineOrder.delayAfter != 0)
            {
                yield return new WaitForSeconds(engineOrder.delayAfter);
            }
            // Removal happens only after delayAfter has passed. For example, an order with
            // delayBefore 1 and delayAfter 0.3 holds the queue for 1.3 seconds in total.
            engineOrders.RemoveAt(0);
        }
        isOrdersHandling = false;
    }

    void ApplyOrder(short type, object order)
    {
        Debug.Log("Apply order, type = " + type);
        switch (type)
        {
            case EngineOrder.StartRoundId:
                isQuikFinish = false;
                // Only multiplayer shows a waiting panel that the start of a round closes.
                if (!isSingle) GameManager.instance.waitingPanel.Close();
                StartRoundOrder startRoundOrder = order as StartRoundOrder;
                Debug.Log("Apply StartRoundOrder, startRoundOrder.playPile.Count = " + startRoundOrder.playPile.Count);
                table.StartRound(startRoundOrder.playPile);
                break;
            case EngineOrder.SetTrumpId:
                SetTrumpOrder setTrumpOrder = order as SetTrumpOrder;
                table.SetTrump(setTrumpOrder.trump);
                table.SetHands();
                break;
            case EngineOrder.CheckReshuffleId:
                table.CheckReshuffle();
                break;
            case EngineOrder.ReshuffleId:
                ReshuffleOrder reshuffleOrder = order as ReshuffleOrder;
                table.Reshuffle(reshuffleOrder.initiatorSeatNo);
                break;
            case EngineOrder.ShowCardId:
                ShowCardOrder showCardOrder = order as ShowCardOrder;
                table.ShowCard(showCardOrder.seatNo, showCardOrder.cardId);
                break;
            case EngineOrder.SetStatusWithoutTrumpsId:
                table.SetStatusWithoutTrumps();
                break;
            case EngineOrder.MoveId:
                MoveOrder moveOrder = order as MoveOrder;
                table.Move(moveOrder.sourcePileId, moveOrder.cardId, moveOrder.targetPileId);
                break;
            case EngineOrder.DefenceId:
                DefenceOrder defenceOrder = order as DefenceOrder;
                table.Defence(defenceOrder.sourcePileId, defenceOrder.cardId, defenceOrder.address);
                break;
            case EngineOrder.ChangeStateId:
                // The save is made before the state change is applied to the table.
                if (isSingle) SaveGame();
                ChangeStateOrder changeStateOrder = order as ChangeStateOrder;
                table.ChangeState(changeStateOrder);
                break;
            case EngineOrder.EndRoundId:
                if (isSingle) SaveGame();
                EndRoundOrder endRoundOrder = order as EndRoundOrder;
                table.EndRound(endRoundOrder.state, endRoundOrder.durakSeatNo, endRoundOrder.isEpaulettes);
                // Once the round has ended, the save is deleted, so LoadSingleGame has nothing to
                // resume.
                if (isSingle) PlayerPrefs.DeleteKey(Key.save);
                break;
            case EngineOrder.PlayerFinishedId:
                PlayerFinishedOrder playerFinishedOrder = order as PlayerFinishedOrder;
                table.PlayerFinished(playerFinishedOrder.seatNo);
                break;
        }
    }

    public void BitoTurn(int brokerMsgId)
    {
        Debug.Log("BitoTurn");
        if (isSingle)
        {
            gameEngine.GameTurnBito(brokerMsgId);
        }
        else
        {
            clientControl.SendTurn(TurnCommand.bitoTurnId, brokerMsgId, 0, 0);
        }
    }

    public void TakeTurn(int brokerMsgId)
    {
        Debug.Log("TakeTurn");
        if (isSingle)
        {
            gameEngine.GameTurnTake(brokerMsgId);
        }
        else
        {
            clientControl.SendTurn(TurnCommand.takeTurnId, brokerMsgId, 0, 0);
        }
    }

    public void AttackTurn(Card card, int brokerMsgId)
    {
        Debug.Log("AtackTurn, card = " + card.index + ", card.id = " + card.id);
        if (isSingle)
        {
            gameEngine.GameTurnAtack(card.id, brokerMsgId);
        }
        else
        {
            clientControl.SendTurn(TurnCommand.atackTurnId, brokerMsgId, card.id, 0);
            // In multiplayer the card is moved on the table straight away, without waiting for an
            // order to come in.
            table.TempMove(card.id);
        }
    }

    public void TransferTurn(Card card, int brokerMsgId)
    {
        Debug.Log("TransferTurn, card = " + card.index + ", card.id = " + card.id);
        if (isSingle)
        {
            gameEngine.GameTurnTransfer(card.id, brokerMsgId);
        }
        else
        {
            clientControl.SendTurn(TurnCommand.transferTurnId, brokerMsgId, card.id, 0);
            table.TempMove(card.id);
        }
    }

    public void DefenceTurn(Card card, int address, int brokerMsgId)
    {
        Debug.Log("DefenceTurn, card = " + card.index + ", address = " + address);
        if (isSingle)
        {
            gameEngine.Defence(card.id, address, brokerMsgId);
        }
        else
        {
            clientControl.SendTurn(TurnCommand.defendTurnId, brokerMsgId, card.id, address);
            // TempDefence shows the defence locally at the same address that was sent.
            table.TempDefence(card.id, address);
        }
    }

    public void ReshuffleTurn(int seatNo)
    {
        Debug.Log("ReshuffleTurn-----------------------");
        if (isSingle)
        {
            gameEngine.Reshuffle(seatNo);
        }
        else
        {
            // The seat number is not sent in multiplayer; all three numeric fields are zero.
            clientControl.SendTurn(TurnCommand.ReshuffleTurnId, 0, 0, 0);
        }
    }

    public void QuickFinishTurn()
    {
        gameEngine.FinishGame();
        // Setting the flag makes later PauseTime calls return 0.02 until the next StartRound order
        // clears it.
        isQuikFinish = true;
    }

    public void NextGame()
    {
        if (isSingle)
        {
            gameEngine.StartNextGame();
        }
    }

    public float PauseTime()
    {
        if (isQuikFinish)
        {
            return 0.02f;
        }
        else
        {
            // GetInt returns 0 when the key is missing, so the default is the slowest setting. 0
            // gives 1 second, 1 gives Const.PAUSE_MIDDLE, and any other value gives 0.3 seconds.
            int speed = PlayerPrefs.GetInt(Key.animationSpeed);
            if (speed == 0)
            {
                return 1;
            }
            else if (speed == 1)
            {
                return Const.PAUSE_MIDDLE;
            }
            else
            {
                return 0.3f;
            }
        }
    }
}
