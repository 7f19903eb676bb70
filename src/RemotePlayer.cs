using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/*
	플레이어 Offline 시 재전송을 위한 클래스
*/
public class RemotePlayer : MonoBehaviour {
	public NetworkConnection conn;
	bool isActive = true;
	public Player player;

	public List<RegisteredMessage> buffer = new List<RegisteredMessage>();

	public int timeoutBank;
	public int timeoutCount;

	public void Set(NetworkConnection connection, 
					int id, string nickname, ITable table) {
		conn = connection;
		player = new Player();
		player.Set(id, nickname);
		timeoutBank = 10;
		timeoutCount = 0;
		// Resends every second, starting after one, until RecieveConfirm drains the buffer.
		InvokeRepeating("CheckBuffer", 1, 1);
	}

	public void StopMessage() {
		isActive = false;
		CancelInvoke();
	}

	/// <summary>
	/// Sent now if connected, kept until confirmed; ignored after StopMessage.
	/// </summary>
	public void PutMessageInBuffer(RegisteredMessage message) {
		if(isActive) {
			buffer.Add(message);
			if(conn.isConnected) conn.Send(message.id, message.message);
		}
	}

	void Send() {
		if(conn.isConnected) {
			// send essage constant is 10
			int sendCountLimit = 10;
			// At most the oldest 10 are resent per tick, e.g. 15 buffered gives 10.
			if(buffer.Count < sendCountLimit) sendCountLimit = buffer.Count;
			for(int i = 0; i < sendCountLimit; ++i) {
				conn.Send(buffer[i].id, buffer[i].message);
			}
		}
	}

	public void CheckBuffer() {
		if(buffer.Count > 0) {
			Send();
		}
	}

	public void RecieveConfirm(int receivedMsgNo) {
		// confirm received message from client about sending number
		// search message with message number, and remove sending retry list
		foreach(RegisteredMessage msg in buffer) {
			if(msg.msgNo == receivedMsgNo) {
				// Returning right after Remove keeps the foreach from continuing over a changed
				// list.
				buffer.Remove(msg);
				return;
			}
		}
	}



}
