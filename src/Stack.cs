using UnityEngine;

/// <summary>
/// Cards lying on one another: the deck, the trump card under it, the discard pile. rotation sets
/// the side they show, e.g. (0, 180, 0) face down.
/// </summary>
public class Stack : CardSetControl
{
    public Vector3 rotation;

    public override void Add(CardControl cardControl, bool isSet)
    {
        cardControl.gameObject.SetActive(true);
        cardControls.Add(cardControl);
        cardControl.transform.SetParent(transform);
        cardControl.SetPosition(isSet, Vector3.zero, Quaternion.Euler(rotation), true);
    }

    public override void Move(CardControl cardControl, CardSetControl targetPile)
    {
        cardControls.Remove(cardControl);
        targetPile.Add(cardControl, false);
    }
}
