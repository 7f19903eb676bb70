/*
 * Starts the client twice on one new prefs file: the first start must write the default settings
 * and open the first-run panel over the main menu, the second must skip that panel, and Escape
 * must quit.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ClientStartTests
{
    [Fact]
    public void FirstStartWritesDefaultsAndShowsFirstRunPanel_SecondDoesNot_EscapeQuits()
    {
        string prefs = Client.NewPrefs();
        GameManager gm = Client.Start(prefs);

        Assert.True(gm.firstRunPanel.panel.activeSelf);
        Assert.Equal(new PanelControl[] { gm.firstRunPanel, gm.mainMenuPanel }, gm.activePanels);
        Assert.Equal(4, JsonUtility.FromJson<Rules>(PlayerPrefs.GetString("RuleSet")).nPlayers);
        Assert.Equal("Flint", PlayerPrefs.GetString(Key.botName1));
        Assert.Equal(3, PlayerPrefs.GetInt(Key.sort));
        Assert.Contains("\"s_autodefenceconfirm\": 1", File.ReadAllText(prefs));

        // Same path again, so this start reads the file the first start wrote, and the first-run
        // panel stays closed.
        gm = Client.Start(prefs);
        Assert.False(gm.firstRunPanel.panel.activeSelf);
        Client.Do("screen");
        Assert.Contains("Version \"Version 1.0\"", Client.screen.ToString());

        Client.Do("key Escape");
        Assert.Contains("Application.Quit", Client.screen.ToString());
    }
}
