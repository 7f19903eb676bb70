/*
 * Fills one lobby row from a ListedRoom: its name, joined and total players, how many rules differ
 * from the player's own, and a lock icon for password rooms. Clicking the row hands it to the join
 * panel. CompareRules rebuilds compareText and compareResult from scratch, adding one line and one
 * count per differing rule through SumCompare.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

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

        // Quick tables always show the localized default name; other rooms with an empty name show
        // "Table " plus their id, e.g. "Table 12".
        if (listedRoom.isQuikTable)
        {
            listedRoom.name = gm.localizationManager.GetLocalizedValue("lb_default");
        }
        else if (listedRoom.name == "")
        {
            listedRoom.name = "Table " + listedRoom.id;
        }

        // The row's first child holds the button, and its children come in fixed order: name,
        // players such as "2/4", differing-rule count, and a CanvasGroup lock icon made visible
        // only for password rooms.
        transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listedRoom.name;
        transform.GetChild(0).GetChild(1).GetComponent<Text>().text = listedRoom.nJoinedPlayers + "/" + listedRoom.rules.nPlayers;
        CompareRules();
        transform.GetChild(0).GetChild(2).GetComponent<Text>().text = compareResult.ToString();
        if (listedRoom.isPassword)
        {
            transform.GetChild(0).GetChild(3).GetComponent<CanvasGroup>().alpha = 1;
        }
        transform.GetChild(0).GetComponent<Button>().onClick.AddListener(OnClick);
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

    /// <summary>
    /// Lists the room's rules that differ from the player's, with the room's value.
    /// </summary>
    private void CompareRules()
    {
        compareText = "";
        compareResult = 0;
        Rules local = gm.ruleControl.rules;
        Rules room = listedRoom.rules;
        // Player counts are shifted by 2 to act as option indices; e.g. a 4-player room seen with
        // a 2-player local setting looks up the localized key formed from Key.nPlayers, "V" and 2.
        Compare(Key.nPlayers, local.nPlayers - 2, room.nPlayers - 2);
        Compare(Key.deckSize, local.deckSise, room.deckSise);
        Compare(Key.isTransfer, local.isTransfer, room.isTransfer);
        Compare(Key.firstTurnNotTransfer, local.firstTurnNotTransfer, room.firstTurnNotTransfer);
        Compare(Key.izPodDuraka, local.izPodDuraka, room.izPodDuraka);
        Compare(Key.attackOnlyNeighbors, local.attackOnlyNeighbors, room.attackOnlyNeighbors);
        Compare(Key.isSpadesBySpades, local.isSpadesBySpades, room.isSpadesBySpades);
        Compare(Key.ifTrumpIsSpade, local.ifTrumpIsSpade, room.ifTrumpIsSpade);
        Compare(Key.isTrumpDiamonds, local.isTrumpDiamonds, room.isTrumpDiamonds);
        Compare(Key.reshuffleSameSuit, local.reshuffleSameSuit, room.reshuffleSameSuit);
        Compare(Key.firstDefendFiveCards, local.firstDefendFiveCards, room.firstDefendFiveCards);
        Compare(Key.maxAtackSix, local.maxAtackSix, room.maxAtackSix);
        Compare(Key.noAtackIfPlayerTake, local.noAtackIfPlayerTake, room.noAtackIfPlayerTake);
        Compare(Key.equallyEndDistribution, local.equallyEndDistribution, room.equallyEndDistribution);
    }

    // A dropdown rule shows the room's option as the settings name it.
    void Compare(string key, int localParameter, int roomParameter)
    {
        if (localParameter != roomParameter)
        {
            SumCompare(key, gm.localizationManager.GetLocalizedValue(key + "V" + roomParameter));
        }
    }

    void Compare(string key, bool localParameter, bool roomParameter)
    {
        if (localParameter != roomParameter)
        {
            // A differing switch shows the localized yes or no for the room's value.
            SumCompare(key, gm.localizationManager.GetLocalizedValue(roomParameter ? "lbj_yes" : "lbj_no"));
        }
    }

    void SumCompare(string key, string roomParameter)
    {
        // Lines are joined by newlines with none trailing; e.g. two differences give "A:
        // <color=yellow>x</color>\nB: <color=yellow>y</color>" and compareResult 2, the colour tag
        // being Unity rich text.
        if (compareText != "")
        {
            compareText = compareText + "\n";
        }
        compareText = compareText + gm.localizationManager.GetLocalizedValue(key) + ": <color=yellow>" + roomParameter + "</color>";
        compareResult++;
    }
}
