/*
 * Binds a text input to one named rule. Four name rules live directly in PlayerPrefs and get
 * localized defaults on their first read. Other rules keep their text in value and are checked on
 * each edit before RuleControl.SaveRuleSet stores the set. OnEnable reloads and shows the value
 * each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleInputField : MonoBehaviour {
	[Header("Parameters")]
	public string rule;
	public string defaultValue;
	public bool withoutDescription;

	[Header("Properties")]
	public string value;

	RuleControl ruleControl;
	Text textDescription;
	InputField inputField;

	bool isListen = false;

	GameManager gm;

	void Awake () {
		gm = GameManager.instance;
		if (!withoutDescription){
			GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue (rule);
		}
		ruleControl = GetComponentInParent<RuleControl> ();
		inputField = GetComponentInChildren<InputField>();
		inputField.onValueChanged.AddListener(ValueChanged);
	}

	void OnEnable() {
		if (isPlayerPrefs ()) {
			value = GetPlayerPref ();
		}
		// Missing or empty text falls back to defaultValue.
		if (value == null || value == "") {
			value = defaultValue;
		}
		ShowCurrentValue ();
	}

	bool isPlayerPrefs () {
		if (rule == Key.playerName || rule == Key.botName1 || rule == Key.botName2 || rule == Key.botName3) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// On first read, a name key is seeded with its localized default name, so the key always
	/// exists afterwards.
	/// </summary>
	string GetPlayerPref() {
		if (!PlayerPrefs.HasKey (rule)) {
			if (rule == Key.playerName) {
				PlayerPrefs.SetString (rule, gm.localizationManager.GetLocalizedValue (Key.player));
			} else if (rule == Key.botName1) {
				PlayerPrefs.SetString (rule, gm.localizationManager.GetLocalizedValue (Key.flint));
			} else if (rule == Key.botName2) {
				PlayerPrefs.SetString (rule, gm.localizationManager.GetLocalizedValue (Key.silver));
			} else if (rule == Key.botName3) {
				PlayerPrefs.SetString (rule, gm.localizationManager.GetLocalizedValue (Key.pew));
			}
		}
		return PlayerPrefs.GetString (rule);
	}



	void ShowCurrentValue() {
		// Listening is off while the field is set from code, so the onValueChanged that this
		// assignment raises is ignored by ValueChanged.
		isListen = false;
		inputField.text = value;
		isListen = true;
	}
	void ValueChanged(string input) {
		// Empty input is ignored, so clearing the field keeps the last non-empty value and saves
		// nothing.
		if (isListen && input != "") {
			value = inputField.text;

			if (isPlayerPrefs ()) {
				PlayerPrefs.SetString (rule, value);
				ruleControl.SaveRuleSet (true);
			} else {
				int intValue;
				bool isInt = int.TryParse (value, out intValue);
				// finalScore and nRounds must be at least 1, so "abc" or "0" becomes "1". Every
				// other rule only rejects non-numbers and negatives, so "-3" becomes "0" while "0"
				// is kept.
				if ((!isInt || intValue <= 0) && (rule == Key.finalScore || rule == Key.nRounds)) {
					value = "1";
					intValue = 1;
					// The corrected text is written back with listening off, so it does not
					// re-enter this method.
					ShowCurrentValue ();
				} else 
				if (!isInt || intValue < 0) {
					value = "0";
					intValue = 0;
					ShowCurrentValue ();
				}

				ruleControl.SaveRuleSet (true);
			}
		}
	}
}
