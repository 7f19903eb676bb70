/*
 * Reports a finished game to Unity Analytics as three custom events. The first carries player
 * settings read from PlayerPrefs through Key names. The second and third carry the table's rules
 * from table.rules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager {
	
	public void OnEndGame (Table table, bool isWin) {
		Rules rules = table.rules;
		bool isSingle = GameManager.instance.isSingle;

		// The dictionary keys are the parameter names the analytics backend receives, so changing
		// a key changes the name of the reported field.
		string eventName = "settings";
		Dictionary<string, object> customParameters = new Dictionary<string, object> ();
		customParameters.Add ("isSingle", isSingle);
		// The language goes in as the SystemLanguage enum value, boxed like every other entry as
		// object.
		customParameters.Add ("language", Application.systemLanguage);
		customParameters.Add ("isLandscape", Tools.GetBoolPlayerPref (Key.isLandscape));
		customParameters.Add ("sound", PlayerPrefs.GetInt (Key.sound));
		customParameters.Add ("powerSaving", Tools.GetBoolPlayerPref (Key.powerSaving));
		customParameters.Add ("animationSpeed", PlayerPrefs.GetInt (Key.animationSpeed));
		customParameters.Add ("difficulty", PlayerPrefs.GetInt (Key.difficulty));
		customParameters.Add ("sort", PlayerPrefs.GetInt (Key.sort));
		customParameters.Add ("isAutoTurn", Tools.GetBoolPlayerPref (Key.isAutoTurn));
		customParameters.Add ("isAutoDefenceConfirm", Tools.GetBoolPlayerPref (Key.isAutoDefenceConfirm));
		Analytics.CustomEvent (eventName, customParameters);

		// The rules are split so that no dictionary holds more than ten entries. This keeps each
		// event within the parameter limit Unity Analytics sets for one custom event.
		string eventName2 = "rules";
		Dictionary<string, object> customParameters2 = new Dictionary<string, object> ();
		customParameters2.Add ("nPlayers", rules.nPlayers);
		customParameters2.Add ("decksize", rules.deckSise);
		customParameters2.Add ("izPorDuraka", rules.izPodDuraka);
		customParameters2.Add ("attackOnlyNeighbors", rules.attackOnlyNeighbors);
		customParameters2.Add ("isTransfer", rules.isTransfer);
		customParameters2.Add ("isSpadesBySpades", rules.isSpadesBySpades);
		customParameters2.Add ("firstDefendFiveCards", rules.firstDefendFiveCards);
		customParameters2.Add ("maxAtackSix", rules.maxAtackSix);
		customParameters2.Add ("noAtackIfPlayerTake", rules.noAtackIfPlayerTake);
		customParameters2.Add ("firstTurnNotTransfer", rules.firstTurnNotTransfer);
		Analytics.CustomEvent (eventName2, customParameters2);

		string eventName3 = "rules2";
		Dictionary<string, object> customParameters3 = new Dictionary<string, object> ();
		customParameters3.Add ("isTrumpDiamonds", rules.isTrumpDiamonds);
		customParameters3.Add ("reshuffleSameSuit", rules.reshuffleSameSuit);
		customParameters3.Add ("equallyEndDistribution", rules.equallyEndDistribution);
		Analytics.CustomEvent (eventName3, customParameters3);
	}
}
