using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offline table: builds card objects and lays them into piles from engine state.
/// </summary>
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
    // prepare round
    //-----------------------------------------------------------------------
    public void PrepareTable(List<Card> playDeck)
    {
        // Old card objects are cleared first, so a repeated call does not leave duplicates.
        ClearTable();

        for (int i = 0; i < playDeck.Count; i++)
        {
            // Every card starts in the play pile and is registered on the gameboard so
            // GetCardControl can find it by id.
            CardControl control = CreateCardObject(GameManager.instance.prefabClearCard, playPile.transform);
            control.SetCard(playDeck[i], this);
            gm.gameboard.cardControlList.Add(control);
        }
    }

    //-----------------------------------------------------------------------
    // set pile
    //-----------------------------------------------------------------------
    public void SetPile(Pile pile)
    {
        CardSetControl csc = GetSetControl(pile.id);

        // The pile is rebuilt from scratch, in the order of pile.cards.
        csc.cardControls.Clear();
        foreach(Card card in pile.cards)
        {
            csc.Add(GetCardControl(card.id), true);
        }

        // Only the play pile updates the deck counter shown on the board.
        if (csc == playPile)
        {
            GameManager.instance.gameboard.SetNCardsInDeck(playPile.cardControls.Count);
        }
    }

    //-----------------------------------------------------------------------
    // set defence pile
    //-----------------------------------------------------------------------
    public void SetDefPile(List<Card> cards, List<int> addresses)
    {
        // The addresses list must be at least as long as cards; each card takes the address at its
        // own position.
        defSet.cardControls.Clear();
        for (int i = 0; i < cards.Count; i++)
        {
            // The address has to be set before Add, which places the card at that address.
            defSet.nextAddress = addresses[i];
            defSet.Add(GetCardControl(cards[i].id), true);
        }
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
                s += cards[i].index;
            }
            PlayerPrefs.SetString(pref, s);
    }
}
