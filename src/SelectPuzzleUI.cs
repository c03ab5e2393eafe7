/*
 * Runs a Unity screen that lists one theme button per stage set from StageManager and, when a
 * theme is clicked, opens a block of stage rows right below it by growing that block's height
 * along a curve while scrolling the content. ShowUI starts ShowAnim, which builds the theme
 * buttons on the first call to Init and refreshes them on later calls through UpdateData. It then
 * reveals the buttons in a stagger and can reopen a given set. HideUI runs HideAnim in reverse.
 * Stage rows and spacer objects are created once as a fixed pool under StagesParent and reused for
 * every set. The shared isAnim flag blocks clicks, showing and hiding while a coroutine is
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectPuzzleUI : MonoBehaviour
{
    public ThemeItem ThemeButtonSample;
    public Animation anim;
    public ScrollRect scrollRect;
    public RectTransform ViewPort;
    public RectTransform Content;
    public VerticalLayoutGroup vlg;
    public ContentSizeFitter csf;
    public ButtonUI DailyPuzzleButton;
    public ButtonUI DailyLockButton;
    public GameObject DailyPuzzleButtonYet;
    public GameObject ChallengePuzzleButtonYet;
    public TextMeshProUGUI DailyOpenConditinoText;
    public TextMeshProUGUI TitleText;
    public ButtonUI ModeToggleButton;
    public GameObject ModeToggleIconBasic;
    public GameObject ModeToggleIconChallenge;

    public GameObject TitleIconBasic;
    public GameObject TitleIconChallenge;

    /// <summary>
    /// Set once, on the first show; viewPortHeight is cached from then on, so later viewport
    /// resizes are not picked up by the visibility checks.
    /// </summary>
    private bool initViewPortHeight = false;
    private float viewPortHeight;
    private GameMode mode = GameMode.Basic;
    /// <summary>
    /// Static, so another screen can store the name of the set just cleared before this one opens;
    /// Init and UpdateData read it to pick the button to shine and then reset it to empty, so the
    /// shine plays only once.
    /// </summary>
    public static string clearSetName = string.Empty;
    private bool isInit = false;
    public StageItemRowUI stageRowSample;
    public GameObject spaceSample;
    public GameObject StagesParent;
    private StageSet stageSet;
    private bool stageInit = false;
    List<ThemeItem> themeButtons = new List<ThemeItem>();
    /// <summary>
    /// Size of the pool of stage rows; a set needing more rows is cut to this count in ShowStages.
    /// </summary>
    private static readonly int stageRowMax = 20;
    /// <summary>
    /// Size of the pool of spacers placed between skin groups; ShowStages stops adding rows once it
    /// runs out of spacers.
    /// </summary>
    private static readonly int spaceMax = 4;
    private static readonly string BASIC_MODE_TITLE = "SELECT_PUZZLE_BASIC_MODE";
    private static readonly string CHALLENGE_MODE_TITLE = "SELECT_PUZZLE_CHALLENGE_MODE";
    /// <summary>
    /// Fallback value; Init replaces it with the measured height of the first theme button, and
    /// CloseStagesEnum uses it to work out the height of the list without stages.
    /// </summary>
    float themeHeight = 220f;
    List<StageItemRowUI> buttonRows = new List<StageItemRowUI>();
    List<StageItem> stageButtons = new List<StageItem>();
    List<GameObject> spaces = new List<GameObject>();
    /// <summary>
    /// Both sizes are replaced in InitStageButtons by the sizeDelta heights of the sample row and
    /// the sample spacer.
    /// </summary>
    float rowSize = 130f;
    float spaceSize = 60f;
    public AnimationCurve OpenCurve;
    public AnimationCurve CloseCurve;
    public AnimationCurve OpenButtonMoveCurve;
    public AnimationCurve CloseButtonMoveCurve;

    enum AnimState
    {
        Hide,
        Showing,
        Show,
        Hiding,
        ToStage,
        FromStage
    }
    
    /// <summary>
    /// Callbacks let each ShowingButtonAnimation overload run any per-item animation in the same
    /// staggered order.
    /// </summary>
    private delegate void buttonAnimDelegate(ThemeItem item);
    private delegate void stageButtonAnimDelegate(StageItemRowUI row);

    void InitViewPortHeight()
    {
        if (initViewPortHeight)
        {
            return;
        }
        viewPortHeight = ViewPort.rect.height;
        initViewPortHeight = true;
    }

    /// <summary>
    /// Returns the first theme button whose lower edge (-anchoredPosition.y + half height) lies
    /// past the current scroll offset, meaning it reaches into the viewport. Example: offset 300,
    /// button at y -250 with height 220 gives 360 &gt; 300, so it counts. Returns -1 when none
    /// does.
    /// </summary>
    private int GetShowIdxMin()
    {
        float minHeight = Content.anchoredPosition.y;
        for (int i = 0; i < themeButtons.Count; i++)
        {
            var tr = themeButtons[i].GetComponent<RectTransform>();
            if (tr)
            {
                if ((-tr.anchoredPosition.y + tr.rect.height / 2f) > minHeight)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Scans from the end for the last theme button whose upper edge lies above the viewport bottom
    /// (scroll offset + viewPortHeight). It needs InitViewPortHeight to have run first.
    /// </summary>
    private int GetShowIdxMax()
    {
        float minHeight = Content.anchoredPosition.y;
        for (int i = themeButtons.Count - 1; i >= 0; i--)
        {
            var tr = themeButtons[i].GetComponent<RectTransform>();
            if (tr)
            {
                if ((-tr.anchoredPosition.y - tr.rect.height / 2f) < (minHeight + viewPortHeight))
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Same test as GetShowIdxMin, but for the stage rows. The rows are children of StagesParent,
    /// so their y is shifted by the parent's y plus half its height to bring it into content
    /// coordinates.
    /// </summary>
    private int GetShowIdxStageMin()
    {
        float minHeight = Content.anchoredPosition.y;
        var parTr = StagesParent.GetComponent<RectTransform>();
        float parOffset = parTr.anchoredPosition.y + parTr.rect.height / 2f;
        for (int i = 0; i < buttonRows.Count; i++)
        {
            var tr = buttonRows[i].GetComponent<RectTransform>();
            if (tr)
            {
                if ((-(parOffset + tr.anchoredPosition.y) + tr.rect.height / 2f) > minHeight)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    private int GetShowIdxStageMax()
    {
        float minHeight = Content.anchoredPosition.y;
        var parTr = StagesParent.GetComponent<RectTransform>();
        float parOffset = parTr.anchoredPosition.y + parTr.rect.height / 2f;
        for (int i = buttonRows.Count - 1; i >= 0; i-- )
        {
            var tr = buttonRows[i].GetComponent<RectTransform>();
            if (tr)
            {
                if ((-(parOffset + tr.anchoredPosition.y) - tr.rect.height / 2f) < (minHeight + viewPortHeight))
                {
                    return i;
                }
            }
        }
        return -1;
    }


    /// <summary>
    /// The theme sample is destroyed at the end of the first call, so only the first call can build
    /// buttons; every later call becomes a refresh.
    /// </summary>
    public void Init()
    {
        if (isInit)
        {
            UpdateData();
            return;
        }
        isInit = true;

        var sets = StageManager.Instance.Sets;
        for (int i = 0; i < sets.Count; i++)
        {
            var item = Instantiate(ThemeButtonSample);
            var tr = item.transform;
            tr.SetParent(ThemeButtonSample.transform.parent);
            tr.localScale = Vector3.one;

            item.Init(mode == GameMode.Challenge, sets[i]);
            // The first button shines when the tutorial set was just cleared. Any other button
            // shines when the set before it was the one just cleared and this button's set is
            // owned (HasSet).
            if (i == 0)
            {
                if (clearSetName == StageManager.TutorialSetName)
                {
                    item.PlayShineAnim();
                }
            }
            else
            {
                if(sets[i - 1].shownName == clearSetName && item.HasSet)
                {
                    item.PlayShineAnim();
                }
            }
            themeButtons.Add(item);
        }

        // Reading index 0 needs at least one set in StageManager.
        themeHeight = themeButtons[0].GetComponent<RectTransform>().rect.height;
        clearSetName = string.Empty;
        Destroy(ThemeButtonSample.gameObject);
        DailyPuzzleButton.SetDel(OnClickedDailyPuzzleButton);
        ModeToggleButton.SetDel(OnClickedModeToggleButton);
        InitStageButtons();
        return;
    }

    public void UpdateData()
    {
        var sets = StageManager.Instance.Sets;
        int maxCnt = Mathf.Max(sets.Count, themeButtons.Count);
        for (int i = 0; i < maxCnt; i++)
        {
            // The challenge flag passed to Init follows the current mode, so a mode toggle
            // re-skins every button through this loop.
            themeButtons[i].Init(mode == GameMode.Challenge, sets[i]);
            if (i == 0)
            {
                if (clearSetName == StageManager.TutorialSetName)
                {
                    themeButtons[i].PlayShineAnim();
                }
            }
            else
            {
                if (sets[i - 1].shownName == clearSetName && themeButtons[i].HasSet)
                {
                    themeButtons[i].PlayShineAnim();
                }
            }
        }
        // If a set is open, its visible rows are rebuilt in place with the same lock rules as
        // ShowStages; rows and items past the set's stage count are not changed here.
        if (stageSet != null)
        {
            bool hasSet = stageSet.isFree || GameIAPManager.IsAllTheme || GameIAPManager.GetPurchased(stageSet.key);
            // Ceiling division: 23 stages at 5 per row gives 22/5 + 1 = 5 rows. An empty list
            // still gives (-1)/5 + 1 = 1, because C# integer division truncates toward zero.
            int rowCount = ((stageSet.stages.Count - 1) / StageManager.StageInRow) + 1;
            for (int i = 0; i < rowCount; i++)
            {
                var row = buttonRows[i];
                // A row is playable when the set is owned (free, all themes bought, or this key
                // bought), when it is one of the first FreeStageRowCount rows, or when UserData
                // reports the ad unlock for the row's first stage; other rows show ad items and
                // the lock overlay.
                bool rowShow = hasSet || i < StageManager.FreeStageRowCount || UserData.Instance.IsShowStageAd(stageSet, i * StageManager.StageInRow);

                for (int j = 0; j < StageManager.StageInRow; j++)
                {
                    int index = i * StageManager.StageInRow + j;
                    if (index >= stageSet.stages.Count)
                    {
                        continue;
                    }
                    if (rowShow)
                    {
                        row.stageItems[j].Init(mode == GameMode.Challenge, index, stageSet, stageSet.stages[index]);
                    }
                    else
                    {
                        row.stageItems[j].InitAd(index);
                    }
                }
                row.Init(mode, stageSet, i * StageManager.StageInRow);
                row.LockObj.SetActive(!rowShow);
            }
        }

            clearSetName = string.Empty;
    }

    /// <summary>
    /// isAnim is set here and cleared by ShowStages when its open or close finishes. The set is
    /// found by comparing the button's GameObject name to each set's shownName.
    /// </summary>
    public void OnClickedThemeButton(ThemeItem themeItem)
    {
        if(themeItem == null)
        {
            return;
        }
        if (isAnim)
        {
            return;
        }
        isAnim = true;
        themeItem.PlayClickAnim();
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);
        string setName = themeItem.gameObject.name;
        var sets = StageManager.Instance.Sets;
        for (int i = 0; i < sets.Count; i++)
        {
            if (sets[i].shownName == setName)
            {
                StartCoroutine(ShowStages(sets[i], i));
                // Tutorial analytics step 0 to 1 fires only on the first click of the named
                // tutorial theme.
                if (isTuto && tutorialStep == 0 && setName == "THE EARTH")
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tutorial:stage_003:stage_001");
                    tutorialStep = 1;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Stage clicks are ignored while an animation runs but do not set isAnim themselves. The stage
    /// opens, and the screen hides, only when GameManager exists and a StageInfo could be built.
    /// </summary>
    public void OnClickedStageItem(StageItem item)
    {
        if (isAnim)
        {
            return;
        }
        item.PlayClickAnim();
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);
        var info = StageInfo.CreateStageInfo(mode, stageSet, item.Idx);
        if(GameManager.Instance != null && info != null)
        {
            if (isTuto)
            {
                if (stageSet.shownName == "THE EARTH" && info.StageIdx == 0)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tutorial:stage_003:stage_002");
                    tutorialStep = 2;
                }
                // In tutorial mode the completion event is sent for any stage picked, while step 2
                // is set only for stage 0 of the tutorial theme.
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tutorial:stage_003:complete");
            }
            GameManager.Instance.SelectStage(info);
            HideUI();
        }
    }

    public StageSet StageSet { get { return stageSet; } }

    /// <summary>
    /// Destroys the pooled rows and spacers and empties the lists; stageInit stays true, so
    /// InitStageButtons does not recreate them.
    /// </summary>
    public void ClearStages()
    {
        for (int i = 0; i < buttonRows.Count; i++)
        {
            Destroy(buttonRows[i].gameObject);
        }
        for (int i = 0; i < spaces.Count; i++)
        {
            Destroy(spaces[i]);
        }
        stageButtons.Clear();
        spaces.Clear();
        buttonRows.Clear();
    }

    /// <summary>
    /// Does nothing in tutorial mode or once all themes are bought. Otherwise the buy button for a
    /// single theme is animated with true only for a set that is neither free nor bought, and with
    /// false in every other case, which is the same flag HideUI passes when hiding it.
    /// </summary>
    public void UpdatePurchaseButtons(StageSet set)
    {
        if (!GameIAPManager.IsAllTheme && !isTuto)
        {
            if (set != null && !GameIAPManager.GetPurchased(set.key) && !set.isFree)
            {
                MainUI.Instance.BuyThemeButton.Init(set);

                MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, true, true);
            }
            else if (!GameIAPManager.IsAdFree)
            {
                MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, false, true);
            }
            else
            {
                MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, false, true);
            }
        }
    }
    

    /// <summary>
    /// Builds the pools once: stageRowMax rows and spaceMax spacers, all inactive under
    /// StagesParent. It measures the sample heights before the samples are destroyed.
    /// </summary>
    private void InitStageButtons()
    {
        if (stageInit)
        {
            return;
        }
        stageInit = true;
        stageRowSample.gameObject.SetActive(false);
        spaceSample.gameObject.SetActive(false);
        var parTr = StagesParent.transform;
        for (int i = 0; i < stageRowMax; i++)
        {
            StageItemRowUI row = Instantiate(stageRowSample);
            row.transform.SetParent(parTr);
            row.transform.localScale = Vector3.one;
            row.gameObject.SetActive(false);
            buttonRows.Add(row);
        }
        for (int i = 0; i < spaceMax; i++)
        {
            GameObject obj = Instantiate(spaceSample);
            obj.transform.SetParent(parTr);
            obj.transform.localScale = Vector3.one;
            obj.gameObject.SetActive(false);
            spaces.Add(obj);
        }
        rowSize = stageRowSample.GetComponent<RectTransform>().sizeDelta.y;
        spaceSize = spaceSample.GetComponent<RectTransform>().sizeDelta.y;
        StagesParent.gameObject.SetActive(false);
        Destroy(stageRowSample.gameObject);
        Destroy(spaceSample.gameObject);
    }

    /// <summary>
    /// Opens the rows of stageSet under theme index. Clicking the theme that is already open closes
    /// it instead, and another open set is closed at once first.
    /// </summary>
    public IEnumerator ShowStages(StageSet stageSet, int index)
    {
        var anchorTm = themeButtons[index].GetComponent<RectTransform>();
        // The button's position relative to the viewport top; it is used below to keep the button
        // steady on screen while an earlier open block collapses.
        float anchorY = anchorTm.anchoredPosition.y + Content.anchoredPosition.y;
        if (this.stageSet != null)
        {
            if (this.stageSet == stageSet)
            {
                this.stageSet = null;
                UpdatePurchaseButtons(null);
                // The close starts after a delay of 0.3 s. The waits of 0.5 s and then 0.3 s give
                // time for the collapse and the theme button's close animation before input is
                // allowed again.
                StartCoroutine(CloseStagesEnum(0.3f));
                yield return new WaitForSeconds(0.5f);
                themeButtons[index].CloseAnim();
                scrollRect.enabled = true;

                yield return new WaitForSeconds(0.3f);
                AnalyticsManager.Instance.ScreenEventFirebase("select_puzzle", string.Empty);
                isAnim = false;
                yield break;
            }
            else
            {
                CloseStagesImmediatly();
            }
        }

        AnalyticsManager.Instance.ScreenEventFirebase("select_puzzle", stageSet.analyticsKey);
        // The block is collapsed to zero height and the layout is rebuilt at once, so the theme
        // positions read next already leave out any block that was open before.
        StagesParent.GetComponent<RectTransform>().sizeDelta = new Vector2(1400, 0);
        vlg.CalculateLayoutInputVertical();
        vlg.SetLayoutVertical();
        csf.SetLayoutVertical();
        // Moves the scroll so the clicked button keeps its screen y. Example: button y -900 with
        // scroll 500 gives anchorY -400; if the collapse moves it to -500, the scroll becomes 100
        // and -500 + 100 is still -400.
        float newContentY = anchorY - anchorTm.anchoredPosition.y;
        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, newContentY);
        this.stageSet = stageSet;
        InitStageButtons();
        stageButtons.Clear();
        UpdatePurchaseButtons(this.stageSet);
        bool hasSet = stageSet.isFree || GameIAPManager.IsAllTheme || GameIAPManager.GetPurchased(stageSet.key);
        int rowCount = ((stageSet.stages.Count - 1) / StageManager.StageInRow) + 1;
        // Rows per skin group, using the same ceiling division. With skinRepeatCount 10 and 5
        // stages per row, a spacer follows every 2 rows, but never after the last row.
        int rowPerSkin = ((stageSet.skinRepeatCount - 1) / StageManager.StageInRow) + 1;
        int rowInSkin = 0;

        if (rowCount > stageRowMax)
        {
            Debug.LogError("invalid row count");
            rowCount = stageRowMax;
        }
        int spaceIdx = 0;
        float size = 0;
        for (int i = 0; i < buttonRows.Count; i++)
        {
            buttonRows[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < rowCount; i++)
        {
            var row = buttonRows[i];
            row.gameObject.SetActive(true);
            // Sibling index i + spaceIdx puts rows and the spacers already placed in layout order
            // under StagesParent.
            row.transform.SetSiblingIndex(i + spaceIdx);
            size += rowSize;
            bool rowShow = hasSet || i < StageManager.FreeStageRowCount || UserData.Instance.IsShowStageAd(stageSet, i * StageManager.StageInRow);

            for (int j = 0; j < StageManager.StageInRow; j++)
            {
                int idx = i * StageManager.StageInRow + j;
                if (idx >= stageSet.stages.Count)
                {
                    // Slots past the last stage in the final row are hidden; on an empty set this
                    // hides every slot of the single row.
                    row.stageItems[j].gameObject.SetActive(false);
                    continue;
                }
                if (rowShow)
                {
                    row.stageItems[j].Init(mode == GameMode.Challenge, idx, stageSet, stageSet.stages[idx]);
                }
                else
                {
                    row.stageItems[j].InitAd(idx);
                }
                stageButtons.Add(row.stageItems[j]);

                if (isTuto && idx == 0 && stageSet.shownName == "THE EARTH")
                {
                    row.stageItems[j].PlayShineAnim();
                }
            }
            row.Init(mode, stageSet, i * StageManager.StageInRow);
            row.HideImmediatly();
            row.LockObj.SetActive(!rowShow);
            rowInSkin++;
            if (i < rowCount - 1 && rowInSkin >= rowPerSkin)
            {
                if (spaceIdx >= spaces.Count)
                {
                    // With only spaceMax spacers, any rows after the fifth skin group are left
                    // inactive from here on.
                    Debug.LogError("invalid space idx");
                    break;
                }
                var space = spaces[spaceIdx];
                spaceIdx++;
                space.transform.SetSiblingIndex(i + spaceIdx);
                space.gameObject.SetActive(true);
                size += spaceSize;
                rowInSkin = 0;
            }
        }

        // The final target height is the sum of row and spacer heights plus a fixed 70 units of
        // extra height.
        size += 70;
        // Putting StagesParent at sibling index index + 1 makes the vertical layout place it
        // directly after the child at index, the clicked theme, when the theme buttons come first
        // among the siblings.
        StagesParent.transform.SetSiblingIndex(index + 1);
        StagesParent.gameObject.SetActive(true);

        // Waits one frame so the re-enabled block and rows are in place before the open animation
        // and the scroll start.
        yield return null;
        themeButtons[index].OpenAnim();
        // Scrolls so the clicked button sits 130 units below the viewport top, since its on-screen
        // y becomes anchoredPosition.y + (-130 - anchoredPosition.y).
        float targetContentY = -130f - anchorTm.anchoredPosition.y;
        StartCoroutine(MoveContent(OpenButtonMoveCurve, targetContentY));
        var rt = StagesParent.GetComponent<RectTransform>();
        float elapsedTime = 0;
        int iShow = 0;
        // Scales the curve's time so the duration grows with the row count. For a curve ending at
        // 1 s, 10 rows gives timeMag 2 and 0.5 s, while 20 rows gives 1 s.
        float timeMag = 20f / rowCount;
        float timeMax = OpenCurve.keys[OpenCurve.keys.Length - 1].time / timeMag;
        while (elapsedTime < timeMax)
        {
            float sizeNow = size * OpenCurve.Evaluate(elapsedTime * timeMag);
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, sizeNow);
            vlg.CalculateLayoutInputVertical();
            vlg.SetLayoutVertical();
            csf.SetLayoutVertical();
            elapsedTime += Time.deltaTime;
            yield return null;

            // Rows are started in proportion to elapsed time, and iShow makes sure each row's
            // FromThemeAnim is called only once. For example, halfway through 10 rows, rows up to
            // index 5 have started.
            int iNow = Mathf.Clamp((int)(elapsedTime * rowCount / timeMax), 0, rowCount - 1);
            for (int i = iShow; i <= iNow; i++)
            {
                buttonRows[i].FromThemeAnim();
            }
            iShow = iNow + 1;
        }
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, size);
        vlg.CalculateLayoutInputVertical();
        vlg.SetLayoutVertical();
        csf.SetLayoutVertical();
        // Frame timing can end the loop before the last rows are reached, so any row not yet
        // started starts here.
        for (int i = iShow; i < rowCount; i++)
        {
            buttonRows[i].FromThemeAnim();
        }
        isAnim = false;
        scrollRect.enabled = true;
    }

    /// <summary>
    /// Closes without animation: it resets the matching theme button and deactivates the rows,
    /// spacers and block. The block's height is left as it is, and ShowStages resets it right
    /// after.
    /// </summary>
    private void CloseStagesImmediatly()
    {
        if (stageSet != null)
        {
            for (int i = 0; i < themeButtons.Count; i++)
            {
                if (themeButtons[i].name == stageSet.shownName)
                {
                    themeButtons[i].CloseImmediatly();
                    break;
                }
            }
        }
        stageSet = null;
        for (int i = 0; i < buttonRows.Count; i++)
        {
            buttonRows[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < spaces.Count; i++)
        {
            spaces[i].gameObject.SetActive(false);
        }
        StagesParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the content by dest - start along the curve, which is expected to go from 0 to 1. Each
    /// frame applies only the change since the last frame, so position changes made by layout or
    /// other code in between are kept.
    /// </summary>
    IEnumerator MoveContent(AnimationCurve curve, float dest)
    {

        scrollRect.StopMovement();
        // Unrestricted stops the elastic bounds from pulling the content back during the move;
        // Elastic is restored at the end, whatever the movement type was before.
        scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
        float start = Content.anchoredPosition.y;
        float timeMax = curve.keys[curve.keys.Length - 1].time;
        float elapsedTime = 0;
        float moved = 0;
        while (elapsedTime < timeMax)
        {
            float contentNow = curve.Evaluate(elapsedTime) * (dest - start);
            float del = contentNow - moved;
            Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Content.anchoredPosition.y + del);
            moved += del;
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        // Adds whatever part of the distance the last sampled frame did not cover, so the total
        // move comes to exactly dest - start.
        float remain = dest - start - moved;
        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Content.anchoredPosition.y + remain);
        scrollRect.movementType = ScrollRect.MovementType.Elastic;
    }


    /// <summary>
    /// Collapses the open block from the bottom up. During the first delay seconds the curve is
    /// read at a negative time, while rows start hiding right away.
    /// </summary>
    IEnumerator CloseStagesEnum(float delay)
    {
        // Index of the lowest active row; this stays 0 when no row is active.
        int rowMax = 0;

        for (int i = 0; i < buttonRows.Count; i++)
        {
            if (buttonRows[i].gameObject.activeSelf)
            {
                rowMax = i;
            }
        }
        // The scroll limit for the list without stages: padding, plus n theme heights, plus n-1
        // spacings, minus the viewport. Example: 40 + 10×220 + 9×10 - 1500 = 830. If the scroll is
        // past that limit, it is moved back so the list does not end up scrolled past its end
        // after the collapse.
        float contentMaxY = (vlg.padding.top + vlg.padding.bottom + themeButtons.Count * themeHeight + (themeButtons.Count - 1) * vlg.spacing - viewPortHeight);
        if (Content.anchoredPosition.y > contentMaxY)
        {
            StartCoroutine(MoveContent(CloseButtonMoveCurve, contentMaxY));
        }
        

        var rt = StagesParent.GetComponent<RectTransform>();
        float sizeMax = rt.sizeDelta.y;
        // Rows past index 14 are hidden at once, and the animated height is scaled to match.
        // Example: 20 rows at 2600 units gives 2600 × 15 / 20 = 1950.
        int showRowMax = 14;
        if (rowMax > showRowMax)
        {
            for (int i = rowMax; i > showRowMax; i--)
            {
                buttonRows[i].HideAnim();
            }
            sizeMax = sizeMax * (showRowMax + 1) / (rowMax + 1);
            rowMax = showRowMax;
        }

        float TimeMag = 20f / (rowMax + 1);
        float TimeMax = CloseCurve.keys[CloseCurve.keys.Length - 1].time / TimeMag + delay;

        int iShow = rowMax;
        float elapsedTime = 0;
        while (elapsedTime < TimeMax)
        {
            float sizeNow = sizeMax * CloseCurve.Evaluate((elapsedTime - delay) * TimeMag);
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, sizeNow);
            vlg.CalculateLayoutInputVertical();
            vlg.SetLayoutVertical();
            csf.SetLayoutVertical();
            elapsedTime += Time.deltaTime;
            yield return null;

            // Rows stay shown in proportion to the time left. Example: rowMax 10 with half the
            // time left gives (int)(10 × 0.5 + 1) - 1 = 5, so rows 10 down to 6 have been hidden.
            int iNow = Mathf.Clamp((int)(rowMax * (TimeMax - delay - elapsedTime) / (TimeMax - delay) + 1f), 0, rowMax) - 1;
            for (int i = iShow; i > iNow; i--)
            {
                buttonRows[i].HideAnim();
            }
            iShow = iNow;
        }

        // After the loop every remaining row is hidden and then deactivated together with the
        // spacers and the block, so the next open starts from a clean pool.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, 0);
        for (int i = iShow; i >= 0; i--)
        {
            buttonRows[i].HideAnim();
        }
        for (int i = 0; i < buttonRows.Count; i++)
        {
            buttonRows[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < spaces.Count; i++)
        {
            spaces[i].gameObject.SetActive(false);
        }
        StagesParent.gameObject.SetActive(false);
    }

    bool isShow = false;
    /// <summary>
    /// Shared lock for every coroutine here; while it is true, theme clicks, stage clicks, ShowUI
    /// and HideUI all return early.
    /// </summary>
    bool isAnim = false;
    AnimState animState = AnimState.Hide;
    bool isTuto = false;
    int tutorialStep = 0;
    #region UI
    public bool IsShow
    {
        get { return isShow; }
    }
    public bool IsAnim
    {
        get { return isAnim; }
    }
    /// <summary>
    /// Runs only when idle and hidden. isShow becomes true right away, before the show animation
    /// ends.
    /// </summary>
    public void ShowUI(GameMode mode, bool isTuto, StageSet stageSet)
    {
        if (isAnim)
        {
            return;
        }
        if (!IsShow)
        {
            gameObject.SetActive(true);
            this.isTuto = isTuto;
            if (!isTuto)
            {
                if (!GameIAPManager.IsAllTheme)
                {
                    MainUI.Instance.BuyAllThemeButtonStageList.Init();
                    MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, true, true);

                    UpdatePurchaseButtons(stageSet);
                }
                // The daily puzzle button shows only when a set is passed in and
                // DailyPuzzleManager reports it open but not DailyPuzzleOpenNow; otherwise the
                // lock button shows the DailyPuzzleOpenClearCut value.
                if(stageSet != null && DailyPuzzleManager.IsDailyPuzzleOpen && !DailyPuzzleManager.DailyPuzzleOpenNow)
                {
                    DailyPuzzleButtonYet.SetActive(DailyPuzzleManager.DailyPuzzlePossible);
                    DailyPuzzleButton.ShowAnim();
                }
                else
                {
                    DailyOpenConditinoText.text = DailyPuzzleManager.DailyPuzzleOpenClearCut.ToString();
                    DailyLockButton.ShowAnim();
                }
            }
            if (isTuto)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tutorial:stage_003:start");
            }
            if(stageSet != null)
            {
                AnalyticsManager.Instance.ScreenEvent("select_puzzle", stageSet.analyticsKey, string.Empty);
            }
            else
            {
                AnalyticsManager.Instance.ScreenEvent("select_puzzle", true);
            }
            SetMode(mode);
            ModeToggleButton.ShowAnim();
            StartCoroutine(ShowAnim(stageSet));
            isShow = true;
        }
    }

    /// <summary>
    /// Hides the purchase, daily and mode buttons at once and marks the screen hidden before
    /// HideAnim finishes.
    /// </summary>
    public void HideUI()
    {
        if (isAnim)
        {
            return;
        }
        if (IsShow)
        {
            MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, false, true);
            MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, false, true);
            DailyPuzzleButton.HideAnim();
            DailyLockButton.HideAnim();
            ModeToggleButton.HideAnim();
            StartCoroutine(HideAnim());
            isShow = false;
        }
    }

    IEnumerator ShowAnim(StageSet stageSet)
    {
        // Waits 0.3 s into the show clip before building or refreshing the buttons.
        InitViewPortHeight();
        isAnim = true;
        animState = AnimState.Showing;
        anim.Play("Select_Theme_Show");
        yield return new WaitForSeconds(0.3f);
        Init();
        if (stageSet == null)
        {
            Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, 0f);
            StagesParent.gameObject.SetActive(false);
        }
        // Waits one frame after Init so newly created buttons have layout positions before the
        // visibility checks and anchor reads below.
        yield return null;
        int index = -1;
        if(stageSet != null)
        {
            for (int i = 0; i < themeButtons.Count; i++)
            {
                if (themeButtons[i].name == stageSet.shownName)
                {
                    index = i;
                    break;
                }
            }
        }
        else
        {
            this.stageSet = null;
        }

        // Every theme button is reset to its closed state first, so none stays open from a
        // previous visit.
        for (int i = 0; i < themeButtons.Count; i++)
        {
            themeButtons[i].CloseImmediatly();
        }
        if (index < 0)
        {
            yield return StartCoroutine(ShowingButtonAnimation(true, 0.1f, (ThemeItem button) => { button.ShowAnim(); }));
        }
        else
        {
            var anchorTm = themeButtons[index].GetComponent<RectTransform>();
            float targetContentY = -130f - anchorTm.anchoredPosition.y;
            Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, targetContentY);
            for (int i = 0; i <= index; i++)
            {
                themeButtons[i].ShowAnim();
            }
            // Clearing this.stageSet keeps ShowStages from reading the reopen as a second click on
            // the open set, which would close it instead.
            this.stageSet = null;
            if (stageSet != null)
            {
                yield return StartCoroutine(ShowStages(stageSet, index));
            }
            for (int i = index + 1; i < themeButtons.Count; i++)
            {
                themeButtons[i].ShowAnim();
            }
        }
        // isAnim is cleared only if nothing else changed animState during the show.
        if (animState == AnimState.Showing)
        {
            animState = AnimState.Show;
            isAnim = false;
        }
        
    }

    /// <summary>
    /// Hides in reverse. When a set is open, its visible rows join the staggered hide; the clip
    /// then plays to the end before the object is deactivated.
    /// </summary>
    IEnumerator HideAnim()
    {
        isAnim = true;
        animState = AnimState.Hiding;
        int index = -1;
        if(stageSet != null)
        {
            for (int i = 0; i < themeButtons.Count; i++)
            {
                if (stageSet.shownName == themeButtons[i].name)
                {
                    index = i;
                    break;
                }
            }
        }
        if (index < 0)
        {
            yield return StartCoroutine(ShowingButtonAnimation(false, 0.1f, (ThemeItem button) => { button.HideAnim(); }));
        }
        else
        {
            // The open theme is found by name, so the visible stage rows can be hidden between the
            // themes below it and the themes above it.
            yield return StartCoroutine(ShowingButtonAnimation(false, 0.1f, index, (ThemeItem button) => { button.HideAnim(); }, (StageItemRowUI row) => { row.HideAnim(); }));
        }


        anim.Play("Select_Theme_Hide");
        while (anim.isPlaying)
        {
            yield return null;
        }
        for (int i = 0; i < themeButtons.Count; i++)
        {
            themeButtons[i].ClearEffect();
        }
        gameObject.SetActive(false);
        isAnim = false;
        animState = AnimState.Hide;
    }

    /// <summary>
    /// dir true goes top to bottom and false goes bottom to top. Only the buttons in the viewport
    /// are spaced out in time: 0.1 s over visible items 3 to 7 gives 0.02 s each. Off-screen
    /// buttons are handled at once, and if no visible range is found, every button is staggered
    /// over totalTime.
    /// </summary>
    IEnumerator ShowingButtonAnimation(bool dir, float totalTime, buttonAnimDelegate del)
    {
        int idxMin = GetShowIdxMin();
        int idxMax = GetShowIdxMax();
        if (dir)
        {
            if (idxMin >= 0 && idxMax >= 0 && idxMax >= idxMin)
            {
                for (int i = 0; i < idxMin; i++)
                {
                    del(themeButtons[i]);
                }
                for (int i = idxMin; i <= idxMax; i++)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / (idxMax - idxMin + 1));
                }
                for (int i = idxMax + 1; i < themeButtons.Count; i++)
                {
                    del(themeButtons[i]);
                }
            }
            else
            {
                for (int i = 0; i < themeButtons.Count; i++)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / themeButtons.Count);
                }
            }
        }
        else
        {
            if (idxMin >= 0 && idxMax >= 0 && idxMax >= idxMin)
            {
                for (int i = themeButtons.Count - 1; i > idxMax; i--)
                {
                    del(themeButtons[i]);
                }
                for (int i = idxMax; i >= idxMin; i--)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / (idxMax - idxMin + 1));
                }
                for (int i = idxMin - 1; i >= 0; i--)
                {
                    del(themeButtons[i]);
                }
            }
            else
            {
                for (int i = themeButtons.Count - 1; i >= 0; i--)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / themeButtons.Count);
                }
            }
        }
    }

    /// <summary>
    /// The show direction works the same as the three-argument overload. When hiding, the visible
    /// themes below the open one go first, then the visible rows bottom-up, then the open theme and
    /// those above it. Every step waits totalTime / showCount, so 5 themes plus 4 rows give 9 steps
    /// of about 0.011 s.
    /// </summary>
    IEnumerator ShowingButtonAnimation(bool dir, float totalTime, int openThemeIdx, buttonAnimDelegate del, stageButtonAnimDelegate del2)
    {
        int idxMin = GetShowIdxMin();
        int idxMax = GetShowIdxMax();
        int stageIdxMin = GetShowIdxStageMin();
        int stageIdxMax = GetShowIdxStageMax();
        if (dir)
        {
            if (idxMin >= 0 && idxMax >= 0 && idxMax >= idxMin)
            {
                for (int i = 0; i < idxMin; i++)
                {
                    del(themeButtons[i]);
                }
                for (int i = idxMin; i <= idxMax; i++)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / (idxMax - idxMin + 1));
                }
                for (int i = idxMax + 1; i < themeButtons.Count; i++)
                {
                    del(themeButtons[i]);
                }
            }
            else
            {
                for (int i = 0; i < themeButtons.Count; i++)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / themeButtons.Count);
                }
            }
        }
        else
        {
            if (idxMin >= 0 && idxMax >= 0 && idxMax >= idxMin)
            {
                for (int i = themeButtons.Count - 1; i > idxMax; i--)
                {
                    del(themeButtons[i]);
                }
                if(stageIdxMin >= 0 && stageIdxMax >= 0 && stageIdxMax >= stageIdxMin)
                {
                    int showCount = idxMax - idxMin + 1 + (stageIdxMax - stageIdxMin + 1);
                    for (int i = idxMax; i >= openThemeIdx + 1; i--)
                    {
                        del(themeButtons[i]);
                        yield return new WaitForSeconds(totalTime / (showCount));
                    }
                    for (int i = stageIdxMax; i >= stageIdxMin; i--)
                    {
                        del2(buttonRows[i]);
                        yield return new WaitForSeconds(totalTime / (showCount));
                    }
                    for (int i = openThemeIdx; i >= idxMin; i--)
                    {
                        del(themeButtons[i]);
                        yield return new WaitForSeconds(totalTime / (showCount));
                    }
                }
                else
                {
                    for (int i = idxMax; i >= idxMin; i--)
                    {
                        del(themeButtons[i]);
                        yield return new WaitForSeconds(totalTime / (idxMax - idxMin + 1));
                    }
                }
                
                for (int i = idxMin - 1; i >= 0; i--)
                {
                    del(themeButtons[i]);
                }
            }
            else
            {
                for (int i = themeButtons.Count - 1; i >= 0; i--)
                {
                    del(themeButtons[i]);
                    yield return new WaitForSeconds(totalTime / themeButtons.Count);
                }
                // Fallback when no theme is visible: active rows are hidden at once after the
                // themes.
                for (int i = 0; i < buttonRows.Count; i++)
                {
                    if (buttonRows[i].gameObject.activeSelf)
                    {
                        del2(buttonRows[i]);
                    }
                }
            }
        }
    }
    #endregion

    #region Buttons
    public void OnClickedDailyPuzzleButton()
    {
        MainUI.Instance.OnClickedSelectPuzzleDailyButton();
    }

    public void OnClickedModeToggleButton()
    {
        if(mode == GameMode.Challenge)
        {
            ChangeMode(GameMode.Basic);
        }
        else
        {
            ChangeMode(GameMode.Challenge);
        }
    }

    /// <summary>
    /// Refreshes through UpdateData rather than rebuilding, so the open set keeps its rows and only
    /// their contents change mode.
    /// </summary>
    private void ChangeMode(GameMode mode)
    {
        SetMode(mode);
        UpdateData();
    }

    private void SetMode(GameMode mode)
    {
        // Any value other than Challenge is stored as Basic.
        this.mode = mode == GameMode.Challenge ? mode : GameMode.Basic;
        if (mode == GameMode.Challenge)
        {
            TitleText.SetText(LanguageManager.Instance.GetText(CHALLENGE_MODE_TITLE));
            // The toggle shows the icon of the other mode, so Challenge mode shows the Basic icon.
            ModeToggleIconBasic.gameObject.SetActive(true);
            ModeToggleIconChallenge.gameObject.SetActive(false);
            ChallengePuzzleButtonYet.SetActive(false);

            TitleIconBasic.gameObject.SetActive(false);
            TitleIconChallenge.gameObject.SetActive(true);
        }
        else
        {
            TitleText.SetText(LanguageManager.Instance.GetText(BASIC_MODE_TITLE));
            ModeToggleIconBasic.gameObject.SetActive(false);
            ModeToggleIconChallenge.gameObject.SetActive(true);
            // In Basic mode the challenge overlay shows until UserData reports challenge mode
            // opened.
            ChallengePuzzleButtonYet.SetActive(!UserData.Instance.ChallengeOpened);

            TitleIconBasic.gameObject.SetActive(true);
            TitleIconChallenge.gameObject.SetActive(false);
        }
    }
    #endregion
}
