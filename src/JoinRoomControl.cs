/*
 * Confirmation panel shown before joining a listed room. It shows the rule-difference text from
 * RoomControl and asks for a password only when the room has one. On OK it starts the lobby's
 * JoinRoom with the typed text and shows the waiting panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinRoomControl : PanelControl {
    public Button btnOk;
    public Button btnCancel;
    public GameObject passwordDescription;
    public InputField input;
    public Text headMessage;
    public Text differenceMessage;
    public GameObject wrongPassword;

    private RoomControl roomControl;

    public override void Initialize() {
        base.Initialize();
        btnOk.onClick.AddListener(OkClicked);
        btnCancel.onClick.AddListener(CancelClicked);
    }

    /// <summary>
    /// Initializes lazily, so it works even when shown before Initialize has run. An empty
    /// compareText selects the no-differing-rules heading, and the wrong-password marker is hidden
    /// on every show.
    /// </summary>
    public void Show(RoomControl _roomControl) {
        if (!isInitialized) {
            Initialize();
        }
        roomControl = _roomControl;
        if (roomControl.compareText == "") {
            headMessage.text = gm.localizationManager.GetLocalizedValue("lbj_nodifferingrules");
        }
        else {
            headMessage.text = gm.localizationManager.GetLocalizedValue("lbj_differingrules");
        }
        differenceMessage.text = roomControl.compareText;
        if (roomControl.listedRoom.isPassword) {
            passwordDescription.SetActive(true);
            input.gameObject.SetActive(true);
        }
        else {
            passwordDescription.SetActive(false);
            input.gameObject.SetActive(false);
        }
        wrongPassword.SetActive(false);
        Open();
    }

    private void OkClicked() {
        StartCoroutine(roomControl.lobby.JoinRoom(roomControl.listedRoom, input.text));
        gm.waitingPanel.Show(0, true);
    }

    private void CancelClicked() {
        Close();
    }
}
