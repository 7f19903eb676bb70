/*
 * Paces interstitial ads with a round counter kept in PlayerPrefs. Initialize seeds the counter,
 * subscribes to orientation changes and loads a first ad. While ads are on, each orientation
 * change loads a new ad. CheckShowInterstitialAd, called per round, either adds one to the counter
 * or tries to show the ad and then reloads.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.UI;

public class AdMobManager {
	[Header("Links")]
	public RectTransform rtPanelTopScore;
	public RectTransform rtPanelLeftMenu;
	public RectTransform rtPanelRightMenu;

	[Header("Variables")]
	AdRequest request;

	InterstitialAd interstitial;
	public bool isAd;
	public bool isTablet;
	bool isInitialized;

	public void Initialize () {
		if (!PlayerPrefs.HasKey("RoundsSinceAdvertising")) {
			PlayerPrefs.SetInt ("RoundsSinceAdvertising", 0);
		}

		GameManager.instance.eventManager.orientationChanged.AddListener (OnOrientationChange);
		isAd = true;

		InitializeInterstitial ();
	}

	public void OnOrientationChange () {
		if (isAd) {
			InitializeInterstitial ();
		}
	}
	void InitializeInterstitial () {
		interstitial = new InterstitialAd("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
		request = new AdRequest.Builder().Build();
		interstitial.LoadAd(request);
	}

	public void CheckShowInterstitialAd () {
		if (isAd) {
			if (!PlayerPrefs.HasKey ("RoundsSinceAdvertising")) {
				PlayerPrefs.SetInt ("RoundsSinceAdvertising", 0);
			}
			int roundsSinceAdvertising = PlayerPrefs.GetInt ("RoundsSinceAdvertising");
			// The counter starts at 0 and gains 1 per call up to 21, so the 22nd call is the first
			// to try showing. If the ad is not loaded yet, the counter stays above 20 and each
			// later call tries again.
			if (roundsSinceAdvertising > 20) {
				if (interstitial.IsLoaded ()) {
					interstitial.Show ();
					PlayerPrefs.SetInt ("RoundsSinceAdvertising", 0);
				}
				interstitial.LoadAd (request);
			} else {
				PlayerPrefs.SetInt ("RoundsSinceAdvertising", roundsSinceAdvertising + 1);
			}
		}
	}
}
