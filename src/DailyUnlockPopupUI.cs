/*
 * Shows a popup announcing that the daily puzzle is unlocked. ShowPopup activates it, logs a
 * screen event and plays the show clip. The OK button starts a hide that waits for the clip to
 * end, then deactivates the popup and opens the daily button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyUnlockPopupUI : MonoBehaviour {
	private bool isShow = false;
	public bool IsShow { get { return isShow; } }

	public Animation anim;
	public ButtonUI OKButton;

	private static readonly string ShowAnimName = "DailyUnlockPopup_Show";
	private static readonly string HideAnimName = "DailyUnlockPopup_Hide";

	// Use this for initialization
	void Start () {
		OKButton.SetDel(HidePopup);
	}
	
	public void ShowPopup() {
		if (IsShow) return;

		isShow = true;
		AnalyticsManager.Instance.ScreenEvent("daily_unlocked", true);
		this.gameObject.SetActive(true);
		anim.Play(ShowAnimName);
	}

	public void HidePopup() {
		if (!IsShow) return;

		isShow = false;
		AnalyticsManager.Instance.ScreenEvent("stage_top", MainUI.Instance.Game.StageInfo.analyticsKey, string.Empty);
		StartCoroutine(HidePopupEnum());
	}

	private IEnumerator HidePopupEnum() {
		anim.Play(HideAnimName);
		while (anim.IsPlaying(HideAnimName)) {
			yield return null;
		}
		// If the popup was shown again during the hide clip, isShow is true, so the coroutine
		// exits without deactivating the popup or opening the button.
		if (isShow) yield break;

		this.gameObject.SetActive(false);
		MainUI.Instance.CenterButtons.OpenDailyButton();
	}
}
