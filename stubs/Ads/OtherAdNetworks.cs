// Stand-ins for the AdColony, Vungle, AppLovin and IronSource SDKs, written from how
// SoldeFen/AdMobTest.cs calls them: each call is printed and nothing else happens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdColony
{
    public class AppOptions { }

    public class AdOptions { }

    public class Zone
    {
        public string Identifier;
    }

    public class InterstitialAd { }

    public static class Ads
    {
        /// <summary>
        /// This stub never raises these events, unlike AdColony, which raises them once
        /// configuration or an ad request finishes.
        /// </summary>
        public static event Action<List<Zone>> OnConfigurationCompleted;
        public static event Action<InterstitialAd> OnRequestInterstitial;

        public static void Configure(string appId, AppOptions options, string[] zoneIds) { Debug.Log("[ad] AdColony configure " + appId); }

        public static void RequestInterstitialAd(string zoneId, AdOptions options) { Debug.Log("[ad] AdColony request " + zoneId); }

        public static void ShowAd(InterstitialAd ad) { Debug.Log("[ad] AdColony interstitial shown"); }
    }
}

public static class Vungle
{
    public static void init(string appId, string placementId, string extra) { Debug.Log("[ad] Vungle init " + appId); }

    public static void playAd(bool incentivized, string user, int orientation) { Debug.Log("[ad] Vungle ad shown"); }
}

public static class AppLovin
{
    public static void LoadRewardedInterstitial() { Debug.Log("[ad] AppLovin load"); }

    public static void ShowRewardedInterstitial() { Debug.Log("[ad] AppLovin rewarded interstitial shown"); }
}

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    public void init(string appKey) { Debug.Log("[ad] IronSource init " + appKey); }

    public void loadInterstitial() { Debug.Log("[ad] IronSource load interstitial"); }

    public void showInterstitial() { Debug.Log("[ad] IronSource interstitial shown"); }

    public void showRewardedVideo() { Debug.Log("[ad] IronSource rewarded video shown"); }
}
