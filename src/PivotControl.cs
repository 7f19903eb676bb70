/*
 * Switches a RectTransform's pivot between portrait and landscape values set in the inspector,
 * following orientation changes.
 */
using UnityEngine;

public class PivotControl : MonoBehaviour {
	[Header("Portrait")]
	public float verticalX;
	public float verticalY;

	[Header("Landscape")]
	public float horizontalX;
	public float horizontalY;

	RectTransform rt;

	void Awake () {
		rt = GetComponent<RectTransform> ();
		GameManager.instance.eventManager.orientationChanged.AddListener (OnOrientationChanged);
	}

	/// <summary>
	/// Applies the current orientation once, because the listener only reacts to later changes.
	/// </summary>
	void Start () {
		OnOrientationChanged ();
	}

	void OnOrientationChanged () {
		if (!GameManager.instance.isLandscapeOrientation) {
			rt.pivot = new Vector2 (verticalX, verticalY);
		} else {
			rt.pivot = new Vector2 (horizontalX, horizontalY);
		}
	}
}
