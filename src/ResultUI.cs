/*
 * Runs the stage-clear screen. ShowResult picks a sequence by game mode: the tutorial shows a
 * banner and a single next button at once, while the basic and challenge coroutines wait for the
 * banner clip before laying out the restart, next and, in AR, share buttons; the challenge one
 * also awards stars one by one from the move count. The keys behind the clear and next-stage
 * labels are remembered through IsBasic, genius and nextTheme so a language change can fetch them
 * again. HideAnim tears everything down, ShowAnim replays the buttons and banner after a delay,
 * and sharing saves a GIF once per result before sending it with a localized comment.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultUI : MonoBehaviour {
    public ButtonUI TutoNextButton;
    public ButtonUI RestartButton;
    public ButtonUI NextButton;
    public ButtonUI ShareButton;
    public Animation ClearUI;
    public TextMeshProUGUI ClearText;
    public GameObject RestartStarObj;
    public GameObject NextStarObj;
    public Animation ShareGIFObj;
    public TextMeshProUGUI TextNext;
    public TextMeshProUGUI TextChallenge;

    public TextMeshProUGUI MoveText;
    public TextMeshProUGUI PerfectMoveText;

    public Animation[] StarAnims;
    public AudioClip[] StarClips;

    public Animation AllStarAnim;
    public AudioClip AllStarClip;

    private static readonly string DefaultClearKey = "RESULT_EXCELLENT";
    private static readonly string NextPuzzleKey = "RESULT_NEXT_PUZZLE";
    private static readonly string NextThemeKey = "RESULT_NEXT_THEME";
    private string challengeGeniusClearKey = "RESULT_GENIUS";
    private string[] basicClearKeys = { "RESULT_GENIUS_1", "RESULT_GENIUS_2", "RESULT_GENIUS_3", "RESULT_GENIUS_4", "RESULT_GENIUS_5", "RESULT_GENIUS_6", "RESULT_GENIUS_7" };
    private int currentGeniusIdx = -1;
    private string stageName = string.Empty;

    private bool IsTuto;
    private bool IsBasic;
    private bool isAnim;

    private bool saved;
    private bool nextTheme;
    private bool genius;
    private bool lastClearShow;
    private bool processNow;

    public bool IsAnim {
        get {
            return isAnim;
        }
    }

    /// <summary>
    /// Visibility follows the banner object, which HideClear deactivates only after its hide clip
    /// finishes.
    /// </summary>
    public bool IsShow {
        get {
            return ClearUI.gameObject.activeSelf;
        }
    }

    private void Start() {
        LanguageManager.Instance.LanguageChangeEvent += ChangeLanguage;
    }

    private void OnDestroy() {
        LanguageManager.Instance.LanguageChangeEvent -= ChangeLanguage;
    }

    /// <summary>
    /// Resets the per-result share state: saved makes Share record the GIF again for this stage,
    /// and processNow is cleared so a new share can start.
    /// </summary>
    public void ShowResult(StageInfo info, int fromStar, int moveCount) {
        stageName = info.GetTitleStr();

        saved = false;
        processNow = false;

        // A mode other than these three shows nothing.
        if(info.mode == GameMode.Tutorial) {
            ShowResultTutorial();
        }
        else if(info.mode == GameMode.Challenge) {
            StartCoroutine(ShowResultChallenge(info, fromStar, moveCount));
        }
        else if(info.mode == GameMode.Basic) {
            StartCoroutine(ShowResultBasic(info));
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored; a star with no matching entry in StarClips still animates
    /// but plays no sound.
    /// </summary>
    private void GetStar(int idx) {
        if(idx < 0 || idx >= StarAnims.Length) {
            return;
        }

        StarAnims[idx].gameObject.SetActive(true);
        Animation a = StarAnims[idx];
        if(a) {
            a.Play("Challenge_Star_Get");
        }

        if(idx < StarClips.Length) {
            AudioManager.Instance.PlaySE(StarClips[idx], Vector3.zero, AudioManager.SEVolume, 1f, false);
        }
    }

    private void ShowResultTutorial() {
        GameManager.Instance.ZoomOut(0.5f);

        ClearUI.gameObject.SetActive(true);

        // Korean and Japanese use the English banner text; the same check repeats wherever
        // ClearText is set.
        if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
            ClearText.text = LanguageManager.Instance.GetText(Language.EN, DefaultClearKey);
        }
        else {
            ClearText.text = LanguageManager.Instance.GetText(DefaultClearKey);
        }

        ClearUI.Play("Clear_Show");

        TutoNextButton.ShowAnim();
        TutoNextButton.SetDel(OnClickedTutoNextButton);
        TutoNextButton.SetShine(true);

        // IsTuto later makes HideClear pick the tutorial hide clip.
        IsTuto = true;
        AudioManager.Instance.PlayBGMAfter(false, GameMode.Tutorial, 1.5f);
    }

    private IEnumerator ShowResultBasic(StageInfo info) {
        IsTuto = false;
        IsBasic = true;
        isAnim = true;
        
        // Picks a key other than the previous one: Range with int bounds excludes the upper bound,
        // giving 0..5 for seven keys, and rolls at or above the last index shift up by one. With
        // currentGeniusIdx 3, a roll of 3 becomes 4, leaving 0..6 without 3; on the first call the
        // index is -1, so every roll shifts and the result falls in 1..6.
        int newIdx = UnityEngine.Random.Range(0, basicClearKeys.Length - 1);
        if(newIdx >= currentGeniusIdx) {
            newIdx++;
        }

        currentGeniusIdx = newIdx;

        if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
            ClearText.text = LanguageManager.Instance.GetText(Language.EN, basicClearKeys[currentGeniusIdx]);
        }
        else {
            ClearText.text = LanguageManager.Instance.GetText(basicClearKeys[currentGeniusIdx]);
        }

        genius = true;

        ClearUI.gameObject.SetActive(true);
        ClearUI.Play("Clear_Show");

        // The buttons appear only after the banner's show clip has finished.
        while(ClearUI.IsPlaying("Clear_Show")) {
            yield return null;
        }

        // In AR the restart and next buttons sit 360 units either side and the share button is
        // shown; otherwise they sit at 240 and the share button and GIF preview are hidden
        // straight away.
        if(ARManager.Instance.IsOnAR) {
            RestartButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-360f, 0f);
            NextButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(360f, 0f);

            ShareButton.ShowAnim();
            ShareButton.SetDel(OnClickedShareButton);
        }
        else {
            RestartButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-240f, 0f);
            NextButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(240f, 0f);
            ShareButton.HideImmediatly();
            ShareGIFObj.gameObject.SetActive(false);
        }

        RestartButton.ShowAnim();
        TextChallenge.gameObject.SetActive(true);
        RestartButton.SetDel(OnClickedRestartButton);

        NextButton.ShowAnim();
        NextButton.SetDel(OnClickedNextButton);

        // A null next stage makes the label offer the next theme instead of the next puzzle;
        // nextTheme records which key was used so ChangeLanguage can fetch it again.
        StageInfo nextInfo = StageManager.Instance.FindNextStage(info);

        TextNext.gameObject.SetActive(true);
        if(nextInfo != null) {
            TextNext.text = LanguageManager.Instance.GetText(NextPuzzleKey);
            nextTheme = false;
        }
        else {
            TextNext.text = LanguageManager.Instance.GetText(NextThemeKey);
            nextTheme = true;
        }

        MainUI.Instance.AddUIAnimation(MainUI.Instance.CommonButtons, 0.2f, true, true);
        MainUI.Instance.AddUIAnimation(MainUI.Instance.Separator, 0.2f, true, true);

        AudioManager.Instance.PlayBGMAfter(false, GameMode.Basic, 1.5f);

        // The GIF preview appears 0.5 s after the buttons, and isAnim stays true until then.
        if(ARManager.Instance.IsOnAR) {
            yield return new WaitForSeconds(0.5f);
            ShareGIFObj.gameObject.SetActive(true);
            ShareGIFObj.Play("ShareGif_Show");
        }

        isAnim = false;
    }

    private IEnumerator ShowResultChallenge(StageInfo info, int fromStar, int moveCount) {
        IsTuto = false;
        IsBasic = false;
        isAnim = true;

        // toStar comes from the stage's perfect move count and the player's count; only an exact
        // match selects the genius banner.
        int toStar = StageManager.ChallengeStar(info.stage.move, moveCount);

        if(moveCount == info.stage.move) {
            if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
                ClearText.text = LanguageManager.Instance.GetText(Language.EN, challengeGeniusClearKey);
            }
            else {
                ClearText.text = LanguageManager.Instance.GetText(challengeGeniusClearKey);
            }

            genius = true;
        }
        else {
            if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
                ClearText.text = LanguageManager.Instance.GetText(Language.EN, DefaultClearKey);
            }
            else {
                ClearText.text = LanguageManager.Instance.GetText(DefaultClearKey);
            }

            genius = false;
        }

        // All stars start hidden so that a repeat clear shows only the stars earned this time.
        for(int a = 0; a < StarAnims.Length; a++) {
            StarAnims[a].gameObject.SetActive(false);
        }

        MoveText.text = moveCount.ToString();
        PerfectMoveText.text = info.stage.move.ToString();

        ClearUI.gameObject.SetActive(true);
        ClearUI.Play("Clear_Show");

        while(ClearUI.IsPlaying("Clear_Show")) {
            yield return null;
        }

        // Once the banner settles it switches to Clear_Change; 0.6 s later stars are awarded 0.45
        // s apart, so three stars take 1.35 s, followed by the all-star effect when toStar is 3.
        ClearUI.Play("Clear_Change");

        yield return new WaitForSeconds(0.6f);

        for(int i = 1; i <= toStar; i++) {
            GetStar(i - 1);
            yield return new WaitForSeconds(0.45f);
        }

        yield return new WaitForSeconds(0.05f);

        if(toStar == 3) {
            AllStarAnim.Play("Clear_AllStar");
            AudioManager.Instance.PlaySE(AllStarClip, Vector3.zero, AudioManager.SEVolume, 1f, false);
        }

        yield return new WaitForSeconds(0.3f);

        if(ARManager.Instance.IsOnAR) {
            RestartButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-360f, 0f);
            NextButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(360f, 0f);

            ShareButton.ShowAnim();
            ShareButton.SetDel(OnClickedShareButton);
        }
        else {
            RestartButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-240f, 0f);
            NextButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(240f, 0f);
            ShareButton.HideImmediatly();
            ShareGIFObj.gameObject.SetActive(false);
        }

        RestartButton.ShowAnim();
        TextChallenge.gameObject.SetActive(true);
        RestartButton.SetDel(OnClickedRestartButton);

        NextButton.ShowAnim();
        NextButton.SetDel(OnClickedNextButton);

        StageInfo nextInfo = StageManager.Instance.FindNextStage(info);

        TextNext.gameObject.SetActive(true);
        if(nextInfo != null) {
            TextNext.text = LanguageManager.Instance.GetText(NextPuzzleKey);
            nextTheme = false;
        }
        else {
            TextNext.text = LanguageManager.Instance.GetText(NextThemeKey);
            nextTheme = true;
        }

        MainUI.Instance.AddUIAnimation(MainUI.Instance.CommonButtons, 0.2f, true, true);
        MainUI.Instance.AddUIAnimation(MainUI.Instance.Separator, 0.2f, true, true);

        AudioManager.Instance.PlayBGMAfter(false, GameMode.Challenge, 1.5f);

        if(ARManager.Instance.IsOnAR) {
            yield return new WaitForSeconds(0.5f);
            ShareGIFObj.gameObject.SetActive(true);
            ShareGIFObj.Play("ShareGif_Show");
        }

        isAnim = false;
    }

    /// <summary>
    /// Fetches both labels again from the remembered keys: the basic key by index, else the
    /// challenge genius key, else the default key, with the same Korean and Japanese use of
    /// English.
    /// </summary>
    private void ChangeLanguage() {
        if(IsBasic) {
            if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
                ClearText.text = LanguageManager.Instance.GetText(Language.EN, basicClearKeys[currentGeniusIdx]);
            }
            else {
                ClearText.text = LanguageManager.Instance.GetText(basicClearKeys[currentGeniusIdx]);
            }
        }
        else if(genius) {
            if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
                ClearText.text = LanguageManager.Instance.GetText(Language.EN, challengeGeniusClearKey);
            }
            else {
                ClearText.text = LanguageManager.Instance.GetText(challengeGeniusClearKey);
            }
        }
        else {
            if(LanguageManager.Instance.Language == Language.KO || LanguageManager.Instance.Language == Language.JA) {
                ClearText.text = LanguageManager.Instance.GetText(Language.EN, DefaultClearKey);
            }
            else {
                ClearText.text = LanguageManager.Instance.GetText(DefaultClearKey);
            }
        }

        if(nextTheme) {
            TextNext.text = LanguageManager.Instance.GetText(NextThemeKey);
        }
        else {
            TextNext.text = LanguageManager.Instance.GetText(NextPuzzleKey);
        }
    }

    /// <summary>
    /// Hides the result screen before restarting, then lets the ad manager decide whether to show
    /// an ad.
    /// </summary>
    private void OnClickedRestartButton() {
        HideAnim();

        GameManager.Instance.RestartGame();

        GameAdManager.Instance.CheckAdShow();
    }

    private void OnClickedNextButton() {
        HideAnim();

        if(GameManager.Instance != null) {
            GameManager.Instance.NextStage();
        }

        GameAdManager.Instance.CheckAdShow();
    }

    /// <summary>
    /// The analytics event name embeds the tutorial step zero-padded to three digits; step 7 gives
    /// tutorial:stage_007:next.
    /// </summary>
    private void OnClickedTutoNextButton() {
        HideAnim();

        GameAnalytics.NewDesignEvent(string.Format("tutorial:stage_{0:000}:next", UserData.Instance.TutorialStep));

        if(GameManager.Instance != null) {
            GameManager.Instance.NextStage();
        }
    }

    public void ShowAnim(StageInfo info, float delay) {
        StartCoroutine(ShowAnimEnum(info, delay));
    }

    /// <summary>
    /// lastClearShow lets HideAnim cancel the banner part: if HideAnim runs during either wait, the
    /// flag is false by the time it is checked and the banner stays hidden.
    /// </summary>
    private IEnumerator ShowAnimEnum(StageInfo info, float delay) {
        lastClearShow = true;

        MainUI.Instance.AddUIAnimation(MainUI.Instance.CommonButtons, delay + 0.2f, true, true);
        MainUI.Instance.AddUIAnimation(MainUI.Instance.Separator, delay + 0.2f, true, true);

        yield return new WaitForSeconds(delay);

        if(info.mode == GameMode.Tutorial) {
            TutoNextButton.ShowAnim();
        }
        else {
            RestartButton.ShowAnim();
            NextButton.ShowAnim();

            if(ARManager.Instance.IsOnAR) {
                RestartButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-360f, 0f);
                NextButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(360f, 0f);

                ShareButton.ShowAnim();
                ShareButton.SetDel(OnClickedShareButton);
            }
            else {
                RestartButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-240f, 0f);
                NextButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(240f, 0f);
                ShareButton.HideImmediatly();
            }
        }

        yield return new WaitForSeconds(0.5f);

        if(lastClearShow) {
            // Basic and tutorial replay the banner from the start; challenge snaps Clear_Show to
            // its last frame and goes straight to Clear_Change, the state ShowResultChallenge
            // leaves it in.
            if(info.mode == GameMode.Basic || info.mode == GameMode.Tutorial) {
                ClearUI.gameObject.SetActive(true);
                ClearUI["Clear_Show"].time = 0f;
                ClearUI.Play("Clear_Show");
            }
            else {
                ClearUI.gameObject.SetActive(true);
                ClearUI["Clear_Show"].time = ClearUI["Clear_Show"].length;
                ClearUI.Play("Clear_Show");
                ClearUI.Sample();
                ClearUI.Stop();
                ClearUI.Play("Clear_Change");
            }
        }
    }

    /// <summary>
    /// The three buttons are always told to hide; the share GIF and banner coroutines start only
    /// when those objects are active.
    /// </summary>
    public void HideAnim() {
        TutoNextButton.HideAnim();
        RestartButton.HideAnim();
        NextButton.HideAnim();

        if(ShareButton.IsShow) {
            ShareButton.HideAnim();
        }

        if(ShareGIFObj.gameObject.activeSelf) {
            StartCoroutine(HideShareGIF());
        }

        lastClearShow = false;
        if(ClearUI.gameObject.activeSelf) {
            StartCoroutine(HideClear());
        }
    }

    private IEnumerator HideShareGIF() {
        ShareGIFObj.Play("ShareGif_Hide");

        while(ShareGIFObj.isPlaying) {
            yield return null;
        }

        ShareGIFObj.gameObject.SetActive(false);
    }

    private IEnumerator HideClear() {
        // The hide clip depends on the mode of the last result; IsTuto is cleared here while
        // IsBasic is left as it was for ChangeLanguage.
        if(IsTuto || IsBasic) {
            ClearUI.Play("Clear_Tutorial_Hide");
        }
        else {
            ClearUI.Play("Clear_Hide");
        }

        IsTuto = false;

        // The banner is deactivated only once its clip stops, which is also when IsShow turns
        // false.
        while(ClearUI.isPlaying) {
            yield return null;
        }

        ClearUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sharing works only in AR with GIF recording on; otherwise the tap does nothing.
    /// </summary>
    public void OnClickedShareButton() {
        if(!ARManager.Instance.IsOnAR) {
            return;
        }

        if(!GifManager.IsOn) {
            return;
        }

        StartCoroutine(Share());
    }

    private IEnumerator Share() {
        // processNow blocks a second share until the ShareGIF callback clears it, and the
        // indicator stays up in between.
        if(processNow) {
            yield break;
        }

        processNow = true;

        MainUI.Instance.IndicatorUI.SetDesc(string.Empty);
        MainUI.Instance.IndicatorUI.ShowUI();

        // The GIF is saved once per result, then a frame passes before the same file name is
        // shared.
        if(!saved) {
            GifManager.Instance.SaveRecord(RushHourHelper.ARGifFilenameName, false, false);
            saved = true;
            yield return null;
        }

        string shareFilename = RushHourHelper.ARGifFilenameName;
        // The localized comment is a format string whose first placeholder takes the stage title
        // captured in ShowResult.
        string text = string.Format(LanguageManager.Instance.GetText("AR_SHARE_COMMENT"), stageName) + "\nhttp://share.example/brickscape";

        GifManager.Instance.ShareGIF(shareFilename, text, () => {
            MainUI.Instance.IndicatorUI.HideUI();
            processNow = false;
        });
    }
}
