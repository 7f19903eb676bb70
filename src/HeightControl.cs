/*
 * Sets a RectTransform's height from nVerticalStrings or nHorizontalStrings, depending on
 * orientation. The height is the count times a fixed step of 30 plus startHeight, so 3 and 30 give
 * 120. It is recomputed on every orientation change.
 */
using UnityEngine;

public class HeightControl : MonoBehaviour {
	public float startHeight = 30;
	public int nVerticalStrings;
	public int nHorizontalStrings;

	private float step = 30;

	RectTransform rt;
	bool isZeroized;

	void Awake() {
		GameManager.instance.eventManager.orientationChanged.AddListener (OnOrientationChanged);
	}
	void Start () {
		OnOrientationChanged ();
	}
	void OnOrientationChanged() {
		// Fetched on the first call, so the method works whether the event or Start runs it first.
		if (rt == null) {
			rt = GetComponent<RectTransform> ();
		}
		if (isZeroized) {
			rt.sizeDelta = new Vector2 (rt.sizeDelta.x, 0);
			return;
		}
		if (!GameManager.instance.isLandscapeOrientation) {
			rt.sizeDelta = new Vector2 (rt.sizeDelta.x, nVerticalStrings * step + startHeight);
		} else {
			rt.sizeDelta = new Vector2 (rt.sizeDelta.x, nHorizontalStrings * step + startHeight);
		}
	}
}
