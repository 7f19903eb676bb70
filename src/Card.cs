/*
 * Stores a card's id, rank and suit; index concatenates rank then suit, so "A" and "S" give "AS".
 */
using System;
using UnityEngine;

[System.Serializable]
public class Card
{
  public int id;
  public string rank;
  public string suit;

  public void Set(int _id, string newRank, string newSuit)
  {
    id = _id;
    rank = newRank;
    suit = newSuit;
  }

  public string index { get { return rank + suit; } }
}
