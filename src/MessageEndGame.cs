using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MessageEndGame : MessageControl
{
    [Header("Links")]
    public GameObject imageCup;
    public Text text;
    public Button btnWatchMatch;
    public Button btnNext;
    public Button btnMainMenu;

    public bool isActive;
    private bool isGameContinue;

    Table table;

    public override void Initialize()
    {
        base.Initialize();
        btnWatchMatch.onClick.AddListener(OnWatchMatchClick);
        btnNext.onClick.AddListener(OnButtonNextClick);
        btnMainMenu.onClick.AddListener(OnMainMenuClick);
    }

    /// <summary>
    /// result - 1 дурак - это игрок - 0 дурак другой игрок - 2 ничья
    /// durak - кто-то вышел и обозначенился как Дурак, но ему помочь не дали - игра должна притвориться завершенной, но по сути мы должны дождаться Таймаута
    /// </summary>
    public void ShowResult(int result, State state, Table _table, string durak, bool isEpaulettes)
    {
        if (!isInitialized) { Initialize(); }
        gameObject.SetActive(true);
        table = _table;
        if (result == 1) //Поражение
        {
            text.text = gm.localizationManager.GetLocalizedValue("gbf_gameover");

            // The player is the durak: the lose sound, and the game counts as not won.
            StartCoroutine(ShowMessage(false));
            SaveStatistics(table, false); 

        }
        else
        {
            if (result == 0) //Победа
                text.text = durak + " " + gm.localizationManager.GetLocalizedValue("gbf_loser");
            else //Ничья
                text.text = gm.localizationManager.GetLocalizedValue("gbf_draw");

            StartCoroutine(ShowMessage(true));
            SaveStatistics(table, true);
        }

        //Добавляем текст про эполеты
        if (isEpaulettes) { text.text += " " + gm.localizationManager.GetLocalizedValue("gbf_withepaulettes"); }
    }

    public void ShowDisconnectByTimeout()
    {
        if (!isInitialized) { Initialize(); }
        isGameContinue = false;
        text.text = gm.localizationManager.GetLocalizedValue("gbf_disconnectbytimeout");
        GameOver();
    }

    private void GameOver()
    {
        imageCup.SetActive(false);
        StartCoroutine(ShowMessage(false));
    }

    private IEnumerator ShowMessage(bool isWin)
    {
        // Waits one frame-scale delay so the panel is active before its buttons are set.
        yield return new WaitForSeconds(0.01f);
        if (isGameContinue) { btnWatchMatch.gameObject.SetActive(true); } else { btnWatchMatch.gameObject.SetActive(false); }
        isActive = true;
        // Next is hidden only in multiplayer when the table joined is not the quick table.
        if (!gm.isSingle && !gm.lobby.isQuikTableJoined)
        {
            btnNext.gameObject.SetActive(false);
        }
        else
        {
            btnNext.gameObject.SetActive(true);
        }


        if (isWin)
        {
            gm.soundManager.PlayWinSound();
        }
        else
        {
            gm.soundManager.PlayLoseSound();
        }
        Show();
    }

    private void SaveStatistics(Table table, bool isWin)
    {
        gm.analyticsManager.OnEndGame(table, isWin);

        //Save stat
        string playerModePref;

        if (gm.isSingle) { playerModePref = "Single"; } else { playerModePref = "Multi"; }

        // Keys are per mode and player count, e.g. "statMultiWins4" for a four-player online game.
        var playerPrefWins = "stat" + playerModePref + "Wins" + table.rules.nPlayers;
        var playerPrefGames = "stat" + playerModePref + "Games" + table.rules.nPlayers;

        if (isWin)
        {
            // Starts a missing counter at zero before adding one.
            if (!PlayerPrefs.HasKey(playerPrefWins)) { PlayerPrefs.SetInt(playerPrefWins, 0); }
            PlayerPrefs.SetInt(playerPrefWins, PlayerPrefs.GetInt(playerPrefWins) + 1);

        }

        if (!PlayerPrefs.HasKey(playerPrefGames)) { PlayerPrefs.SetInt(playerPrefGames, 0); }
        PlayerPrefs.SetInt(playerPrefGames, PlayerPrefs.GetInt(playerPrefGames) + 1);
    }

    //------------Input---------------

    private void OnWatchMatchClick()
    {
        Hide();

    }

    private void OnButtonNextClick()
    {
        Hide();
        gm.boardBroker.NextGame();
    }

    public void OnMainMenuClick()
    {
        Hide();

        GameManager.instance.OpenMainMenu();

        // Leaving multiplayer tells the server to drop this player from the table, and ends this
        // room's ClientControl so the next room gets its own; this message is inactive by now, so
        // the board runs the leave.
        if (!gm.isSingle)
        {
            //Помогаем базару корректно закрыть стол, удаляя стол через клиентмен
            gm.gameboard.StartCoroutine(gm.gameboard.GetComponent<ClientControl>().Leave());
            GameManager.instance.mainMenuPanel.OnMultiplayerClick();
        }

    }

    public override void Hide()
    {
        if (!isInitialized) { Initialize(); }
        isChangeColor = false;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;
        isActive = false;
        gameObject.SetActive(false);
    }
}
