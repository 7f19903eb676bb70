/*
 * A card list plus an integer id that move orders use to name the pile.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Pile 
{
    public List<Card> cards = new List<Card>();
    public int id;

    public void Set(int _id)
    {
        id = _id;
    }
}
