/*
 * Shows the ordered suit as an icon. The codes C, D, H and S pick the clubs, diamonds, hearts or
 * spades sprite through overrideSprite. Any other code keeps the previous sprite and still shows
 * the message. Initialize runs on first use and finds the image at the first child of the first
 * child.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrderedSuitControl : MessageControl {

    public Sprite clubs;
    public Sprite diamonds;
    public Sprite hearts;
    public Sprite spades;

    private Image image;

    public override void Initialize()
    {
        base.Initialize();
        image = transform.GetChild(0).GetChild(0).GetComponent<Image>();
    }

    public void ShowSuit(string suit)
    {
        if (!isInitialized) { Initialize(); }

        if (suit == "C")
        {
            image.overrideSprite = clubs;
        }
        else if (suit == "D")
        {
            image.overrideSprite = diamonds;
        }
        else if (suit == "H")
        {
            image.overrideSprite = hearts;
        }
        else if (suit == "S")
        {
            image.overrideSprite = spades;
        }

        Show();
    }
}
