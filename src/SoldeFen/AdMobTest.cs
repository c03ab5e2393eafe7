/*
 * Button handlers for an ad test screen that call several ad network SDKs. The AdMob path checks
 * whether a rewarded video is loaded, requests one if it is not, and writes each step to
 * txtStatus. AdColony takes two steps: the load handler configures the SDK, and once configuration
 * completes it requests an interstitial. That result is stored in adColony for the show handler to
 * use. The other networks are called directly, with an init or load press expected before the
 * matching show press.
 */
using UnityEngine;
using UnityEngine.UI;
using AdColony;

namespace SoldeFen
{
    public class AdMobTest : MonoBehaviour
    {
        public Text txtStatus;

        /// <summary>
        /// Set only by the OnRequestInterstitial callback, so it stays null until a request has
        /// completed, and until then the show handler does nothing.
        /// </summary>
        private InterstitialAd adColony;

        public void OnBtnShowVideo ()
        {
            // A press while no video is loaded only starts a load, so a second press is needed to
            // show the video.
            if (!AdMob.Instance.IsVideoLoaded) {
				txtStatus.text = "Video has not been loaded";
				AdMob.Instance.LoadVideo ();
			} else {
				txtStatus.text = "Play video";
				AdMob.Instance.ShowVideo (delegate (bool success) {
					if (success) txtStatus.text = "Reward received";
				});
			}
        }

        public void OnBtnInterstitial ()
        {
            this.txtStatus.text = "Show interstitial";
            AdMob.Instance.ShowInterstitial ();
        }

        public void OnBtnInitUnityAds()
        {
        }

        public void OnBtnShowUnityAds()
        {
        }

        public void OnBtnInitVungle()
        {
            Vungle.init("YOUR_VUNGLE_APP_ID", "YOUR_VUNGLE_PLACEMENT_ID", string.Empty);
        }

        public void OnBtnShowVungle()
        {
            Vungle.playAd(true, string.Empty, 6);
        }

        public void OnBtnLoadAppLovin()
        {
            AppLovin.LoadRewardedInterstitial();
        }

        public void OnBtnShowAppLovin()
        {
            AppLovin.ShowRewardedInterstitial();
        }

        public void OnBtnLoadAdColony()
        {
            string appId = "YOUR_ADCOLONY_APP_ID";
            string zoneId = "YOUR_ADCOLONY_ZONE_ID";

            Debug.Log("Load Ad Colony");

            Ads.Configure(appId, null, new string[] { zoneId });
            // The interstitial request is made inside this callback because it must wait until the
            // SDK configuration has completed.
            Ads.OnConfigurationCompleted += delegate (System.Collections.Generic.List<Zone> zoneList)
            {
                Debug.Log(string.Concat("AdColony : Configure Complete ", zoneList.Count, " : ", zoneList[0].Identifier));
                Ads.RequestInterstitialAd(zoneId, null);
            };
            Ads.OnRequestInterstitial += delegate (InterstitialAd ad)
            {
                adColony = ad;

                Debug.Log("AdColony : OnRequestInterstitial");
            };
        }

        public void OnBtnShowAdColony()
        {
            if (adColony != null)
            {
                Ads.ShowAd(adColony);
            }
        }

        public void OnBtnInitIronSource()
        {
            IronSource.Agent.init ("YOUR_IRONSOURCE_APP_KEY");
            IronSource.Agent.loadInterstitial ();
        }

        public void OnBtnShowIronSourceInterstitial()
        {
             IronSource.Agent.showInterstitial ();
        }

        public void OnBtnShowIronSourceVideo()
        {
             IronSource.Agent.showRewardedVideo();
        }
    }
}
