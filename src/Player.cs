/*
 * A hand of cards stored as a Pile, plus the seat's nickname and an isLeave flag.
 */
using System;

[Serializable]
public class Player : Pile {
    public string nickname;
    public bool isLeave;

    public void Set(int pileId, string _nickname)
    {
        nickname = _nickname;
        id = pileId;
    }
}
