// Stand-ins for services that are not rebuilt: Unity Analytics, Google Mobile Ads, TextMesh Pro and
// the billing library's Obfuscator. Analytics and ads print one line for each call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            PlayerLoop.output.WriteLine("[analytics] " + customEventName + ": " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Stand-in: it does not decode the billing library's hidden data.</summary>
    public static class Obfuscator
    {
        public static byte[] DeObfuscate(byte[] data, int[] order, int key)
        {
            throw new NotSupportedException("stand-in: the billing library's Obfuscator is not part of this build");
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Text { }
}

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;
        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }
        public void LoadAd(AdRequest request) { loaded = true; UnityEngine.PlayerLoop.output.WriteLine("[ad] interstitial " + adUnitId + " loaded"); }
        public bool IsLoaded() { return loaded; }
        public void Show() { loaded = false; UnityEngine.PlayerLoop.output.WriteLine("[ad] interstitial " + adUnitId + " shown"); }
    }
}
