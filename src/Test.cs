/*
 * Logs two fixed messages each time the component is enabled.
 */
using UnityEngine;

public class Test : MonoBehaviour {
	void OnEnable () {
		Debug.Log ("OnEnable");
		Debug.Log ("End");
	}
}
