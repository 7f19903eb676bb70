/*
 * Panel for creating a room, with start, cancel and rules buttons wired in Initialize. Start
 * passes the name, filtered through BadWordFilter, and the unfiltered password to
 * gm.lobby.CreateRoom, then closes the panel and shows the waiting panel. Cancel only closes, and
 * the rules button hands off to the lobby.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateRoomControl : PanelControl {
    public Button btnChangeRules;
    public Button btnStartGame;
    public Button btnCancelStartGame;
    public InputField tableName;
    public InputField password;

    public override void Initialize() {
        base.Initialize();
        btnStartGame.onClick.AddListener(OnStartNetworkGameClick);
        btnCancelStartGame.onClick.AddListener(OnCancelStartNetworkGameClick);
        btnChangeRules.onClick.AddListener(OnSettingsClick);
    }

    private void OnStartNetworkGameClick() {
        StartCoroutine(gm.lobby.CreateRoom(
            BadWordFilter.Filter(tableName.text),
            password.text
                ));
        Close();
        gm.waitingPanel.Show(0, true);
    }

    private void OnCancelStartNetworkGameClick() {
        Close();
    }

    private void OnSettingsClick()
    {
        gm.lobby.OnSettingsClick();
    }
}
