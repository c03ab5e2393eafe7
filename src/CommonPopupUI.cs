/*
 * Runs a modal popup in one of two modes. One mode shows OK and Cancel buttons with optional
 * callbacks; the other shows a single OK button with no callbacks. Showing the popup hides
 * LeftRightUI if it is visible and remembers doing so, and ClosePopup shows it again. Visibility
 * is simply the GameObject's active state. The public constants are string keys exposed for
 * callers.
 */
using TMPro;
using UnityEngine;

public class CommonPopupUI : MonoBehaviour {
	public static readonly string MessageDailyGiveupStrKey = "MESSAGE_DAILY_GIVEUP";

	public static readonly string MessageQuitStrKey = "MESSAGE_QUIT";

	public static readonly string ErrorTimeSyncStrKey = "ERROR_FAIL_SYNC_TIME";

	public static readonly string ErrorFailPurchaseStrKey = "ERROR_FAIL_PURCHASE";

	public static readonly string ErrorFailSendRecordStrKey = "ERROR_FAIL_SEND_RECORD";

	public static readonly string ErrorFailSendUpdaterankStrKey = "ERROR_FAIL_SEND_UPDATERANK";

	public static readonly string ErrorDailyPlayedStrKey = "ERROR_DAILY_PLAYED";

	public ButtonUI OKButton;
	public ButtonUI CancelButton;
	public ButtonUI SingleOKButton;
	public TextMeshProUGUI DescText;

	private voidDelNoArg okDel;
	private voidDelNoArg cancelDel;

	public bool IsShow { get { return this.gameObject.activeSelf; } }

	/// <summary>
	/// True only after a two-button show that was given a cancel callback.
	/// </summary>
	public bool HasCancelDel { get { return cancelDel != null; } }

	/// <summary>
	/// Set only when this popup hid LeftRightUI, so closing shows again only what the popup itself
	/// hid.
	/// </summary>
	private bool leftRightShow = false;
	
	// Use this for initialization
	void Start () {
		OKButton.SetDel(OnClickedOkButton);
		CancelButton.SetDel(OnClickedCancelButton);
		SingleOKButton.SetDel(ClosePopup);
	}

	public delegate void voidDelNoArg();
	
	public void ShowPopup(string desc, voidDelNoArg okDel, voidDelNoArg cancelDel = null) {
		DescText.text = desc;
		this.okDel = okDel;
		this.cancelDel = cancelDel;

		this.gameObject.SetActive(true);
		OKButton.gameObject.SetActive(true);
		CancelButton.gameObject.SetActive(true);
		SingleOKButton.gameObject.SetActive(false);

		if (MainUI.Instance.LeftRightUI.IsShow) {
			leftRightShow = true;
			MainUI.Instance.LeftRightUI.HideAnim();
		}
	}

	public void ShowPopup(string desc) {
		DescText.text = desc;
		SingleOKButton.ShowAnim();
		okDel = null;
		cancelDel = null;

		this.gameObject.SetActive(true);
		OKButton.gameObject.SetActive(false);
		CancelButton.gameObject.SetActive(false);
		SingleOKButton.gameObject.SetActive(true);

		if (MainUI.Instance.LeftRightUI.IsShow) {
			leftRightShow = true;
			MainUI.Instance.LeftRightUI.HideAnim();
		}
	}

	public void ClosePopup() {
		// The callbacks are cleared so a stale one cannot fire after the next show.
		DescText.text = string.Empty;
		okDel = null;
		cancelDel = null;

		this.gameObject.SetActive(false);

		if (leftRightShow) {
			leftRightShow = false;
			MainUI.Instance.LeftRightUI.ShowAnim();
		}
	}

	public void OnClickedOkButton() {
		if (okDel != null) {
			// The callback runs before ClosePopup, so a popup shown from inside the callback is
			// closed right after it.
			okDel();
		}
		ClosePopup();
	}

	public void OnClickedCancelButton() {
		if (cancelDel != null) {
			cancelDel();
		}
		ClosePopup();
	}
}
