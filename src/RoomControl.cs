using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// One row in the table list, holding its room data and a link back to the lobby.
/// </summary>
public class RoomControl : MyMonoBehaviour
{
    public ListedRoom listedRoom;
    public string compareText;
    private int compareResult;
    public Lobby lobby;

    public void Set(ListedRoom _listedRoom, Lobby _lobby)
    {
        SetGameManagerLink();

        lobby = _lobby;
        listedRoom = _listedRoom;

        // Quick tables always show a localized name; unnamed tables fall back to their id, for
        // example "Table 12".
        if (listedRoom.isQuikTable)
        {
            listedRoom.name = gm.localizationManager.GetLocalizedValue("lb_default");
        }
        else if (listedRoom.name == "")
        {
            listedRoom.name = "Table " + listedRoom.id;
        }

        // Relies on the prefab's child order: name, player count, rule comparison, password icon.
        transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listedRoom.name;
        transform.GetChild(0).GetChild(1).GetComponent<Text>().text = listedRoom.nJoinedPlayers + "/" + listedRoom.rules.nPlayers;
        CompareRules();
        transform.GetChild(0).GetChild(2).GetComponent<Text>().text = compareResult.ToString();
        if (listedRoom.isPassword)
        {
            transform.GetChild(0).GetChild(3).GetComponent<CanvasGroup>().alpha = 1;
        }
        transform.GetChild(0).GetComponent<Button>().onClick.AddListener(OnClick);
        // Rows whose comparison result exceeds 20 are hidden through the lobby so the panel height
        // stays consistent.
        if (compareResult > 20)
        {
            Debug.Log("Set gameObject inactive");
            lobby.ShowTable(this, false);
        }
    }

    private void OnClick()
    {
        gm.joinRoomControl.Show(this);
    }

    private void CompareRules()
    {
    }
}
