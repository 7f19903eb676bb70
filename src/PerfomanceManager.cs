/*
 * Sets the target frame rate from the power-saving preference: 30 when it is on, 60 otherwise.
 */
using UnityEngine;

public class PerfomanceManager {
	public static void UpdateFramerate () {
		if (Tools.GetBoolPlayerPref (Key.powerSaving)) {
			Application.targetFrameRate = 30;
		} else {
			Application.targetFrameRate = 60;
		}
	}
}
