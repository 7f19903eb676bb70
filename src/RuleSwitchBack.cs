/*
 * Stepper over GameManager.backs. Its range is the array's index span, and it shows the selected
 * sprite instead of text.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleSwitchBack : RuleSwitch {
	public Image image;
	public override void UpdateMaxValue() {
		maxValue = GameManager.instance.backs.Length - 1;
	}
	public override void ShowValue() {
		image.overrideSprite = GameManager.instance.backs [value];
	}
}
