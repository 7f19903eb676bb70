/*
 * Binds a Toggle to one named boolean rule. Four settings rules are kept as boolean PlayerPrefs
 * through Tools. The others are fields of ruleControl.rules, written on change and then saved with
 * SaveRuleSet. OnEnable, also run whenever rulesChanged fires, pulls the current value into the
 * toggle with listening off. ChangeValue pushes user changes back, reloads the rules after some of
 * them and raises perfomanceChanged after powerSaving.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleToggle : MyMonoBehaviour {
	[Header("Parameters")]
	public string rule;
	public bool defaultValue;

	[Header("Properties")]
	public bool value;
	
	RuleControl ruleControl;
	Toggle toggle;
	Text description;

	public bool isListen = false;

	void Awake () {
		SetGameManagerLink ();

		description = GetComponentInChildren<Text> ();
		description.text = gm.localizationManager.GetLocalizedValue (rule);

		ruleControl = GetComponentInParent<RuleControl> ();
		toggle = GetComponentInChildren<Toggle> ();
		toggle.onValueChanged.AddListener (ChangeValue);
		// Registering OnEnable here refreshes the toggle when the rule set changes, even while the
		// object stays enabled.
		gm.eventManager.rulesChanged.AddListener (OnEnable);
	}
	void OnEnable() {
		// A rule that matches no branch leaves value as it was, so the toggle shows its previous
		// value.
		if (isPlayerPrefSettings ()) {
			value = GetPlayerPref ();
		} else 
		if (rule == Key.equallyEndDistribution) {
			value = ruleControl.rules.equallyEndDistribution;
		} else if (rule == Key.izPodDuraka) {
			value = ruleControl.rules.izPodDuraka;
		} else if (rule == Key.attackOnlyNeighbors) {
			value = ruleControl.rules.attackOnlyNeighbors;
		} else if (rule == Key.isTransfer) {
			value = ruleControl.rules.isTransfer;
		} else if (rule == Key.isSpadesBySpades) {
			value = ruleControl.rules.isSpadesBySpades;
		} else if (rule == Key.isTrumpDiamonds) {
			value = ruleControl.rules.isTrumpDiamonds;
		} else if (rule == Key.reshuffleSameSuit) {
			value = ruleControl.rules.reshuffleSameSuit;
		} else if (rule == Key.firstDefendFiveCards) {
			value = ruleControl.rules.firstDefendFiveCards;
		} else if (rule == Key.maxAtackSix) {
			value = ruleControl.rules.maxAtackSix;
		} else if (rule == Key.noAtackIfPlayerTake) {
			value = ruleControl.rules.noAtackIfPlayerTake;
		} else if (rule == Key.firstTurnNotTransfer) {
			value = ruleControl.rules.firstTurnNotTransfer;
		}
		// Listening is off while isOn is set, so the onValueChanged that this assignment raises is
		// not treated as a user click and is not saved again.
		isListen = false;
		toggle.isOn = value;
		isListen = true;
	}

	void InsertTextInDescription(string cardRule) {
		InsertTextInDescription (cardRule, "");
	}
	void InsertTextInDescription(string cardRule, string cardRule2) {
	}

	bool isPlayerPrefSettings () {
		if (rule == Key.powerSaving || rule == Key.isLandscape || rule == Key.isAutoTurn || rule == Key.isAutoDefenceConfirm) {
			return true;
		} else {
			return false;
		}
	}
	bool GetPlayerPref() {
		// The first read stores defaultValue, so later reads of the key find a stored value.
		if (!PlayerPrefs.HasKey (rule)) {
			Tools.SetBoolPlayerPref (rule, defaultValue);
		}
		return Tools.GetBoolPlayerPref(rule);
	}
	void ChangeValue(bool v) {
		if (isListen) {
			// The click sound plays only for user changes, because isListen filters out changes
			// made from code.
			gm.soundManager.PlayClick ();
			value = v;

			// Settings rules are written only to PlayerPrefs. Rule-set fields are also stored as a
			// whole through SaveRuleSet(true).
			if (isPlayerPrefSettings ()) {
				Tools.SetBoolPlayerPref (rule, value);
			} else {
				if (rule == Key.equallyEndDistribution) {
					ruleControl.rules.equallyEndDistribution = value;
				} else if (rule == Key.izPodDuraka) {
					ruleControl.rules.izPodDuraka = value;
				} else if (rule == Key.attackOnlyNeighbors) {
					ruleControl.rules.attackOnlyNeighbors = value;
				} else if (rule == Key.isTransfer) {
					ruleControl.rules.isTransfer = value;
				} else if (rule == Key.isSpadesBySpades) {
					ruleControl.rules.isSpadesBySpades = value;
				} else if (rule == Key.isTrumpDiamonds) {
					ruleControl.rules.isTrumpDiamonds = value;
				} else if (rule == Key.reshuffleSameSuit) {
					ruleControl.rules.reshuffleSameSuit = value;
				} else if (rule == Key.firstDefendFiveCards) {
					ruleControl.rules.firstDefendFiveCards = value;
				} else if (rule == Key.maxAtackSix) {
					ruleControl.rules.maxAtackSix = value;
				} else if (rule == Key.noAtackIfPlayerTake) {
					ruleControl.rules.noAtackIfPlayerTake = value;
				} else if (rule == Key.firstTurnNotTransfer) {
					ruleControl.rules.firstTurnNotTransfer = value;
				} 

				ruleControl.SaveRuleSet (true);
			}

			// Changes to these rules are followed by LoadRules, which runs after the save above.
			if (rule == Key.isSpadesBySpades || rule == Key.isJokers || rule == Key.isTransfer) {
				ruleControl.LoadRules ();
			}

			// A power-saving change raises perfomanceChanged, so subscribers can react to the new
			// setting at once.
			if (rule == Key.powerSaving) {
				gm.eventManager.perfomanceChanged.Invoke ();
			}
		}
	}
}
