/*
 * Shows a modal message panel for connection, server-error, version and table-joining states. It
 * can show an optional action button and an animated row of dots. Each Show overload sets msgId,
 * message and the animation flag, then calls Activate, which writes the text and starts or stops
 * the dot animation. msgId is kept so that OnFirstButtonClick can choose between retrying the
 * version check and opening the app review. Cancel and Escape stop the lobby and leave any board,
 * then return to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelWaiting : PanelControl {

    public Text text;
    public Button btnFirst;    
    public Button btnCancel;

    /// <summary>
    /// Read only by Activate, which decides whether to start the repeating dot animation.
    /// </summary>
    private bool showWaitingAnimation;        
    private string message;
    private string waitString;

    private int msgId;

    /// <summary>
    /// Ids for the panel's own messages, used by the first two Show overloads and by
    /// OnFirstButtonClick.
    /// </summary>
    public const int noConnectionId = 100;
    public const int serverErrorId = 101;
    public const int wrongVersionId = 102;
    public const int connectingToServerId = 103;
    public const int waitForOppsId = 104;

    public override void Initialize()
    {
        base.Initialize();
        btnFirst.onClick.AddListener(OnFirstButtonClick);
        btnCancel.onClick.AddListener(OnButtonCancelClick);
    }

    public void Show(int _msgId)    // only messageId for preselected message
    {
        msgId = _msgId;

        if (!isInitialized)
            Initialize();

        // The first button is not hidden here, so a button shown earlier stays visible until
        // Deactivate.
        showWaitingAnimation = false;
        if (msgId == noConnectionId)
        {                  
            message = "No Internet connection or server is not responding";            
            ShowFirstButton("Try again");
        } else if (msgId == wrongVersionId) {      
            message = gm.localizationManager.GetLocalizedValue("lbw_wrongversion");
            ShowFirstButton("Update");
        }
        else if(msgId == connectingToServerId) {
            showWaitingAnimation = true;
            message = gm.localizationManager.GetLocalizedValue("lbw_connectserver");
        }
        else if(msgId == waitForOppsId) {
            showWaitingAnimation = true;
            message = gm.localizationManager.GetLocalizedValue("lbw_waitforopponents");
        }       

        Activate();
    }

    public void Show(int _msgId, string message)    // message id + error message
    {
        msgId = _msgId;

        if (!isInitialized)
            Initialize();
        
        showWaitingAnimation = false;  

        // Only serverErrorId sets text and a button. For other ids the previous message is kept.
        if (msgId == serverErrorId)
        {          
            ShowFirstButton("Try again");
            this.message = "Server error: "+message;
        }

        Activate();
    }

    /// <summary>
    /// Maps ServerObject.login_error codes to localized texts. This overload does not store msgId,
    /// so the first button keeps acting on the earlier id.
    /// </summary>
    public void Show(int msgId, bool _showWaitingAnimation)    // waiting panel with waiting animation
    {
        if (!isInitialized)
            Initialize();
        
        showWaitingAnimation = _showWaitingAnimation;
        if(msgId == (int) ServerObject.login_error.STATUS_OK) // creating new table             
            message = gm.localizationManager.GetLocalizedValue("lbw_creatingtable");        
        else if (msgId == (int) ServerObject.login_error.ERROR_WRONG_BOARD_ID)
            message = gm.localizationManager.GetLocalizedValue("lbw_connecttable");
        else if (msgId == (int)ServerObject.login_error.ERROR_WRONG_STATE)
            message = gm.localizationManager.GetLocalizedValue("lbw_connectionloss");
        else if (msgId == (int)ServerObject.login_error.ERROR_WRONG_VERSION)
            message = gm.localizationManager.GetLocalizedValue("lbw_wrongversion");
        else if (msgId == (int)ServerObject.login_error.ERROR_NO_CONNECTION)
            message = gm.localizationManager.GetLocalizedValue("lbw_connectserver");
        else if (msgId == (int)ServerObject.login_error.ERROR_CONNECTION)
            message = gm.localizationManager.GetLocalizedValue("lbw_connectionfailed");
        else if (msgId == (int)ServerObject.login_error.ERROR_JOIN)
            message = gm.localizationManager.GetLocalizedValue("lbw_joinerror");

        Activate();
    }

    public void SetWaitingOpponents(int activePlayers, int nPlayers)
    {
        // Does not call Activate. The new count appears at the next animation tick, which rewrites
        // text from message, or at the next Activate.
        showWaitingAnimation = true;
        message = gm.localizationManager.GetLocalizedValue("lbw_waitforopponents") + "\n" + activePlayers + "/" + nPlayers;
    }

    public override void Activate()
    {
        if (!isInitialized)
            Initialize();

        panel.SetActive(true);               
        text.text = message;
        waitString = "";
        // Cancelling before starting keeps repeated Activate calls from stacking several
        // animations.
        CancelInvoke();

        if (showWaitingAnimation)
            InvokeRepeating("WaitingAnimation", 0, 1.0f);
    }

    public override void Deactivate()
    {
        if (!isInitialized)
            Initialize();

        CancelInvoke();
        btnFirst.gameObject.SetActive(false);
        panel.SetActive(false);
    }

    void WaitingAnimation()
    {
        // Adds one dot per second up to five. The sixth call reaches length 6 and clears the row,
        // so the cycle repeats every six seconds.
        waitString+=".";
        if (waitString.Length > 5)
            waitString = "";
        text.text = message + "\n" + waitString;
    }

    public void ShowFirstButton(string s)
    {
        btnFirst.GetComponentInChildren<Text>().text = s;
        btnFirst.gameObject.SetActive(true);        
    }

    public void OnButtonCancelClick()
    {
        // Stops the lobby's running coroutines before leaving, so they do not keep acting after
        // the return to the main menu.
        gm.lobby.StopAllCoroutines();

        if (gm.boardBroker != null)
        {
            // send leave                             
            StartCoroutine(gm.boardBroker.GetComponent<ClientControl>().Leave());
        }
        gm.msgEndGame.Hide();       
        Deactivate();
        gm.OpenMainMenu();
    }

    public override void EscapePressed()
    {
        if (!isInitialized)
            Initialize();

        OnButtonCancelClick();
    }

    public void OnFirstButtonClick()
    {
        // Both connection failures retry through the lobby's version check, while a wrong version
        // opens the review page.
        if (msgId == noConnectionId || msgId == serverErrorId) 
            StartCoroutine(gm.lobby.CheckVersion());
        else if (msgId == wrongVersionId)
            gm.mainMenuPanel.OnAppReviewClick();
    }
}
