/*
 * Base for components that cache the GameManager singleton in gm. A subclass must call
 * SetGameManagerLink before it touches gm.
 */
using UnityEngine;

public class MyMonoBehaviour : MonoBehaviour {
	public GameManager gm;
	public void SetGameManagerLink() {
		gm = GameManager.instance;
	}
}
