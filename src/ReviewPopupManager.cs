/*
 * Shows a localized rate-the-app popup when the player's total clear count exactly equals one of a
 * fixed list of milestones. Once the player rates or declines, it stops showing for good.
 * CheckShowPopup looks up the current TotalClear in the milestone table. If that milestone's
 * PlayerPrefs flag is unset, it opens the popup through ShowPopup and then sets the flag.
 * ShowPopup pushes the analytics screen stack when the popup opens. Each button path (the Android
 * listeners and the iOS result handler) logs its choice and pops that stack.
 */
using UnityEngine;

public static class ReviewPopupManager
{
    #region Private Parameter

    private static MNPopup.MNPopupAction rateAppAction, laterAppAction, noAppAction, dismissAppAction;

    private static readonly string PopupFinishKey = "REVIEW_POPUP_FINISH";

    private static readonly string PopupShowKey = "REVIEW_POPUP_{0}";

    private static readonly string TitleKey = "REVIEW_POPUP_TITLE";

    private static readonly string BodyKey = "REVIEW_POPUP_BODY";

    private static readonly string OkKey = "REVIEW_POPUP_OK";

    private static readonly string NoKey = "REVIEW_POPUP_NO";

    private static readonly string LaterKey = "REVIEW_POPUP_LATER";

    private static readonly string androidAppURL = "market://details?id=com.cyvovik.brickscape";

    /// <summary>
    /// Stored as 1 or 0 under a single PlayerPrefs key, and any positive value reads as true. A
    /// missing key defaults to 0, so a fresh install starts unfinished.
    /// </summary>
    private static bool IsPopupFinish { get { return PlayerPrefs.GetInt(PopupFinishKey, 0) > 0; } set { PlayerPrefs.SetInt(PopupFinishKey, value ? 1 : 0); } }

    /// <summary>
    /// Matching is by exact equality, so a count between entries, such as 10, shows nothing.
    /// Per-milestone flags are keyed by array index rather than by value, so inserting or
    /// reordering entries changes which saved flags apply.
    /// </summary>
    private static int[] showPopupStages = new int[]
    {
            9, 18, 36, 54, 72, 90, 108, 123, 138, 153, 168, 183, 198, 213, 228,

            243, 258, 303, 318, 333, 348, 363, 378, 393, 408, 423, 438, 453, 468,

            483, 498, 513, 528, 543, 558, 573, 588, 603, 618, 633
    };

    /// <summary>
	/// Is Container has showPopupStage index
	/// </summary>
    private static bool IsShowPopup(int idx)
    {
        // Index 3 gives the key REVIEW_POPUP_3. A missing key reads as 0, meaning this milestone
        // has not been shown yet.
        string key = string.Format(PopupShowKey, idx);
        return PlayerPrefs.GetInt(key, 0) > 0;
    }

    private static void SetShowPopup(int idx)
    {
        string key = string.Format(PopupShowKey, idx);
        PlayerPrefs.SetInt(key, 1);
    }

    #endregion //Private Variable

    #region Private Function

    /// <summary>
    /// Only RATED and DECLINED set the permanent finish flag. REMIND and any other result leave
    /// later milestones free to show the popup again.
    /// </summary>
    private static void IOSRateUsComplete(IOSDialogResult result)
    {
        if (result == IOSDialogResult.RATED || result == IOSDialogResult.DECLINED)
            IsPopupFinish = true;

        if (result == IOSDialogResult.RATED)
        {
            // 예에 해당하는 버튼을 누른 경우
            AnalyticsManager.Instance.ReviewPopupButtonEvent("yes", UserData.Instance.TotalClear);
        }
        else if (result == IOSDialogResult.DECLINED)
        {
            // 아니오에 해당하는 버튼을 누른 경우
            AnalyticsManager.Instance.ReviewPopupButtonEvent("no", UserData.Instance.TotalClear);
        }
        else if (result == IOSDialogResult.REMIND)
        {
            AnalyticsManager.Instance.ReviewPopupButtonEvent("later", UserData.Instance.TotalClear);
        }
        else
        {
            AnalyticsManager.Instance.ReviewPopupButtonEvent("else", UserData.Instance.TotalClear);
        }

        // Balances the StackCurrentScreen call that ShowPopup makes after opening the popup.
        AnalyticsManager.Instance.PopScreenStack();
    }

    #endregion //Private Function

    #region Public Function

    public static void CheckShowPopup()
    {
        // After a rate or decline, no milestone can trigger again.
        if (IsPopupFinish) return;

        int showPopupStageIndex = -1;
        // Linear search, and the entries are distinct, so at most one index matches; for example,
        // TotalClear 36 gives index 2.
        for (int i = 0; i < showPopupStages.Length; i++)
        {
            if (showPopupStages[i] == UserData.Instance.TotalClear)
            {
                showPopupStageIndex = i;
                break;
            }
        }

        if (showPopupStageIndex >= 0)
        {
            // The per-index flag keeps a repeated call at the same clear count from reopening the
            // popup.
            if (!IsShowPopup(showPopupStageIndex))
            {
                ShowPopup();
                // Set right after showing, whichever button is chosen later, so "later" or a
                // dismiss still uses up this milestone.
                SetShowPopup(showPopupStageIndex);
            }
        }
    }

    private static void ShowPopup()
    {
        string title = LanguageManager.Instance.GetText(TitleKey);
        string message = LanguageManager.Instance.GetText(BodyKey);
        string ok = LanguageManager.Instance.GetText(OkKey);
        string no = LanguageManager.Instance.GetText(NoKey);
        string later = LanguageManager.Instance.GetText(LaterKey);

        MNRateUsPopup popup = new MNRateUsPopup(title, message, ok, no, later);

        #region Android
        popup.SetAndroidAppUrl(androidAppURL);

        // Declining ends all future popups, the same as rating.
        popup.AddDeclineListener(() =>
        {
            IsPopupFinish = true;

            AnalyticsManager.Instance.ReviewPopupButtonEvent("no", UserData.Instance.TotalClear);
            AnalyticsManager.Instance.PopScreenStack();
        });

        // Remind and dismiss leave the finish flag unset, so the next milestone can still show the
        // popup.
        popup.AddRemindListener(() =>
        {
            AnalyticsManager.Instance.ReviewPopupButtonEvent("later", UserData.Instance.TotalClear);
            AnalyticsManager.Instance.PopScreenStack();
        });

        popup.AddRateUsListener(() =>
        {
            IsPopupFinish = true;

            AnalyticsManager.Instance.ReviewPopupButtonEvent("yes", UserData.Instance.TotalClear);
            AnalyticsManager.Instance.PopScreenStack();
        });

        popup.AddDismissListener(() =>
        {
            AnalyticsManager.Instance.ReviewPopupButtonEvent("dismiss", UserData.Instance.TotalClear);
            AnalyticsManager.Instance.PopScreenStack();
        });

        #endregion
        popup.Show();

        // Every listener calls PopScreenStack, which relies on this push.
        AnalyticsManager.Instance.StackCurrentScreen();
        AnalyticsManager.Instance.ScreenEvent("review_top", true);
        AnalyticsManager.Instance.ReviewAppearEvent();
    }

    #endregion //Public Function
}
