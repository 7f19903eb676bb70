/*
 * Stepper over GameManager.backgrounds. Showing a value also sets that sprite on the desk, so
 * stepping changes the table at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleSwitchBackground : RuleSwitch {
	public Image image;
	public override void UpdateMaxValue() {
		maxValue = GameManager.instance.backgrounds.Length - 1;
	}
	public override void ShowValue() {
		image.overrideSprite = GameManager.instance.backgrounds [value];
		GameManager.instance.desk.sprite = GameManager.instance.backgrounds [value];
	}
}
