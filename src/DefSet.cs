using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Defence cards, each laid over the attack card at its address; addresses[i] belongs to
/// cardControls[i]. Set nextAddress before Add.
/// </summary>
public class DefSet : CardSetControl
{
    public AtackSet atackSet;
    public List<int> addresses = new List<int>();
    public int nextAddress;

    public override void Add(CardControl cardControl, bool isSet)
    {
        cardControl.gameObject.SetActive(true);
        cardControls.Add(cardControl);
        addresses.Add(nextAddress);
        cardControl.transform.SetParent(transform);

        // Takes the place of the attack card, a little lower and turned, so both stay visible.
        RectTransform attack = atackSet.cardControls[nextAddress].rectTranform;
        cardControl.rectTranform.anchorMin = attack.anchorMin;
        cardControl.rectTranform.anchorMax = attack.anchorMax;
        cardControl.rectTranform.pivot = attack.pivot;
        cardControl.SetPosition(isSet, new Vector3(20, -30, 0), Quaternion.Euler(0f, 0f, -10f), true);
    }

    public override void Move(CardControl cardControl, CardSetControl targetPile)
    {
        int i = cardControls.IndexOf(cardControl);
        cardControls.RemoveAt(i);
        addresses.RemoveAt(i);
        targetPile.Add(cardControl, false);
    }

    public override void ClearCards()
    {
        base.ClearCards();
        addresses.Clear();
    }
}
