/*
 * Shows the player's daily puzzle record and global statistics, read from static
 * DailyPuzzleManager values. Start subscribes to the manager's change events and OnDestroy removes
 * the same handlers. Init picks the record or no-record panel, refreshes every field and resets
 * the info panel to closed. A score counts as a real time only when it is above 0 and below
 * DailyPuzzleScoreMax; otherwise the field shows "-". The info button toggles the info panel and
 * sends open and close analytics events.
 */
using UnityEngine;
using TMPro;

public class DailyPuzzleUI : BaseUI {
	public TextMeshProUGUI WorldAverageTimeText;
	public TextMeshProUGUI InfoWorldAverageTimeText;
	public TextMeshProUGUI InfoFirstRecordText;
	public TextMeshProUGUI InfoDifficultyText;
	public TextMeshProUGUI InfoClearRateText;
	public TextMeshProUGUI PercentageText;
	public TextMeshProUGUI WorldRankText;
	public TextMeshProUGUI TimeText;
	public GameObject NoRecordObj;
	public GameObject RecordObj;
	public Animation infoAnim;

	private static readonly string InfoOpenAnimName = "DailyInfo_Open";
	private static readonly string InfoCloseAnimName = "DailyInfo_Close";

	private bool isInfoOpen = false;

	public ButtonUI DailyShareButton;

	// Use this for initialization
	void Start () {
		Init();
		// A score change reruns the whole of Init, which also collapses the info panel; the other
		// events refresh a single field each.
		DailyPuzzleManager.ScoreChanged += Init;
		DailyPuzzleManager.RankChanged += UpdateRank;
		DailyPuzzleManager.TotalCountChanged += UpdatePercent;
		DailyPuzzleManager.WorldAverageChanged += UpdateWorldAverage;
		DailyPuzzleManager.FirstScoreChanged += UpdateFirstScore;
		DailyPuzzleManager.ClearCountChanged += UpdateClearRate;

		DailyShareButton.SetDel(OnClickedShareButton);
	}

	void OnDestroy () {
		DailyPuzzleManager.ScoreChanged -= Init;
		DailyPuzzleManager.RankChanged -= UpdateRank;
		DailyPuzzleManager.TotalCountChanged -= UpdatePercent;
		DailyPuzzleManager.WorldAverageChanged -= UpdateWorldAverage;
		DailyPuzzleManager.FirstScoreChanged -= UpdateFirstScore;
		DailyPuzzleManager.ClearCountChanged -= UpdateClearRate;
	}

	public override void ShowAnim() {
		// The share button appears only when the panel goes from hidden to shown and a valid score
		// exists; the AR toggle is shown in either case.
		if (!IsShow && DailyPuzzleManager.Score > 0 && DailyPuzzleManager.Score < DailyPuzzleManager.DailyPuzzleScoreMax) {
			DailyShareButton.ShowAnim();
		}
		MainUI.Instance.AROnOffUI.ShowAnim();
		base.ShowAnim();
	}

    public override void HideAnim()
    {
		base.HideAnim();
		// HideAnim hides the share button only if it is showing, while HideImmediatly hides it
		// unconditionally.
		if (DailyShareButton.IsShow) {
			DailyShareButton.HideAnim();
		}
    }

    public override void HideImmediatly()
    {
		base.HideImmediatly();
		DailyShareButton.HideImmediatly();
    }

    public void Init() {
		// The no-record panel is used when there is no positive rank or when the score has no
		// valid time.
		if (DailyPuzzleManager.Rank <= 0 || DailyPuzzleManager.Score >= DailyPuzzleManager.DailyPuzzleScoreMax) {
			NoRecordObj.SetActive(true);
			RecordObj.SetActive(false);
		} else {
			NoRecordObj.SetActive(false);
			RecordObj.SetActive(true);
		}

		UpdateRank();
		UpdatePercent();
		UpdateWorldAverage();
		UpdateFirstScore();
		UpdateScore();
		UpdateClearRate();
		UpdateDifficulty();
		
		// Play followed by Sample applies the first frame of the open clip, and Stop halts it
		// there. This leaves the panel at its starting pose, which matches isInfoOpen being false.
		infoAnim.Play(InfoOpenAnimName);
		infoAnim.Sample();
		infoAnim.Stop();
		isInfoOpen = false;
	}

	private void UpdateRank() {
		int rank = DailyPuzzleManager.Rank;
		WorldRankText.text = rank.ToString();

		// A rank change also refreshes the percent text.
		UpdatePercent();
	}

	private void UpdatePercent() {
		PercentageText.text = DailyPuzzleManager.PercentText;
	}

	private void UpdateWorldAverage() {
		if (DailyPuzzleManager.WorldAverage > 0) {
			// The number is formatted at five sixths of the label's font size; for example, size
			// 60 gives 50.
			WorldAverageTimeText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.WorldAverage, WorldAverageTimeText.fontSize * 5 / 6);
			InfoWorldAverageTimeText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.WorldAverage, InfoWorldAverageTimeText.fontSize * 5 / 6);
		} else {
			WorldAverageTimeText.text = "-";
			InfoWorldAverageTimeText.text = "-";
		}
		
	}

	private void UpdateFirstScore() {
		if (DailyPuzzleManager.FirstScore > 0 && DailyPuzzleManager.FirstScore < DailyPuzzleManager.DailyPuzzleScoreMax) {
			InfoFirstRecordText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.FirstScore, InfoFirstRecordText.fontSize * 5 / 6);
		} else {
			InfoFirstRecordText.text = "-";
		}
	}

	private void UpdateClearRate() {
		if (DailyPuzzleManager.ClearCount >= 0 && DailyPuzzleManager.TotalCount > 0) {
			// Integer division truncates the rate: 37 clears out of 120 gives 3700 / 120 = 30%. A
			// TotalCount of zero shows "-" instead of dividing.
			int rate = DailyPuzzleManager.ClearCount * 100 / DailyPuzzleManager.TotalCount;
			InfoClearRateText.text = string.Format("{0}%", rate);
		} else {
			InfoClearRateText.text = "-";
		}
	}

	private void UpdateScore() {
		if (DailyPuzzleManager.Score > 0 && DailyPuzzleManager.Score < DailyPuzzleManager.DailyPuzzleScoreMax) {
			TimeText.text = DailyPuzzleManager.ScoreToTimeStr(DailyPuzzleManager.Score, TimeText.fontSize * 5 / 6);
		} else {
			TimeText.text = "-";
		}
	}

	private void UpdateDifficulty() {
		StageInfo stageInfo = MainUI.Instance.Game.StageInfo;
		if (stageInfo != null) {
			// The key is "DIFFICULTY_" followed by the uppercased name returned for the stage's
			// move count.
			InfoDifficultyText.text = LanguageManager.Instance.GetText(string.Format("DIFFICULTY_{0}", DailyPuzzleManager.GetDifficulty(stageInfo.stage.move).ToString().ToUpper()));
		} else {
			InfoDifficultyText.text = "-";
		}
	}

	private void OpenInfo() {
		// The guard keeps repeated opens from replaying the clip or logging the event twice.
		if (isInfoOpen) return;

		isInfoOpen = true;
		infoAnim.Play(InfoOpenAnimName);

		StageInfo stageInfo = MainUI.Instance.Game.StageInfo;
		if (stageInfo != null) {
			// The open event is logged only when stage info exists, while the close event is
			// always logged.
			AnalyticsManager.Instance.OpenDailyInfoEvent(stageInfo.dateStr, stageInfo.stage.move);
		}
	}

	private void CloseInfo() {
		if (!isInfoOpen) return;

		isInfoOpen = false;
		infoAnim.Play(InfoCloseAnimName);

		AnalyticsManager.Instance.CloseDailyInfoEvent();
	}

	public void OnClickedDailyInfoButton() {
		if (!isInfoOpen) {
			OpenInfo();
		} else {
			CloseInfo();
		}
	}

	public void OnClickedShareButton() {
		DailyPuzzleManager.ShareGIF("DAILY_MAIN", "daily_main");
	}
}
