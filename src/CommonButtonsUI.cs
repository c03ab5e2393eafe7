/*
 * Builds the main menu's shared button bar. Start wires four of the buttons to click handlers. The
 * shop and option buttons route through the MainUI found at startup, and only when it allows
 * button input. The ranking and star buttons open the platform leaderboard and achievements
 * directly, with no such check. Each show or hide call passes the same animation to all five
 * buttons and records the result in isShow, which IsShow reports.
 */
using UnityEngine;

public class CommonButtonsUI : BaseUI {
	public ButtonUI ShopButton;
	public ButtonUI OptionButton;
	public ButtonUI RankingButton;
	public ButtonUI StarButton;
	public PresentButtonUI PresentButton;
	public GameObject Separator;

	private MainUI mainUI;

	private bool isShow;
	public override bool IsShow { get { return isShow; } }

	// Use this for initialization
	void Start () {
		ShopButton.SetDel(OnClickedShopButton);
		OptionButton.SetDel(OnClickedOptionButton);
		RankingButton.SetDel(OnClickedRankingButton);
		StarButton.SetDel(OnClickedStarButton);

		// The MainUI is looked up once here, and the shop and option handlers reuse it.
		mainUI = FindObjectOfType<MainUI>();
	}

	void OnClickedShopButton() {
		// The click is ignored while MainUI reports button input as not possible; the ranking and
		// star handlers below have no such gate.
		if (!mainUI.IsButtonPossible) return;
		mainUI.ShowStore();
	}

	void OnClickedOptionButton() {
		if (!mainUI.IsButtonPossible) return;
		mainUI.ShowOption();
	}

	void OnClickedRankingButton() {
		PlatformDependent.ShowLeaderBoard();
	}

	void OnClickedStarButton() {
		PlatformDependent.ShowAchievement();
	}

	public override void ShowAnim() {
        ShopButton.ShowAnim();
        OptionButton.ShowAnim();
        RankingButton.ShowAnim();
        StarButton.ShowAnim();
        PresentButton.ShowAnim();
		// isShow is set as soon as the animations start, not when they end, so IsShow reports the
		// target state.
		isShow = true;
    }

    public override void HideAnim() {
        ShopButton.HideAnim();
        OptionButton.HideAnim();
        RankingButton.HideAnim();
        StarButton.HideAnim();
        PresentButton.HideAnim();
		isShow = false;
    }

    public override void ShowImmediatly() {
        ShopButton.ShowImmediatly();
        OptionButton.ShowImmediatly();
        RankingButton.ShowImmediatly();
        StarButton.ShowImmediatly();
        PresentButton.ShowImmediatly();
        isShow = true;
    }

    public override void HideImmediatly() {
        ShopButton.HideImmediatly();
        OptionButton.HideImmediatly();
        RankingButton.HideImmediatly();
        StarButton.HideImmediatly();
        PresentButton.HideImmediatly();
        isShow = false;
    }
}
