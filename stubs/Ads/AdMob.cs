// Stand-in for the SoldeFen AdMob wrapper plugin, written from how the game calls it: banner and
// interstitial calls are printed; a rewarded video is always loaded and counts as watched, its
// callback getting true on the next frame. Instance creates its own object on first use.
using System;
using System.Collections;
using UnityEngine;

namespace SoldeFen
{
    public class AdMob : MonoBehaviour
    {
        private static AdMob instance;

        public static AdMob Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("AdMob");
                    instance = go.AddComponent<AdMob>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        public bool IsVideoLoaded { get { return true; } }

        public void ShowBanner() { Debug.Log("[ad] banner shown"); }

        public void HideBanner() { Debug.Log("[ad] banner hidden"); }

        public void ShowInterstitial() { Debug.Log("[ad] interstitial shown"); }

        public void LoadVideo() { }

        public void ShowVideo(Action<bool> callback)
        {
            Debug.Log("[ad] rewarded video shown");
            StartCoroutine(Watched(callback));
        }

        private IEnumerator Watched(Action<bool> callback)
        {
            yield return null;
            callback(true);
        }
    }
}
