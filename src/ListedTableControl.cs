/*
 * Builds the settings-mismatch text for one listed table and starts joining it. Compare(bool) adds
 * a line to compareText for each rule that differs and counts it in compareResult. Join passes
 * tableId, rules, isDefault and password to the lobby's join coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListedTableControl : MyMonoBehaviour
{
    public int tableId, nCurrentPlayers;
    public string tableName, password, compareText;
    public Rules rules;
    int compareResult;
    public bool isDefault;
    public Lobby lobby;

    void Start(){}

    
	public void Set(ServerMessage.TableList msg, Lobby _lobby)
	{
	}

    void CompareRules()
    {
    }

    void Compare(string key, int localParameter, int serverParameter)
    {
    }

    /// <summary>
    /// Only a mismatch adds a line, and the value shown is the server's, as localized yes or no.
    /// </summary>
    void Compare(string key, bool localParameter, bool serverParameter)
    {
        if (localParameter != serverParameter) {
			var stringParameter = BoolToLocalizedText(serverParameter);
			SumCompare(key, stringParameter);
		}
    }

    string BoolToLocalizedText(bool parameter)
    {
        if (parameter) {
			return gm.localizationManager.GetLocalizedValue("lbj_yes");
		}
		else {
			return gm.localizationManager.GetLocalizedValue("lbj_no");
		}
    }

    void SumCompare(string key, string serverParameter)
    {
		string word = "";
		// The separator goes before every line except the first, so the text never ends with a
		// newline.
		if (compareText != "") {
			compareText = compareText + "\n";
		}
				
		// word is empty, so every "_card" in the localized label is deleted before the
		// yellow-tagged server value is appended.
		compareText = compareText + gm.localizationManager.GetLocalizedValue(key).Replace("_card", word) + ": <color=yellow>" + serverParameter + "</color>";
		compareResult++;
	}

    public void Change(int _nCurrentPlayers)
    {
	}

    void OnClick(){}

    public void Join()
    {
        // The coroutine runs on this component, so deactivating or destroying the row stops the
        // join midway.
        StartCoroutine(lobby.JoinRoom(new ListedRoom { id = tableId, rules = rules, isQuikTable = isDefault }, password));
        GameManager.instance.waitingPanel.Show(1, true);
    }
}
