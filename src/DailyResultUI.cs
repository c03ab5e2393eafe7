/*
 * Shows the result screen after a daily puzzle is cleared. ShowResult fills the texts from the
 * clear time and DailyPuzzleManager, decides whether this is a new record, wires the buttons and
 * starts the show coroutine. That coroutine plays the show clip, then the change clip, then
 * reveals the check button. On a new record it also reveals the share button and the GIF prompt.
 * HideAnim cancels any running show sequence; isShow turns true at the start of a show but false
 * only after the hide clip ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DailyResultUI : BaseUI {
	public ButtonUI CheckButton;
	public ButtonUI ShareButton;
	public Animation animObj;
	public Animation shareGifObj;

	public TextMeshProUGUI CompleteTimeText;
	public TextMeshProUGUI OtherRecordNameText;
	public TextMeshProUGUI OtherRecordValueText;
	public TextMeshProUGUI PercentageText;
	public TextMeshProUGUI WorldRankText;
	public TextMeshProUGUI ExcellentText;

	/// <summary>
	/// Set by ShowResult before ShowAnim reads it; it decides whether the share button and GIF
	/// appear.
	/// </summary>
	private bool newRecord;

	private static readonly string DefaultClearStrKey = "DAILY_RESULT_EXCELLENT";
	private static readonly string NewRecordStrKey = "DAILY_RESULT_NEWRECORD";
	private static readonly string MY_BEST_KEY = "DAILY_RESULT_MY_BEST";
	private static readonly string WORLD_AVERAGE_KEY = "DAILY_RESULT_WORLD_AVERAGE";

	private bool isShow;
	public override bool IsShow {
		get {
			return isShow;
		}
	}

	public override void ShowAnim() {
		StartCoroutine(ShowAnimEnum());
	}

	private IEnumerator ShowAnimEnum() {
		isShow = true;
		animObj.gameObject.SetActive(true);
		animObj.Play("Daily_Result_Show");

		// Polls once per frame until the show clip stops.
		while (animObj.isPlaying) {
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);

		animObj.Play("Daily_Result_Change");
		yield return new WaitForSeconds(1);
		
		CheckButton.ShowAnim();
		if (newRecord) {
			ShareButton.ShowAnim();
			yield return new WaitForSeconds(0.5f);
			
			shareGifObj.gameObject.SetActive(true);
			shareGifObj.Play("ShareGif_Show");
		}
	}

	public override void HideAnim() {
		// Stopping coroutines cancels a show sequence still in progress, so it cannot reveal
		// buttons after hiding starts.
		StopAllCoroutines();
		StartCoroutine(HideAnimEnum());
	}

	private IEnumerator HideAnimEnum()  {
		CheckButton.HideAnim();
		
		animObj.Play("Daily_Result_Hide");
		if (ShareButton.IsShow) {
			ShareButton.HideAnim();
		}
		if (shareGifObj.gameObject.activeSelf) {
			shareGifObj.Play("ShareGif_Hide");
		}

		// isShow stays true until the hide clip finishes.
		while (animObj.isPlaying) {
			yield return null;
		}

		animObj.gameObject.SetActive(false);
		shareGifObj.gameObject.SetActive(false);
		isShow = false;
	}

	public override void ShowImmediatly() {
		CheckButton.ShowImmediatly();
		ShareButton.ShowImmediatly();
		animObj.gameObject.SetActive(true);
		isShow = true;
	}

	public override void HideImmediatly() {
		CheckButton.HideImmediatly();
		ShareButton.HideImmediatly();
		animObj.gameObject.SetActive(false);
		shareGifObj.gameObject.SetActive(false);
		isShow = false;
	}

	public void ShowResult(float clearTime) {
		MainUI.Instance.GameUI.HideImmediatly();

		// The clear time is converted to a score before formatting, the same form as the stored
		// scores.
		CompleteTimeText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.TimeToScore(clearTime), CompleteTimeText.fontSize * 5 / 6);

		newRecord = false;
		int score = DailyPuzzleManager.TimeToScore(clearTime);
		// A previous best counts only when it is strictly between 0 and the maximum. A lower score
		// is better: with a best of 5000, a score of 4800 is a new record, but 5000 is not.
		if (DailyPuzzleManager.LastScore > 0 && DailyPuzzleManager.LastScore < DailyPuzzleManager.DailyPuzzleScoreMax) {
			OtherRecordNameText.text = LanguageManager.Instance.GetText(MY_BEST_KEY);
			OtherRecordValueText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.LastScore, OtherRecordValueText.fontSize * 5 / 6);
			if (score < DailyPuzzleManager.LastScore) {
				newRecord = true;
			}
		} else {
			// With no valid previous best, any clear counts as a new record, and the comparison
			// line shows the world average instead.
			newRecord = true;
			OtherRecordNameText.text = LanguageManager.Instance.GetText(WORLD_AVERAGE_KEY);
			OtherRecordValueText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.WorldAverage, OtherRecordValueText.fontSize * 5 / 6);
		}

		PercentageText.text = DailyPuzzleManager.PercentText;
		int rank = DailyPuzzleManager.Rank;
		if (rank > 0) {
			WorldRankText.text = rank.ToString();
		} else {
			WorldRankText.text = "-";
		}

		if (newRecord) {
			// For Korean and Japanese, the headline uses the English text.
			if (LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
				ExcellentText.text = LanguageManager.Instance.GetText(Language.EN, NewRecordStrKey);
			} else {
				ExcellentText.text = LanguageManager.Instance.GetText(NewRecordStrKey);
			}
		} else {
			if (LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
				ExcellentText.text = LanguageManager.Instance.GetText(Language.EN, DefaultClearStrKey);
			} else {
				ExcellentText.text = LanguageManager.Instance.GetText(DefaultClearStrKey);
			}
		}

		CheckButton.SetDel(OnClickedCheckButton);
		ShareButton.SetDel(OnClickedShareButton);

		ShowAnim();

		AudioManager.Instance.PlayBGMAfter(false, GameMode.Daily, 1.5f);
	}

	private void OnClickedCheckButton() {
		HideAnim();
		// The check button hides the screen, returns to the daily main view, then checks whether
		// an ad should show.
		MainUI.Instance.BackToDailyMain();
		GameAdManager.Instance.CheckAdShow();
	}

	public void OnClickedShareButton() {
		DailyPuzzleManager.ShareGIF("RESULT_BUTTON", "result_button");
	}

	public void OnClickedShareGIF() {
		AudioManager.Instance.PlayButtonSound(ButtonSound.OK);
		DailyPuzzleManager.ShareGIF("RESULT_GIF", "result_gif");
	}
}
