/*
 * Drives the settings, statistics and player-name screens through the UI and checks what reaches
 * PlayerPrefs, the scene objects and the screen log. xUnit builds a new instance for each test, so
 * each test gets its own prefs file and a started game with the first-run panel dismissed. Find
 * looks up an object by its scene path and returns one of its components. Several tests start the
 * client again on the same prefs file, to check that the UI reloads what was saved.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// The same path is kept for the whole test, so Client.Start(prefs) later reloads this test's
    /// own settings.
    /// </summary>
    readonly string prefs = Client.NewPrefs();
    GameManager gm;

    public SettingsTests()
    {
        gm = Client.Start(prefs);
        Client.Do("click FirstRun/BtnOk");
    }

    T Find<T>(string path) { return PlayerLoop.FindObject(path).GetComponent<T>(); }

    [Fact]
    public void EachTabOpens_RulesAndSettingsAreSavedAndShowAfterARestart_ARuleChangeDropsTheSave()
    {
        Client.Do("click BtnSettings");
        PanelSettings settings = gm.settingsPanel;
        // After each tab click, the panel that belongs to that tab must be the only active entry
        // in settings.panels.
        foreach (var (tab, panel) in new[] { ("TabMainRules", settings.pnlMainRules), ("TabScoring", settings.pnlScoringRules), ("TabSpecialCards", settings.pnlSpecialCards), ("TabSpecialRules", settings.pnlSpecialRules), ("TabSettings", settings.pnlSettings) })
        {
            Client.Do("click " + tab);
            Assert.Equal(new[] { panel }, settings.panels.Where(p => p.activeSelf));
        }
        // A dummy save is planted so that the next step can show that editing a player name
        // deletes it; the same is done before the rule toggle.
        PlayerPrefs.SetString(Key.save, "{}");
        Client.Do("type s_playername2/InputField Boris");
        Assert.False(PlayerPrefs.HasKey(Key.save));
        Client.Do("click TabMainRules");
        PlayerPrefs.SetString(Key.save, "{}");
        Client.Do("click r_transfer/Toggle");
        Assert.False(PlayerPrefs.HasKey(Key.save));
        // Dropdown index 1 corresponds to three players, as the asserts after OK and after the
        // restart show.
        Client.Do("choose r_nplayers/Dropdown 1");
        Client.Do("click BtnOk");
        Assert.True(gm.ruleControl.GetRuleSet().isTransfer);
        Assert.Equal(3, gm.ruleControl.GetRuleSet().nPlayers);

        // On the relaunched game the name field, the toggle and the dropdown must show the values
        // saved before.
        gm = Client.Start(prefs);
        Client.Do("click BtnSettings");
        Assert.Equal("Boris", Find<InputField>("s_playername2/InputField").text);
        Client.Do("click TabMainRules");
        Assert.True(Find<Toggle>("r_transfer/Toggle").isOn);
        Assert.Equal(1, Find<Dropdown>("r_nplayers/Dropdown").value);
    }

    [Fact]
    public void EmptyInputIsIgnored_ANonNumericScoreBecomesOne()
    {
        Client.Do("click BtnSettings");
        // Typing nothing must leave the stored bot name at its default of "Flint".
        Client.Do("type s_playername1/InputField");
        Assert.Equal("Flint", PlayerPrefs.GetString(Key.botName1));
        Client.Do("click TabScoring");
        // A score field given "abc" falls back to "1".
        Client.Do("type r_losescore/InputField abc");
        Assert.Equal("1", Find<InputField>("r_losescore/InputField").text);
    }

    [Fact]
    public void SwitchesStepWithinTheirRangeAndChangeTheSprites_SoundSetsTheVolume()
    {
        Client.Do("click BtnSettings");
        // The deck switch starts at its left end. Four Right clicks stop at 2 with Right disabled,
        // so extra clicks beyond the range are ignored.
        Assert.False(Find<Button>("Deck/RuleLeftButton").interactable);
        for (int i = 0; i < 4; i++) Client.Do("click Deck/RuleRightButton");
        Assert.Equal(2, PlayerPrefs.GetInt(Pref.deck));
        Assert.Equal("deck2.SK", Find<Image>("Deck/Preview").overrideSprite.name);
        Assert.False(Find<Button>("Deck/RuleRightButton").interactable);

        Client.Do("click Background/RuleLeftButton");
        Assert.Equal("background2", gm.desk.sprite.name);
        Client.Do("click Back/RuleRightButton");
        Assert.Equal("back5", Find<Image>("Back/Preview").overrideSprite.name);

        // Two Left clicks bring the volume to 0, and one Right click then gives 0.2, compared to
        // three decimals because it is a float.
        Client.Do("click s_sound/RuleLeftButton");
        Client.Do("click s_sound/RuleLeftButton");
        Assert.Equal(0, AudioListener.volume);
        Client.Do("click s_sound/RuleRightButton");
        Assert.Equal(0.2f, AudioListener.volume, 3);
    }

    [Fact]
    public void LandscapeIsAppliedOnClose_PowerSavingChangesFrameRateAndColours()
    {
        Client.Do("click BtnPlay");
        // A fresh profile plays in portrait with power saving off: 60 fps and a status-line bottom
        // offset of 400.
        Assert.Equal(60, Application.targetFrameRate);
        RectTransform status = (RectTransform)gm.statusLine.transform;
        Assert.Equal(400, status.offsetMin.y, 3);
        Color normal = gm.gameboard.btnMainMenu.image.color;
        // Leaving through the exit confirmation returns to the main menu, where Settings can be
        // opened again.
        Client.Do("key Escape");
        Client.Do("click ExitConfirm/BtnYes");

        Client.Do("click BtnSettings");
        Client.Do("click s_islandscape/Toggle");
        Client.Do("click s_powersaving/Toggle");
        // The orientation must stay in portrait until OK is clicked.
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        Client.Do("click BtnOk");
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Assert.Equal(new Vector2(1280, 720), gm.canvasScaler.referenceResolution);
        Assert.Equal(new Vector2(0.15f, 0.35f), ((RectTransform)gm.atackSet.transform).anchorMin);
        Assert.Equal(new Vector2(0, 0.5f), ((RectTransform)gm.gameboard.btnMainMenu.transform).pivot);
        // The settings row named Key.sort is looked up among inactive children too, and must be 60
        // high in landscape.
        HeightControl row = gm.settingsPanel.GetComponentsInChildren<HeightControl>(true).First(h => h.name == Key.sort);
        Assert.Equal(60, ((RectTransform)row.transform).sizeDelta.y);
        // The status line keeps its top edge in landscape and its bottom edge in portrait.
        Assert.Equal(-300, status.offsetMax.y, 3);
        // Toggling three more times gives portrait, landscape, portrait, and each time the edge
        // that the status line keeps is checked.
        foreach (bool isLandscape in new[] { false, true, false })
        {
            Client.Do("click BtnSettings");
            Client.Do("click s_islandscape/Toggle");
            Client.Do("click BtnOk");
            Assert.Equal(isLandscape ? -300 : 400, isLandscape ? status.offsetMax.y : status.offsetMin.y, 3);
        }

        Client.Do("click BtnPlay");
        // With power saving on, the next game runs at 30 fps and the main menu button changes
        // colour.
        Assert.Equal(30, Application.targetFrameRate);
        Assert.NotEqual(normal, gm.gameboard.btnMainMenu.image.color);
    }

    [Fact]
    public void StatisticsShowTheCountsGamesWrote_ResetZeroesThem()
    {
        // These keys hold the two-player single-game counts: 2 wins of 3 games shows as "66 %", so
        // 66.7 is cut down rather than rounded up.
        PlayerPrefs.SetInt("statSingleWins2", 2);
        PlayerPrefs.SetInt("statSingleGames2", 3);
        Client.Do("click BtnStatistics");
        // The first Text of the row is skipped, and the remaining three are wins, games and
        // percentage.
        Assert.Equal(new[] { "2", "3", "66 %" }, gm.statistics.singleStats[0].GetComponentsInChildren<Text>().Skip(1).Select(t => t.text));
        // After Reset, zero games show "-" in place of a percentage, and the stored count is
        // zeroed too.
        Client.Do("click BtnReset");
        Assert.Equal(new[] { "0", "0", "-" }, gm.statistics.singleStats[0].GetComponentsInChildren<Text>().Skip(1).Select(t => t.text));
        Assert.Equal(0, PlayerPrefs.GetInt("statSingleGames2"));
    }

    [Fact]
    public void ADefaultNameGoesToTheNamePanel_WhichRefusesItAndSavesAnother()
    {
        // Multiplayer with the default name opens the name panel before the lobby.
        Client.Do("click BtnMultiplayer");
        Assert.Equal(gm.playerNamePanel, gm.activePanels[0]);
        Client.Do("click PlayerName/BtnOk");
        Assert.Equal("Please choose another name", gm.playerNamePanel.msg.text);
        // An empty name is refused as well, and the panel stays in front.
        Client.Do("type PlayerName/Name ");
        Client.Do("click PlayerName/BtnOk");
        Assert.Equal(gm.playerNamePanel, gm.activePanels[0]);
        Client.Do("type PlayerName/Name Vasya");
        Client.Do("click PlayerName/BtnOk");
        Assert.Equal("Vasya", PlayerPrefs.GetString(Key.playerName));
        Assert.Equal(gm.lobby, gm.activePanels[0]);
    }

    [Fact]
    public void ButtonsClick_TheFpsLabelShows_TestLogsWhenEnabled()
    {
        var log = new System.IO.StringWriter();
        // Debug output is redirected to a StringWriter so the test can read what was logged.
        Debug.log = log;
        Client.Do("click BtnStatistics");
        Client.Do("screen");
        Assert.Contains("[sound] clickSound", Client.screen.ToString());
        Assert.Matches(@"\[gui\] [0-9.]+ ms \([0-9]+ fps\)", Client.screen.ToString());
        GameObject test = PlayerLoop.FindObject("Test");
        // Deactivating and then reactivating the object makes Unity call its OnEnable again, which
        // logs "OnEnable" and then "End" on the next line.
        test.SetActive(false);
        test.SetActive(true);
        Assert.Contains("OnEnable" + System.Environment.NewLine + "End", log.ToString());
    }
}
