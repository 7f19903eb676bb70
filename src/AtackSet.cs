/*
 * Lays out the cards on the table's attack area in two rows of fixed UI anchors. Add makes a card
 * visible, parents it here, appends it and re-lays every card. Move centres a card's anchors and
 * pivot, drops it from this list and hands it to the target set unset. RefreshPosition puts the
 * first anchorCardCount cards in the upper row at anchor height 0.75 and the rest in the lower row
 * at 0.25. Each row steps its x anchors from 0.
 */
using UnityEngine;

public class AtackSet : CardSetControl
{
    Vector3 rotation = new Vector3(0, 0, 0);

    public override void Add(CardControl cardControl, bool isSet)
    {
        cardControl.gameObject.SetActive(true);
        cardControls.Add(cardControl);

        cardControl.transform.SetParent(transform);

        // Moves this set to the end of its parent's children so it draws above its siblings.
        transform.SetAsLastSibling();

        RefreshPosition(isSet);
    }

    public override void Move(CardControl cardControl, CardSetControl targetPile)
    {
        if (cardControl != null)
        {
            cardControl.gameObject.SetActive(true);
            // This set gives cards per-card anchors with a left-edge pivot, so they are reset to
            // the centre before the target set lays them out.
            cardControl.rectTranform.anchorMin = new Vector2(0.5f, 0.5f);
            cardControl.rectTranform.anchorMax = new Vector2(0.5f, 0.5f);
            cardControl.rectTranform.pivot = new Vector2(0.5f, 0.5f);

            cardControls.Remove(cardControl);
            targetPile.Add(cardControl, false);
        }

    }

    /// <summary>
    /// In landscape every card goes in the upper row; in portrait at most 3 go there and the rest
    /// go below. Landscape with 8 cards: step = 0.830 / 7 ≈ 0.119, so x runs from 0 to 0.830.
    /// Portrait with 8 cards: the upper row is at 0, 0.333 and 0.666, and the lower 5 use offset
    /// 0.667 / (8 - 3 - 1) ≈ 0.167, so they run from 0 to 0.667.
    /// </summary>
    public void RefreshPosition(bool isSet)
    {
        float step;
        float offset = 0;
        Vector3 rotation = new Vector3(0, 0, 0);
        int cardCount = cardControls.Count;
        int anchorCardCount;

        if (GameManager.instance.isLandscapeOrientation || cardCount <= 3)
        {
            anchorCardCount = cardCount;
        }
        else
        {
            anchorCardCount = 3;
        }

        // Анкоры верхней строки
        if (GameManager.instance.isLandscapeOrientation)
        {
            if (anchorCardCount <= 6)
            {
                step = 0.167f;
            }
            else
            {
                step = 0.830f / (anchorCardCount - 1);
            }
        }

        else
        {
            step = 0.333f;

            // Анкоры нижней строки
            if (cardCount <= 6)
            {
                offset = 0.333f;
            }
            else
            {
                offset = 0.667f / (cardCount - anchorCardCount - 1);
            }
        }

        float currentAnchor = 0;
        // Расстановка верхней строки
        for (int i = 0; i < anchorCardCount ; i++ )
        {
            cardControls[i].rectTranform.anchorMin = new Vector2(currentAnchor, 0.75f);
            cardControls[i].rectTranform.anchorMax = new Vector2(currentAnchor, 0.75f);
            // A pivot at x 0 makes each anchor mark the card's left edge, so the last card starts
            // at the step's last x.
            cardControls[i].rectTranform.pivot = new Vector2(0f, 0.5f);

            cardControls[i].SetPosition(isSet, rotation, Quaternion.Euler(0f, 0f, 0f), true);
            currentAnchor = currentAnchor + step ;
        }

        // Расстановка нижней строки
        currentAnchor = 0;
        for (int i = anchorCardCount; i < cardCount; i++)
        {

            cardControls[i].rectTranform.anchorMin = new Vector2(currentAnchor, 0.25f);
            cardControls[i].rectTranform.anchorMax = new Vector2(currentAnchor, 0.25f);
            cardControls[i].rectTranform.pivot = new Vector2(0f, 0.5f);

            cardControls[i].SetPosition(isSet, rotation, Quaternion.Euler(0f, 0f, 0f), true);
            currentAnchor = currentAnchor + offset;
        }
    }



}
