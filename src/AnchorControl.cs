/*
 * Switches a RectTransform's anchors between a portrait and a landscape rectangle set in the
 * inspector. It subscribes in Awake and applies the current orientation once in Start.
 */
using UnityEngine;

public class AnchorControl : MonoBehaviour {
	public bool isHand;

	[Header("Portrait")]
	public float verticalMinX;
	public float verticalMaxX;
	public float verticalMinY;
	public float verticalMaxY;

	[Header("Landscape")]
	public float horizontalMinX;
	public float horizontalMaxX;
	public float horizontalMinY;
	public float horizontalMaxY;

	RectTransform rt;

	void Awake() {
		rt = GetComponent<RectTransform> ();
		GameManager.instance.eventManager.orientationChanged.AddListener (OnOrientationChanged);
	}
	void Start () {
		OnOrientationChanged ();
	}
	void OnOrientationChanged() {
		if (!GameManager.instance.isLandscapeOrientation) {
			rt.anchorMin = new Vector2 (verticalMinX, verticalMinY);
			rt.anchorMax = new Vector2 (verticalMaxX, verticalMaxY);
		} else {
			rt.anchorMin = new Vector2 (horizontalMinX, horizontalMinY);
			rt.anchorMax = new Vector2 (horizontalMaxX, horizontalMaxY);
		}

		// Runs after the anchors change so the Hand lays out against its new rectangle. When
		// isHand is true, a Hand component is required on this object.
		if (isHand) {
			GetComponent<Hand> ().OnOrientationChanged ();
		}
	}
}
