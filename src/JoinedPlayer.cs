/*
 * Pairs one client's network connection with the nickname it joined under.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JoinedPlayer {
	public NetworkConnection conn;
	public string nickname;

	public JoinedPlayer(NetworkConnection _conn, string _nickname) {
		conn = _conn;
		nickname = _nickname;
	}
}
