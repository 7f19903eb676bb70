/*
 * Base for a card container: it holds the ordered cardControls list, and subclasses decide how
 * cards are added, positioned and handed to another set.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CardSetControl : MonoBehaviour
{
    public List<CardControl> cardControls = new List<CardControl> ();

    public abstract void Add(CardControl cardControl, bool isSet);

    public abstract void Move(CardControl cardControl, CardSetControl destinationSet);

    public virtual void ClearCards()
    {
        cardControls.Clear();
    }
}
