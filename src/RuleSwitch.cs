/*
 * Stepper for an integer setting stored in PlayerPrefs under the GameObject's name. Start seeds
 * the key with defaultValue, finds both child buttons and loads the stored value. IncreaseValue
 * and DecreaseValue move the value by one within minValue and maxValue, save it and call Refresh.
 * Subclasses override UpdateMaxValue and ShowValue to step through asset arrays.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleSwitch : MyMonoBehaviour {
	[Header("Parameters")]
	public int minValue;
	public int maxValue;
	public int defaultValue;
	public bool isRealValue;

	[Header("Links")]
	public Text textDescription;
	public Text textValue;
	
	[Header("Variables")]
	public int value;

	Button rightButton;
	Button leftButton;

	public bool isInitialized = false;

	void Start () {
		SetGameManagerLink ();
		if (textDescription != null) {
			textDescription.text = gm.localizationManager.GetLocalizedValue (name);
		}
		if (!PlayerPrefs.HasKey (name)) {
			PlayerPrefs.SetInt (name, defaultValue);
		}

		// Buttons are matched by these exact names, and Refresh needs both of them.
		foreach (Button button in GetComponentsInChildren<Button>()) {
			if (button.name == "RuleLeftButton") {
				leftButton = button;
			} else if (button.name == "RuleRightButton") {
				rightButton = button;
			}
		}

		value = PlayerPrefs.GetInt (name);
		Refresh ();

		isInitialized = true;
	}

	public virtual void UpdateMaxValue() {
	}

	public void IncreaseValue() {
		if (value < maxValue) {
			value++;
		}
		// The value is saved even at the bound, which rewrites the key unchanged.
		PlayerPrefs.SetInt (name, value);
		Refresh ();
	}
	public void DecreaseValue() {
		if (value > minValue) {
			value--;
		}
		PlayerPrefs.SetInt (name, value);
		Refresh ();
	}
	public void Refresh() {
		// The maximum is updated before the buttons are judged. With min 0 and max 3, a value of 3
		// disables only the right button, and min equal to max disables both.
		UpdateMaxValue ();
		leftButton.interactable = true;
		rightButton.interactable = true;
		if (value == minValue) {
			leftButton.interactable = false;
		} 
		if (value == maxValue) {
			rightButton.interactable = false;
		}
		ShowValue ();
		// The sound switch also applies the new volume at once.
		if (name == Key.sound) {
			GameManager.instance.soundManager.RefreshSettings();
		}
	}
	public virtual void ShowValue() {
		if (isRealValue) {
			textValue.text = value.ToString ();
		} else {
			// A text value shows a localized label keyed by name, "V" and the value, so a switch
			// named X with value 2 looks up XV2.
			textValue.text = gm.localizationManager.GetLocalizedValue (name + "V" + value);
		}
	}
	/// <summary>
	/// Changes only value and its display; it does not save to PlayerPrefs or update the buttons.
	/// </summary>
	public void Set(int _value) {
		value = _value;
		ShowValue ();
	}
}
