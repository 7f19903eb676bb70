/*
 * Turns the human player's input into board broker commands. The broker hands over a turn through
 * GiveAtackTurn or GiveDefenceTurn with a message id, which is stored and sent back with the next
 * command. Depending on player prefs, a turn can be auto-passed or auto-confirmed; otherwise
 * SetPlayerTurn opens input and the buttons. Each command path first calls UnsetPlayerTurn, which
 * clears the selection and disables the buttons. Set must run before any turn, since it fills
 * table and boardBroker, and on its first call it also runs Initialize.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class HumanControl : MonoBehaviour, IPlayerControl {

    [Header("Links")]
    public Button buttonTake;
    public Button buttonBito;


    [Header("Variables")]
    private bool isInitialized;
	private GameManager gm;
    private Hand hand;
    private Table table;
    private BoardBroker boardBroker;

    public CardControl selectedCardByPlayer;
    public bool isPlayerTurn;

    //messageId всех принятых команд из очереди
    int brokerMsgId;


    private void Initialize()
    {
        gm = GameManager.instance;
        hand = GetComponent<Hand>();
        buttonTake.onClick.AddListener(PressButtonTake);
        buttonBito.onClick.AddListener(PressButtonBito);
        isInitialized = true;
    }

    public void Set()
    {
        if (!isInitialized) { Initialize(); }
        table = gm.table;
        boardBroker = gm.boardBroker;        

        //Убираем кнопку взять во время режима подтверждения защиты
        if ( Tools.GetBoolPlayerPref(Key.isAutoDefenceConfirm))
        {
            buttonTake.GetComponent<CanvasGroup>().alpha = 0;
        }
        else
        {
            buttonTake.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    public void GiveAtackTurn(int _brokerMsgId)
    {
        brokerMsgId = _brokerMsgId;
        //Check quick ATACK turn
        StartCoroutine(CheckAutoAtack());

    }

    /// <summary>
    /// When auto-turn is on and no card in hand can attack, this waits 0.5 s and passes through
    /// PressButtonBito. Otherwise it opens the turn.
    /// </summary>
    IEnumerator CheckAutoAtack()
    {
        if (Tools.GetBoolPlayerPref(Key.isAutoTurn))
        {
            if (!isAvailableHumanTurn())
            {
                Debug.Log("Autopass");
                yield return new WaitForSeconds(0.5f);
                PressButtonBito();

            }
            else
            {
                SetPlayerTurn();
            }
        }
        else
        {
            SetPlayerTurn();
        }
    }


    /// <summary>
    /// In ConfirmDefence with auto-confirm on, Bito is sent at once and the player gets no input.
    /// </summary>
    public void GiveDefenceTurn(int _brokerMsgId)
    {
        brokerMsgId = _brokerMsgId;
        //Check quick turns

        if ((table.state == State.ConfirmDefence) && Tools.GetBoolPlayerPref(Key.isAutoDefenceConfirm))
        {
            boardBroker.BitoTurn( brokerMsgId);

        }
        else
        {
            SetPlayerTurn();
        }
    }

    /// <summary>
    /// An empty hand returns false, which makes auto-turn pass.
    /// </summary>
    private bool isAvailableHumanTurn()
    {
        foreach (CardControl c in hand.cardControls)
        {
            if (isCardMatchForAtack(c.card))
            {
                return true;
            }
        }
        Debug.Log("isAvailableHumanTurn = false");
        return false;
    }

    /// <summary>
    /// An empty table (FirstAtack) allows any card; follow-up attacks need a rank already on the table
    /// in either row. Other states allow none.
    /// </summary>
    public bool isCardMatchForAtack(Card card)
    {
        if (table.state == State.FirstAtack)
        {
            return true;
        }
        else if ((table.state == State.NextAtack) || (table.state == State.SecondAtack) || (table.state == State.Fatality))
        {
            for (int i = 0; i < table.atackSet.cardControls.Count; i++)
            {

                if (table.atackSet.cardControls[i].card.rank == card.rank)
                {
                    //jsut one value in a match
                    return true;
                }
            }

            for (int i = 0; i < table.defSet.cardControls.Count; i++)
            {

                if (table.defSet.cardControls[i].card.rank == card.rank)
                {
                    //jsut one value in a match
                    return true;
                }
            }
        }
        return false;
    }



    //исправление бага где-то с командой а эирызвала переход стейта норм атака
    public IEnumerator SetButtonForQuikFinish()
    {
        yield return new WaitForSeconds(boardBroker.PauseTime() + 0.1f);
        if (table.state != State.EndOfGame)
        {
            isPlayerTurn = true;
            EnableButtonPlay();
        }
    }

    public void SetPlayerTurn()
    {
        Debug.Log("SetPlayerTurn");
        isPlayerTurn = true;
        // Buttons stay off while the table is empty (FirstAtack).
        if (table.state != State.FirstAtack)
        {
            //Не запихивать ТУТ
            EnableButtonPlay();
        }

        hand.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Unlike UnsetPlayerTurn, this keeps the selected card.
    /// </summary>
    public void PausePlayerTurn()
    {
        isPlayerTurn = false;
        DisablePlayButtons();
    }

    public void UnsetPlayerTurn()
    {

        if (selectedCardByPlayer != null)
        {
            selectedCardByPlayer.UnselectCard();
        }

        isPlayerTurn = false;
        DisablePlayButtons();
        selectedCardByPlayer = null;
    }

    private void PressButtonTake()
    {
        UnsetPlayerTurn();
        boardBroker.TakeTurn( brokerMsgId);
    }

    /// <summary>
    /// A finished hand sends QuickFinishTurn and marks the table finished. In Defence with
    /// auto-confirm, the Bito button is labelled take by EnableButtonPlay, so it sends TakeTurn.
    /// </summary>
    private void PressButtonBito()
    {
        UnsetPlayerTurn();
        if (hand.isGameOver)
        {
            boardBroker.QuickFinishTurn();
            table.isFinish = true;
        }
        else
        {
            if ((table.state == State.Defence) && Tools.GetBoolPlayerPref(Key.isAutoDefenceConfirm))
            {
                boardBroker.TakeTurn(brokerMsgId);
            }
            else
            {
                boardBroker.BitoTurn( brokerMsgId);
            }
        }
    }

    /// <summary>
    /// A finished hand gets only the finish button. In Defence, auto-confirm turns Bito into a take
    /// button; without it, Take is enabled. Outside Defence, Bito reads done in SecondAtack, bito
    /// in ConfirmDefence without auto-confirm, and pass otherwise. Nothing here disables a button,
    /// so DisablePlayButtons must run first.
    /// </summary>
    private void EnableButtonPlay()
    {
        if (hand.isGameOver)
        {
            buttonBito.interactable = true;
            buttonBito.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_btnplay_finish");
        }
        else
        {
            if (GameState.isDefence(table.state))
            {
                if (Tools.GetBoolPlayerPref(Key.isAutoDefenceConfirm))
                {
                    if (table.state == State.Defence)
                    {
                        buttonBito.interactable = true;
                        buttonBito.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_btnplay_take");
                    }
                }
                else
                {
                    buttonTake.interactable = true;
                    buttonTake.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_btnplay_take");
                }
            }
            // This is a separate if rather than else-if, so a defence state other than Defence can
            // enable both buttons.
            if (table.state != State.Defence)
            {
                buttonBito.interactable = true;
                if (table.state == State.SecondAtack)
                {
                    buttonBito.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_btnplay_done");
                }
                else if ((table.state == State.ConfirmDefence) && !Tools.GetBoolPlayerPref(Key.isAutoDefenceConfirm))
                {
                    buttonBito.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_btnplay_bito");
                }
                else
                {
                    buttonBito.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_btnplay_pass");
                }
            }

            
        }
    }

    private void DisablePlayButtons()
    {
        buttonTake.interactable = false;
        buttonTake.GetComponentInChildren<Text>().text = "";
        buttonBito.interactable = false;
        buttonBito.GetComponentInChildren<Text>().text = "";
    }

    /// <summary>
    /// Only a card from this hand, on the player's turn, can move. If a different card is already
    /// selected, that card is unselected and false is returned, so the player must press again.
    /// </summary>
    public bool isPlayerCanMoveCard(CardControl cardControl)
    {
        if (isPlayerTurn)
        {
            if (hand.cardControls.Contains(cardControl))
            {
                if (selectedCardByPlayer == null) //Create called
                {
                    return true;
                }
                else if (selectedCardByPlayer == cardControl) //Чтобы можно было карту переложить на стол обратно
                {
                    return true;
                }
                else //Только одну карту с руки выкладывать за раз, бито закрывают все, кроме первой, которая действующая
                {
                    selectedCardByPlayer.UnselectCard();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// With transfer set, the card passes the attack on through TransferTurn instead of AttackTurn.
    /// </summary>
    public void AtackTurn(Card card, bool transfer)
    {
        Debug.Log("AtackTurn");
        UnsetPlayerTurn();
        if (transfer)
        {
            boardBroker.TransferTurn(card, brokerMsgId);
        }
        else
        {
            boardBroker.AttackTurn(card, brokerMsgId);
        }
    }

    public void DefenceTurn(Card card, int cardPostion)
    {
        Debug.Log("DefenceTurn");
        UnsetPlayerTurn();
        boardBroker.DefenceTurn(card, cardPostion, brokerMsgId);   
    }
}
