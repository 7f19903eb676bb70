/*
 * Keeps a RectTransform's vertical placement in step with the screen orientation that GameManager
 * reports. Awake subscribes to the orientation-changed event, and Start applies the layout once so
 * the first layout does not wait for an event.
 */
using UnityEngine;

public class PositionControl : MonoBehaviour {
	public float portraitOffsetMinY;
	public float landscapeOffsetMaxY;
	public float height;
	RectTransform rt;

	/// <summary>
	/// GameManager.instance and its eventManager must already exist at this point, or the
	/// subscription throws.
	/// </summary>
	void Awake() {
		rt = GetComponent<RectTransform>();
		GameManager.instance.eventManager.orientationChanged.AddListener(OnOrientationChanged);
	}
	/// <summary>
	/// No orientation event has fired yet, so the current orientation is applied here by hand.
	/// </summary>
	void Start() {
		OnOrientationChanged();
	}

	/// <summary>
	/// Portrait pins the bottom edge and landscape pins the top edge, and both then set the height.
	/// Setting sizeDelta resizes around the pivot, so the edge written just before stays in place
	/// only when the pivot sits on that edge.
	/// </summary>
	private void OnOrientationChanged() {
		if (!GameManager.instance.isLandscapeOrientation) {
			rt.offsetMin = new Vector2(rt.offsetMin.x, portraitOffsetMinY);
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
		}
		else {
			rt.offsetMax = new Vector2(rt.offsetMax.x, landscapeOffsetMaxY);
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
		}

	}
}
