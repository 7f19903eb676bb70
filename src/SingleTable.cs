/*
 * SaveCards joins the index of each card, in list order and with no separator, into one string and
 * stores it under the given PlayerPrefs key. Indexes 3, 12 and 7 are saved as "3127", and an empty
 * list stores an empty string. LoadPlayers returns a new empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleTable : Table
{
    public GameEngine gameEngine;

    //-----------------------------------------------------------------------
    // prepare hands
    //-----------------------------------------------------------------------
    public void PrepareHands(bool isLoad)
    {
    }

    //-----------------------------------------------------------------------
    // load players
    //-----------------------------------------------------------------------
    List<Player> LoadPlayers()
    {
        List<Player> players = new List<Player>();
        return players;
    }

    //-----------------------------------------------------------------------
    // save
    //-----------------------------------------------------------------------
    void SaveGame()
    {
    }

    //-----------------------------------------------------------------------
    // save cards
    //-----------------------------------------------------------------------
    void SaveCards(string pref, List<Card> cards)         // save in player prefs
    {
            string s = "";

            for (int i = 0; i < cards.Count; i++)
            {
                // Each index is appended in its default string form.
                s += cards[i].index;
            }
            PlayerPrefs.SetString(pref, s);
    }
}
