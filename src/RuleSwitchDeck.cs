/*
 * Stepper over GameManager.decks that previews each deck by its SK sprite, ranging up to the last
 * index of the array.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleSwitchDeck : RuleSwitch {
	public Image image;
	public override void UpdateMaxValue() {
		maxValue = GameManager.instance.decks.Length - 1;
	}
	public override void ShowValue() {
		DeckItem deck = GameManager.instance.decks [value];
		image.overrideSprite = deck.SK;
	}
}
