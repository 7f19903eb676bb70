/*
 * Plays the shared click sound when the object's Button is clicked or when its EventTrigger fires
 * a PointerDown entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;

public class ClickSound : MyMonoBehaviour {
	bool isInitialized;

	void Awake () {
		SetGameManagerLink ();

		Button b = GetComponent<Button> ();
		if (b != null) {
			b.onClick.AddListener (PlayClickSound);
		}
		EventTrigger et = GetComponent<EventTrigger> ();
		if (et != null) {
			// SingleOrDefault throws if more than one PointerDown entry exists. With no such
			// entry, no listener is added.
			EventTrigger.Entry downEntry = et.triggers.SingleOrDefault(a => a.eventID == EventTriggerType.PointerDown);
			if (downEntry != null) {
				downEntry.callback.AddListener ((_) => { PlayClickSound (); });
			}
		}
	}

	void PlayClickSound () {
		gm.soundManager.PlayClick ();
	}
}
