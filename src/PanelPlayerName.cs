/*
 * Asks for a multiplayer nickname. OK checks the typed name; if it is rejected, a localized hint
 * appears and the panel stays open. An accepted name is saved under Key.playerName, then the panel
 * closes and the main menu's multiplayer flow starts again. Cancel only closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelPlayerName : PanelControl {

    public Button btnOK;
    public Button btnCancel;
    public InputField inputField;
    public Text msg;

    public override void Initialize()
    {
        base.Initialize();
        btnOK.onClick.AddListener(OnOkClick);
        btnCancel.onClick.AddListener(Close);
    }

    private void OnOkClick()
    {
        if (!CheckNickname(inputField.text))
        {
            msg.text = gm.localizationManager.GetLocalizedValue("t_InputAnotherName");
            return;
        }
        else
        {
            PlayerPrefs.SetString(Key.playerName, inputField.text); 
            Close();
            GameManager.instance.mainMenuPanel.OnMultiplayerClick();
            
        }
    }

    /// <summary>
    /// Rejects an empty name and the two default names. The match is exact, so any other spelling
    /// or case passes.
    /// </summary>
    public bool CheckNickname(string nickname)
    {
        if(nickname == "" || nickname == "Игрок" || nickname == "Player")
        {
            return false;
        }
        else
        {
            return true;
        }
    }
}
