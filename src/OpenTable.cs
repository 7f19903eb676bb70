using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


// 모집중인 게임 테이블. 대문 역할의 Client들이 접속하는 곳   
public class OpenTable : MonoBehaviour {
	public int id;
	public string password;
	public Rules rules;
	public List<JoinedPlayer> joinedPlayers = new List<JoinedPlayer>();

	public bool isWaitingTimeOut = false;
	public bool isLastJoinTimeOut = false;
	IEnumerator lastJoinTimeout;
	public int defaultType;
	public bool isGameInProgress = false;
	public bool isFirstStart = false; // when gameinprogress is false, it means that the table fails to make 


	ServerTable serverTable = null;

	public void Set (int _id, string _name, string _password, Rules _rules, NetworkConnection creator, string nickname, int _defaultType) {
		id = _id;
		gameObject.name = _name;
		password = _password;
		rules = _rules;
		defaultType = _defaultType;

		isFirstStart = true;

        // Only custom tables (defaultType -1) seat their creator at once; default tables open
        // empty.
        if (defaultType == -1) {
            Join(creator, nickname);
		}

		AnnounceTable();
	}

	public void SetServerTable(ServerTable t) {
		serverTable = t;
	}

	void AnnounceTable() {
		for(int i = 0; i < MasterServer.instance.lobbyPlayers.Count; ++i) {
			SendTableProperties(MasterServer.instance.lobbyPlayers[i]);
		}
	}

	public void Join(NetworkConnection connClient, string nickname) {
		JoinedPlayer player = new JoinedPlayer(connClient, nickname);
		joinedPlayers.Add(player);

		//inform client to take the seat
		MasterServer.instance.SendJoinResult(true, connClient, id);

		// refresh state at a lobby
		SendChangeToLobbyPlayers(false);

		// refresh state at the table
		SendChangeToPlayers(joinedPlayers.Count);


		// Before the first start a table waits for every seat, e.g. 4 joined when rules.nPlayers
		// is 4; afterwards two players restart an idle table and later joiners go to the running
		// one.
		if(isFirstStart) {
			if(joinedPlayers.Count == rules.nPlayers) {
				StartGame();
			}  else {
				SendEnableStartCustomGame();
			}
		} else {
			if(!isGameInProgress && joinedPlayers.Count >= 2) {
				StartGame();
			} else if(serverTable != null) {
				serverTable.JoinActiveTable(player);
			}
		}
	}

	void SendEnableStartCustomGame() {
		if(defaultType == -1) {
			ServerMessage.EnableStartCustomGame msgToSend = new ServerMessage.EnableStartCustomGame();
			// The first joined player acts as host: manual start is enabled only once at least two
			// are seated.
			if(joinedPlayers.Count == 1) msgToSend.isEnable = false;
			else if(joinedPlayers.Count >= 2) msgToSend.isEnable = true;
			joinedPlayers[0].conn.Send(ServerMessage.EnableStartCustomGameId, msgToSend);
		}
	}

	/// <summary>
	/// The two timers start a game only together: whichever expires second starts it if at least
	/// two players remain; the first just sets its flag.
	/// </summary>
	IEnumerator CountWaitingTime() {
		yield return new WaitForSeconds(30);
		if(joinedPlayers.Count >= 2 && isLastJoinTimeOut) StartGame();
		else isWaitingTimeOut = true;
	}

	IEnumerator LastJoinTime() {
		yield return new WaitForSeconds(5);
		if(joinedPlayers.Count >= 2 && isWaitingTimeOut) StartGame();
		else isLastJoinTimeOut = true;
	}


	public void StartGame() {
		// Guard keeps repeated calls from Join and the timers from creating a second active table.
		if(!isGameInProgress) {
			isFirstStart = false;
			isGameInProgress = true;
			SendChangeToLobbyPlayers(true);
			MasterServer.instance.CreateActiveTable(this);
		}
	}

	public void Leave(NetworkConnection conn) {
		// Assumes conn is seated; TryRemoveJoinedPlayer checks that before calling.
		joinedPlayers.Remove(GetJoinedPlayer(conn));

		// remove joinedPlayer with matching networkConnection
		// if no player, remove this table
		if(joinedPlayers.Count > 0 || defaultType != -1) {
			SendEnableStartCustomGame();
			SendChangeToPlayers(joinedPlayers.Count);
			SendChangeToLobbyPlayers(false);
		} else {
			//send table closed
			SendChangeToLobbyPlayers(true);
			// close table in a master server
			MasterServer.instance.CloseTable(this);
		}
	}

	// 테이블에 모여있는 사람한테 Broadcasting으로 뿌리는데 
	void SendChangeToPlayers(int nActivePlayers) {
		ServerMessage.TableState msgToSend = new ServerMessage.TableState();
		msgToSend.tableId = id;
		// 아직 시작되지 않은 상태이므로 
		msgToSend.isClosed = false;

		msgToSend.nActivePlayers = nActivePlayers;
		msgToSend.nPlayers = rules.nPlayers;

		foreach(JoinedPlayer player in joinedPlayers) {
			// JoinedPlayer is inform to cleints, it contains nPlayers, table state, occupied seats
			// instead of having no state.
			player.conn.Send(ServerMessage.TableStateId, msgToSend);
		} 
	}

	public JoinedPlayer GetJoinedPlayer(NetworkConnection conn) {
		// find player, return, if does not exit, return null
		foreach(JoinedPlayer player in joinedPlayers) {
			// First match wins; null when the connection is not seated.
			if(player.conn == conn)
				return player;
		}
		return null;
	}

	public void TryRemoveJoinedPlayer(NetworkConnection conn) {
		JoinedPlayer targetPlayer = GetJoinedPlayer(conn);
		if(targetPlayer != null) // exist
		{
			Leave(conn);
		}
	}


	public void SendChangeToLobbyPlayers(bool isClosed) {
		ServerMessage.TableState msgToSend = new ServerMessage.TableState();
		msgToSend.tableId = id;
		msgToSend.isClosed = isClosed;
		msgToSend.nActivePlayers = joinedPlayers.Count;
		msgToSend.nPlayers = rules.nPlayers;

		foreach(NetworkConnection conn in MasterServer.instance.lobbyPlayers) {
			// joinedplayers is to inform clients of seat state, n players, and game state.
			// so it is not required to save option
			conn.Send(ServerMessage.TableStateId, msgToSend); 
		}
	}

	public void SendTableProperties(NetworkConnection conn) {
		ServerMessage.TableList msgToSend = new ServerMessage.TableList();
		msgToSend.tableId = id;
		msgToSend.tableName = gameObject.name;
		msgToSend.rules = JsonUtility.ToJson(rules);
		msgToSend.nCurrentPlayers = joinedPlayers.Count;
		msgToSend.password = password;
		// Any defaultType other than -1 is reported as a default table.
		if(defaultType == -1) msgToSend.isDefault = false;
		else msgToSend.isDefault = true;
		conn.Send(ServerMessage.TableListId, msgToSend);
	}
}
