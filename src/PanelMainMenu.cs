using UnityEngine;

/// <summary>
/// Main menu. Its buttons are wired in the scene: Play to GameManager.PlaySingle, the quick game to
/// Lobby.OpenAndJoinDefault, Multiplayer to OnMultiplayerClick, and the other panels' Open.
/// </summary>
public class PanelMainMenu : PanelControl
{
    /// <summary>
    /// A player still holding an empty or default name goes to the player-name panel first.
    /// </summary>
    public void OnMultiplayerClick()
    {
        if (!isInitialized)
            Initialize();
        string nickname = PlayerPrefs.GetString(Key.playerName);
        if (!gm.playerNamePanel.CheckNickname(nickname))
        {
            gm.playerNamePanel.inputField.text = nickname;
            gm.playerNamePanel.Open();
        }
        else
        {
            gm.lobby.Open();
        }
    }

    public void OnAppReviewClick()
    {
        Application.OpenURL("market://details?id=" + Application.identifier);
    }
}
