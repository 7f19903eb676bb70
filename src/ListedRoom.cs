/*
 * JsonUtility-serializable room list: ListedRoomData holds the rooms array, and each entry has an
 * id, name, password flag, rules and joined-player count.
 */
using UnityEngine;

[System.Serializable]
public class ListedRoomData {
    public ListedRoom[] rooms;
}
[System.Serializable]
public class ListedRoom {
    public int id;
    public string name;
    public bool isPassword;
    public Rules rules;
    public bool isQuikTable;
    public int nJoinedPlayers;
}
