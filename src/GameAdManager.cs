/*
 * Decides when to show a full-screen ad: each cleared stage adds fixed points, and each second
 * since the last ad adds one. Once the total passes the cut, it shows an interstitial and restarts
 * both. Players with ad removal gain no points and are never shown one.
 */
using System;
using UnityEngine;

public class GameAdManager : MonoBehaviour {
    public static GameAdManager Instance;

    private static readonly float ScorePerTime = 1;
    private static readonly float ScorePerStage = 60;
    private static readonly float ScorePerStageFirstTheme = 15;
    private static readonly float ScoreCut = 180;

    private float AdScore;
    DateTime prevAdTime;

	void Awake () {
        Instance = this;
	}

    void OnDestroy() {
        Instance = null;
    }

	void Start () {
        Init();
	}

    void Init() {
        AdScore = 0;
        prevAdTime = DateTime.Now;
    }

    public void ClearStage(bool isFirstTheme) {
        if(GameIAPManager.IsAdFree) return;

        AdScore += isFirstTheme ? ScorePerStageFirstTheme : ScorePerStage;
    }

    public void ClearTuto() {
        prevAdTime = DateTime.Now; //현재 시각으로 초기화
        AdScore = 0;
    }

    public void CheckAdShow() {
        if(GameIAPManager.IsAdFree) return;

        // Time is not stored but added at each check. For example, 60 stage points plus 121
        // seconds gives 181, which is over 180, so the ad shows.
        float currentAdScore = AdScore + ((float)(DateTime.Now - prevAdTime).TotalSeconds) * ScorePerTime;

        if(currentAdScore > ScoreCut) { //보여!
            AdScore = 0;
            prevAdTime = DateTime.Now;

            SoldeFen.AdMob.Instance.ShowInterstitial();
        }
    }

    // Plays a rewarded video; the reward runs from GameManager.Update once the video was watched.
    // Ad-free players get the reward without a video where skipWhenAdFree is set.
    public void ShowAdVideo(string toastKey, string gameAnalyticsKey, string googleAction, string googleLabel,
        string firebaseEvent, GameManager.voidDelNoArg onRewarded, bool skipWhenAdFree) {
        if(skipWhenAdFree && GameIAPManager.IsAdFree) {
            GameManager.Instance.AdSuccessActions.Add(onRewarded);
            return;
        }

        AnalyticsManager.Instance.AdVideoEvent(toastKey, gameAnalyticsKey, googleAction, googleLabel, firebaseEvent);

        if(!SoldeFen.AdMob.Instance.IsVideoLoaded) {
            SoldeFen.AdMob.Instance.LoadVideo();
            return;
        }

        SoldeFen.AdMob.Instance.ShowVideo(delegate (bool success) {
            if(success) {
                AnalyticsManager.Instance.AdVideoSuccessEvent(toastKey, gameAnalyticsKey);
                GameManager.Instance.AdSuccessActions.Add(onRewarded);
            }
        });
    }
	
}
