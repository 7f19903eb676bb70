/*
 * Holds one audio source per sound cue with a play method for each, and applies the stored sound
 * setting to the global listener volume.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
	public AudioSource clickSound;
	public AudioSource soundDeal;
	public AudioSource soundWin;
	public AudioSource soundLose;
	public AudioSource soundRoundEnd;
	public AudioSource timeout;
	public AudioSource pass;
	public AudioSource suitOrder;
	public AudioSource yourTurn;
	
	public void PlayClick() {
		clickSound.Play ();
	}
	public void PlaySoundDeal() {
		soundDeal.Play ();
	}
	public void PlayWinSound() {
		soundWin.Play ();
	}
	public void PlayLoseSound() {
		soundLose.Play ();
	}
	public void PlayRoundEndSound() {
		soundRoundEnd.Play ();
	}
	public void PlayTimeout() {
		timeout.Play ();
	}
	public void PlaySuitOrder() {
		suitOrder.Play ();
	}
	public void PlayPass() {
		pass.Play ();
	}
	public void PlayYourTurn () {
		yourTurn.Play ();
	}

	/// <summary>
	/// Each step of the sound setting adds 0.2 of volume: 0 mutes, 3 gives 0.6 and 5 gives 1.0. A
	/// missing key reads as 0 and mutes.
	/// </summary>
	public void RefreshSettings () {
		int sound = PlayerPrefs.GetInt (Key.sound);
		if (sound == 0) {
			AudioListener.volume = 0;
		} else {
			AudioListener.volume = sound * 2 * 0.1f;
		}
	}
}
