using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client side of a table that polls the server over HTTP for room messages, one at a time and in
/// order.
/// </summary>
public class ClientTable : Table
{
    public IEnumerator timeoutEnumerator;
	bool isPlayerLastTurn = false;

	int roomId;
	string playerGuid;
	int nextMsgId = 0;
	bool pauseNextUpdate = false;

	/// <summary>
	/// Hands and table are cleared before polling starts, so the first messages land on an empty
	/// board.
	/// </summary>
	public void Set(int _roomId, string _playerGuid, int _seatNo, Rules _rules)
	{
		Initialize();
		gm.OpenGameboard();
		roomId = _roomId;
		playerGuid = _playerGuid;
		playerSeatNo = _seatNo;
		rules = _rules;

		ClearHands();

		ClearTable();

		StartCoroutine(UpdateRoom());
	}

	public void Set(int _roomId)
	{
		Initialize();
		gm.OpenGameboard();
		roomId = _roomId;
	}

	/// <summary>
	/// Only one request is in flight at a time. After a failed or empty reply, the next request
	/// waits one second.
	/// </summary>
	IEnumerator UpdateRoom()
	{
		var isUpdate = true;
		
		while (isUpdate)
		{
			if (pauseNextUpdate)
			{
				yield return new WaitForSeconds(1);
				pauseNextUpdate = false;
			}
			yield return GetNextMessage();
		}
	}

	/// <summary>
	/// Asks for message number nextMsgId. The number only moves on after a non-empty successful
	/// reply, so a failure retries the same message.
	/// </summary>
	public IEnumerator GetNextMessage()
	{
		var msg = new NextMessageRequest(roomId, nextMsgId);
		string jsonMsg = JsonUtility.ToJson(msg);

		byte[] bytes = System.Text.Encoding.ASCII.GetBytes(jsonMsg);

		UnityWebRequest request = new UnityWebRequest(Const.SITE_ADDRESS + "room/update", "POST");
		request.uploadHandler = new UploadHandlerRaw(bytes);
		request.SetRequestHeader("Content-Type", "application/json");
		DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
		request.downloadHandler = downloadHandler;
		yield return request.SendWebRequest();
		if (request.isNetworkError || request.isHttpError)
		{
			Debug.Log(request.error);
			Debug.Log("response: " + request.downloadHandler.text);
			pauseNextUpdate = true;
		}
		else
		{
			// A body of "null" or an empty body means no new message yet. This is treated like an
			// error and only triggers the pause.
			if (request.downloadHandler.text != "null" && request.downloadHandler.text != "")
			{
				Debug.Log("response: " + request.downloadHandler.text);
				// Advanced before parsing, so the next poll asks for the following message.
				nextMsgId = nextMsgId + 1;

				Message message = JsonUtility.FromJson<Message>(request.downloadHandler.text);
				HandleUpdateResponse(message);
			}
			else
			{
				pauseNextUpdate = true;
			}
		}
	}

	private void HandleUpdateResponse(Message message)
	{
		// Only the player-joined code is acted on; other codes are ignored.
		if (message.code == Message.playerJoinedId) {
			Debug.Log("playerJoinedMessage = " + message.message);
			var playerJoinedMessage = JsonUtility.FromJson<PlayerJoinedMessage>(message.message);
			GetHand(playerJoinedMessage.seatNo).Set(playerJoinedMessage.name);
		}
	}
	
    public void StartGame(ServerMessage.StartGame msg)
    {
        Initialize();
        GameManager.instance.OpenGameboard();

        rules = JsonUtility.FromJson<Rules>(msg.rules);

        isGameOverShown = false;
    }

    public void StartRound(ServerMessage.StartRound msg)
    {
        List<Card> playPile = new List<Card>();
        for (int i = 0; i < msg.playPile.Length; i++)
        {
            playPile.Add(msg.playPile[i]);
        }

        StartRound(playPile);
    }

    public void SetTrump(ServerMessage.SetTrump msg)
    {
        trump = msg.trump;
        GameManager.instance.gameboard.ShowSuit(trump);
    }


    public void Move(ServerMessage.Move msg)
    {
        StopCountdown();
        Move(msg.sourcePileId, msg.cardId, msg.targetPileId);
    }

    public void Defence(ServerMessage.Defence msg)
    {
        StopCountdown();
        Defence(msg.sourcePileId, msg.cardId, msg.address);
    }

    public void Reshuffle(ServerMessage.Reshuffle msg)
    {
    }

    public void ShowCard(ServerMessage.ShowCard msg)
    {
        ShowCard(msg.playerId, msg.cardId);
    }

    public void ChangeState(ServerMessage.ChangeState msg)
    {
    }

    public void EndRound(ServerMessage.EndRound msg)
    {
    }

    public void StartCountdown(ServerMessage.TimeoutCountdown msg)
    {
        if (isPlayerTurn)
        {
            gm.soundManager.PlayTimeout();
        }

        // Outside a defence state the defender's countdown runs; during defence the queue's
        // countdown runs.
        if (!GameState.isDefence(state))
        {
            timeoutEnumerator = defender.CountPlayerTimeout(msg.time);
        }
        else
        {
            timeoutEnumerator = queue.CountPlayerTimeout(msg.time);
        }
        StartCoroutine(timeoutEnumerator);
    }

    /// <summary>
    /// Hides the queue's timer display as well as stopping the coroutine. This does nothing until a
    /// countdown has been started.
    /// </summary>
    void StopCountdown()
    {
        if (timeoutEnumerator != null)
        {
            queue.canvasGroup.alpha = 0f;
            StopCoroutine(timeoutEnumerator);
        }
    }

    public void RemovePlayerByTimeout(ServerMessage.PlayerRemovedByTimeout msg)
    {
    }
}
