/*
 * Drives one player's hand and seat widget. Set lazily runs Initialize, which finds the seat
 * texts, semafor light, queue icon and bubble by child order, then fills the seat; Unset clears
 * it. Add inserts a card into cardControls, in an order set by the sort preference for the human
 * hand, then parents it and calls RefreshPosition. RefreshPosition fans the cards along a circular
 * arc through GetPosition and GetRotation. Move removes a card, re-fans the rest and passes the
 * card to the destination set. OnOrientationChanged switches the human hand's arc between the
 * stored base values and a wider landscape arc.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System;

public class Hand : CardSetControl, IPointerClickHandler
{
    [Header("Settings")]
    public bool isHuman;
    /// <summary>
    /// radius, xCircle and yCircle define the circle the cards sit on; baseAngle is the fan's
    /// centre angle and deltaAngle is its half-width in degrees once there are more than 3 cards.
    /// </summary>
    public float radius;
    public float xCircle;
    public float yCircle;
    public float baseAngle;
    public float deltaAngle;

    [Header("Links")]
    public Transform anglePoint;
    public Text topScore;
    private Image semafor;
    public GameObject bubbleScore;
    public GameObject seat;
    private Image queueState;

    [Header("Properties")]
    public CanvasGroup canvasGroup;
    public Text textBubble;


    private Color red;
    private Color pale;
    private Color grey;
    private Color activeSemaforColor;

    /// <summary>
    /// These are captured in Initialize only for the human hand, and OnOrientationChanged restores
    /// them in portrait.
    /// </summary>
    private float baseRadius;
    private float baseYCircle;
    private float baseDeltaAngle;

    private Text playerName;
    private Text playerState;
    private Text playerScore;
    private bool semaforOn;

    private Color handColorSD;
    private Color handColorHD;
    private Color seatBackColorSD;
    private Color seatBackColorHD;

    private GameManager gm;
    private bool isInitialized;


    public IPlayerControl iPlayerControl;

    public string nickname;

    public bool isGameOver;

    public bool isSeatOccupied;

    /// <summary>
    /// Add and Move both reset this to "".
    /// </summary>
    public string lastCardSuit = "";

    /// <summary>
    /// Depends on the seat's layout: its first three Text children are name, state and score, and
    /// its image's first child holds the semafor light at index 1 and the queue icon at index 2.
    /// isInitialized is set first, and both callers check it, so the perfomanceChanged listener is
    /// registered once.
    /// </summary>
    private void Initialize()
    {
        isInitialized = true;

        gm = GameManager.instance;

        Text[] seatTexts = seat.GetComponentsInChildren<Text>();
        playerName = seatTexts[0];
        playerState = seatTexts[1];
        playerScore = seatTexts[2];

        semafor = seat.GetComponent<Image>();

        // This must run before semafor is reassigned on the next line, because both lookups start
        // from the seat's own image.
        queueState = semafor.transform.GetChild(0).GetChild(2).GetComponent<Image>();

        semafor = semafor.transform.GetChild(0).GetChild(1).GetComponent<Image>();

        canvasGroup = bubbleScore.GetComponent<CanvasGroup>();
        textBubble = bubbleScore.GetComponentInChildren<Text>();
        bubbleScore.SetActive(false);

        red = Tools.ConvertColor(220, 60, 60, 255);
        pale = Tools.ConvertColor(236, 236, 236, 255);
        grey = Tools.ConvertColor(100, 100, 100, 255);

        activeSemaforColor = Tools.ConvertColor(40, 255, 80, 255);

        queueState.color = Color.clear;

        handColorSD = Tools.ConvertColor(30, 30, 30, 0);
        handColorHD = Tools.ConvertColor(0, 0, 0, 100);
        seatBackColorSD = Tools.ConvertColor(10, 10, 10, 255);
        seatBackColorHD = Tools.ConvertColor(0, 0, 0, 200);

        if (isHuman)
        {
            baseRadius = radius;
            baseYCircle = yCircle;
            baseDeltaAngle = deltaAngle;
        }

        iPlayerControl = GetComponent<IPlayerControl>();

        OnPerfomanceChanged();
        gm.eventManager.perfomanceChanged.AddListener(OnPerfomanceChanged);
    }

    public void Set(string _nickname)
    {
        if (!isInitialized) { Initialize(); }

        nickname = _nickname;
        isSeatOccupied = true;
        playerName.text = nickname;
        playerScore.text = "0";
        SetSeatColor(pale);
    }

    /// <summary>
    /// Before initialization this does nothing. It leaves the name and score colours and the bubble
    /// as they were.
    /// </summary>
    public void Unset()
    {
        if (isInitialized)
        {
            nickname = "";
            playerName.text = "";
            playerScore.text = "";
            semafor.color = grey;
            semaforOn = false;
            isSeatOccupied = false;
        }
    }

    /// <summary>
    /// Uses gm and playerScore, so Set or HideScore must have run first.
    /// </summary>
    public void RemovePlayerByTimeout()
    {
        playerScore.text = gm.localizationManager.GetLocalizedValue("gb_disconnected");
        SetSeatColor(grey);
    }

    private void SetSeatColor(Color c)
    {
        playerName.color = c;
        playerScore.color = c;
    }

    public void ActivateSemafor(bool isActivate)
    {
        semaforOn = isActivate;

        if (!semaforOn)
        {
            semafor.color = grey;
        }
        else
        {
            semafor.color = activeSemaforColor;
        }
    }

    /// <summary>
    /// Shows a sword for the attacker and a shield otherwise. Clearing hides the icon by making it
    /// transparent and leaves the object active.
    /// </summary>
    public void ActivateState(bool isActivate, bool isAtack)
    {
        if (isActivate)
        {
            if (isAtack)
            {
                queueState.sprite = GameManager.instance.gameboard.sword;
            }
            else
            {
                queueState.sprite = GameManager.instance.gameboard.shield;
            }
            queueState.color = Color.white;
        }
        else
        {
            queueState.color = Color.clear;
        }
    }

    public void ShowBubbleFirstTurn()
    {
        bubbleScore.SetActive(true);
        textBubble.color = Color.black;
        canvasGroup.alpha = 1;
        textBubble.text = gm.localizationManager.GetLocalizedValue("gb_myturn");
    }

    public void ShowBubbleReshuffle()
    {
        bubbleScore.SetActive(true);
        textBubble.color = Color.black;
        canvasGroup.alpha = 1;
        textBubble.text = gm.localizationManager.GetLocalizedValue("gb_reshuffle");

    }

    public void ShowBubbleTake()
    {
        bubbleScore.SetActive(true);
        textBubble.color = Color.black;
        canvasGroup.alpha = 1;
        textBubble.text = gm.localizationManager.GetLocalizedValue("gb_btnplay_take");
    }

    /// <summary>
    /// Keeps whatever text colour the previous bubble set.
    /// </summary>
    public void ShowCountdown(int time)
    {
        bubbleScore.SetActive(true);
        canvasGroup.alpha = 1;
        textBubble.text = time.ToString();
    }

    /// <summary>
    /// A coroutine. With time 3 it shows 3, 2 and 1, one second apart, then hides the bubble; with
    /// time 0 or less it hides at once.
    /// </summary>
    public IEnumerator CountPlayerTimeout(int time)
    {
        bubbleScore.SetActive(true);
        int timeout = time;


        textBubble.color = red;
        canvasGroup.alpha = 1;

        while (timeout > 0)
        {
            textBubble.text = timeout.ToString();
            yield return new WaitForSeconds(1);
            timeout--;
        }
        canvasGroup.alpha = 0;
        bubbleScore.SetActive(false);
    }

    public void HideScore()
    {
        if (!isInitialized) { Initialize(); }

        canvasGroup.alpha = 0;
        bubbleScore.SetActive(false);
    }

    /// <summary>
    /// A click on the human hand's area cancels the card the player has selected.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isHuman && gm.table.humanControl.selectedCardByPlayer != null)
        {
            gm.table.humanControl.selectedCardByPlayer.UnselectCard();
        }
    }

    /// <summary>
    /// AI hands, or sort 0, just append. Otherwise the loop inserts the card before the first card
    /// it should precede, and appends it if there is none. Sorts 4 and 8 put trumps at the right,
    /// with non-trumps ordered by rank only. Sorts 3 and 7 put trumps first. Sorts 2 and 6 put
    /// trumps first, then the other suits in falling Const.SUITS index, each suit by rank. Any
    /// other value sorts by rank only. IsCardFirst decides the rank direction.
    /// </summary>
    public override void Add(CardControl cardControl, bool isSet)
    {
        lastCardSuit = "";
        int sort = PlayerPrefs.GetInt(Key.sort);
        if (!isHuman || sort == 0)
        {
            cardControls.Add(cardControl);
        }
        else
        {
            bool inserted = false;
            string trump = gm.table.trump;

            for (int i = 0; i < cardControls.Count; i++)
            {
                if (sort == 4 || sort == 8) //старшие козыри справа, начало строки могут быть не козыри
                {
                    if (cardControl.card.suit != trump)
                    {
                        if ((cardControls[i].card.suit == trump) || (IsCardFirst(cardControl.card.rank, cardControls[i].card.rank)))
                        {
                            inserted = true;
                            cardControls.Insert(i, cardControl);
                            break;
                        }

                    }
                    else
                    {
                        if ((cardControls[i].card.suit == trump) && (IsCardFirst(cardControl.card.rank, cardControls[i].card.rank)))
                        {
                            inserted = true;
                            cardControls.Insert(i, cardControl);
                            break;
                        }
                    }

                }
                else if (sort == 3 || sort == 7) //Козыри в начале
                {
                    if (cardControl.card.suit == trump)
                    {
                        if ((cardControls[i].card.suit != trump) || (IsCardFirst(cardControl.card.rank, cardControls[i].card.rank)))
                        {
                            inserted = true;
                            cardControls.Insert(i, cardControl);
                            break;
                        }

                    }
                    else
                    {
                        if ((cardControls[i].card.suit != trump) && (IsCardFirst(cardControl.card.rank, cardControls[i].card.rank)))
                        {
                            inserted = true;
                            cardControls.Insert(i, cardControl);
                            break;
                        }
                    }

                }
                else if (sort == 2 || sort == 6) //козыри по старшинству
                {
                    // A non-trump card goes before the first non-trump of a suit with a lower
                    // Const.SUITS index. A trump goes before the first non-trump, which keeps
                    // trumps at the front.
                    if (cardControl.card.suit != cardControls[i].card.suit)
                    {
                        if (cardControl.card.suit != trump)
                        {
                            //найти первую карту младше по старшенству
                            if ((Array.IndexOf(Const.SUITS, cardControl.card.suit) > Array.IndexOf(Const.SUITS, cardControls[i].card.suit)) && (cardControls[i].card.suit != trump))
                            {
                                inserted = true;
                                cardControls.Insert(i, cardControl);
                                break;
                            }
                        }
                        else if (cardControls[i].card.suit != trump)
                        {
                            inserted = true;
                            cardControls.Insert(i, cardControl);
                            break;
                        }
                    }
                    else if (IsCardFirst(cardControl.card.rank, cardControls[i].card.rank))
                    {
                        inserted = true;
                        cardControls.Insert(i, cardControl);
                        break;
                    }
                }
                else if (IsCardFirst(cardControl.card.rank, cardControls[i].card.rank))
                {
                    inserted = true;
                    cardControls.Insert(i, cardControl);
                    break;
                }
                
            }
            if (!inserted)
            { 
                cardControls.Add(cardControl);
            }
        }


        // Human cards go under child 2 and others under child 0, so the hand's child order must
        // stay fixed.
        if (isHuman)
        {
            cardControl.transform.SetParent(transform.GetChild(2));
        }
        else
        {
            cardControl.transform.SetParent(transform.GetChild(0));
        }

        transform.SetAsLastSibling();

        RefreshPosition(isSet);
    }


    /// <summary>
    /// For sort 4 or below, a lower Const.RANKS index goes left; above 4, a higher one goes left.
    /// Equal ranks return true, so a new card lands left of a card of the same rank. The preference
    /// is read again on each call.
    /// </summary>
    private bool IsCardFirst(string rank,  string comparedRank)
    {
        if (PlayerPrefs.GetInt(Key.sort) <= 4)  //отсортирована - старшая слева младшая справа
        {
            //вставить перед строкой если either
            if ((Array.IndexOf(Const.RANKS, rank) <= Array.IndexOf(Const.RANKS, comparedRank)))
            {
                return true ;
            }
            else
            {
                return false;
            }
        }
        else  //младшая слева
        {
            if ((Array.IndexOf(Const.RANKS, rank) >= Array.IndexOf(Const.RANKS, comparedRank)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }

    /// <summary>
    /// The remaining cards are re-fanned before the destination adds the card, so both sets update
    /// in one call.
    /// </summary>
    public override void Move(CardControl cardControl, CardSetControl destinationSet)
    {
        lastCardSuit = "";

        //Need for destroy while Calculate Score

        if (cardControls != null)
        {
            cardControls.Remove(cardControl);
            RefreshPosition(false);
            destinationSet.Add(cardControl, false);
        }
    }

    /// <summary>
    /// In landscape the human arc gets a radius 2000 larger and a centre 2050 lower, which flattens
    /// it, and deltaAngle 6.3 narrows its spread. Other hands only re-lay their cards. Nothing
    /// happens before Initialize.
    /// </summary>
    public void OnOrientationChanged()
    {
        if (isInitialized)
        {
            if (isHuman)
            {

                if (!GameManager.instance.isLandscapeOrientation)
                {
                    radius = baseRadius;
                    yCircle = baseYCircle;
                    deltaAngle = baseDeltaAngle;
                }
                else
                {
                    radius = baseRadius + 2000;
                    yCircle = baseYCircle - 2050;
                    deltaAngle = 6.3f;
                }
            }
            RefreshPosition(true);
        }
    }

    // Расположение карт
    public void RefreshPosition(bool isSet)
    {
        float step;
        float angle;
        int cardCount = cardControls.Count;

        if (cardCount == 1) //записано отдельно, т.к. условие 5-17 пересекается с 5-7,  в первом выше приоритет
        {
            angle = baseAngle;
            step = 0;
        }
        else if (isHuman && GameManager.instance.isLandscapeOrientation && cardCount <= 4)
        {
            angle = baseAngle + (cardCount * 2 - 2);
            step = 4;
        }

        else if (cardCount <= 3)
        {
            if (isHuman)
            {
                angle = baseAngle + (cardCount * 5 - 5);
                step = 10;

            }
            else
            {
                angle = baseAngle + (cardCount * 3 - 3);
                step = 6;
            }
        }

        else
        {
            step = deltaAngle * 2 / (cardCount - 1);
            angle = baseAngle + deltaAngle;
        }

        for (int i = 0; i < cardCount; i++)
        {
            if (isHuman)
            {
                cardControls[i].SetPosition(isSet, GetPosition(angle), GetRotation(angle), false);
            }
            else
            {
                cardControls[i].SetPosition(isSet, GetPosition(angle), GetRotation(angle), true);
            }

            angle -= step;
        }
    }

    /// <summary>
    /// Converts the angle to a point on the circle around (xCircle, yCircle), so angle 90 with
    /// radius 100 gives (xCircle, yCircle + 100). Taking the absolute value mirrors negative angles
    /// onto positive ones.
    /// </summary>
    private Vector2 GetPosition(float _angle)
    {
        float angle = Mathf.Abs(_angle);

        float x = radius * Mathf.Cos(angle * Mathf.Deg2Rad) + xCircle;
        float y = radius * Mathf.Sin(angle * Mathf.Deg2Rad) + yCircle;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Subtracting 90 leaves a card at 90° with no tilt and tilts the others with the arc. Other
    /// hands are turned 180° about Y, and their z angle is negated so the tilt still follows the
    /// arc after the flip.
    /// </summary>
    private Quaternion GetRotation(float _angle)
    {
        float angle = Mathf.Abs(_angle) - 90;
        float y;
        if (isHuman)
        {
            y = 0;
        }
        else
        {
            y = 180;
            angle = -angle;
        }
        return Quaternion.Euler(0, y, angle);
    }

    /// <summary>
    /// The seat background takes the opaque colour in power-saving mode and the translucent one
    /// otherwise. This also runs on each perfomanceChanged event.
    /// </summary>
    public void OnPerfomanceChanged()
    {

        if (Tools.GetBoolPlayerPref(Key.powerSaving))
        {
            seat.transform.GetChild(0).GetComponent<Image>().color = seatBackColorSD;
        }
        else
        {
            seat.transform.GetChild(0).GetComponent<Image>().color = seatBackColorHD;
        }
    }

}
