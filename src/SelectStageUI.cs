/*
 * Builds and animates a scrollable grid of stage buttons for one stage set. Init first tears down
 * any previous rows through Clear. It then clones a row template for each group of
 * StageManager.StageInRow stages, filling each slot with a playable stage or an ad placeholder,
 * and adds a spacer after every block of rows sized by the set's skinRepeatCount. ShowFirst,
 * MoveFromTheme, MoveToTheme and HideUI return early while isAnim is set. Each of those
 * transitions calls ShowingButtonAnimation, which staggers per-row animations over the rows in the
 * viewport and fires the rest at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectStageUI : MonoBehaviour
{
    public TMPro.TextMeshProUGUI TitleText;
    public Animation anim = null;
    public StageItemRowUI stageRowSample = null;
    public GameObject spaceSample = null;

    private StageSet stageSet = null;

    public StageSet StageSet { get { return this.stageSet; } }

    private bool isAnim = false;
    public bool IsAnim { get { return this.isAnim; } }

    private bool isShow = false;
    public bool IsShow { get { return this.isShow; } }

    /// <summary>
    /// Per-row action that ShowingButtonAnimation applies to each row, in order.
    /// </summary>
    private delegate void buttonAnimDelegate(StageItemRowUI item);

    /// <summary>
    /// Rows in display order; the index is the row number, used by the visibility scans.
    /// </summary>
    private List<StageItemRowUI> buttonRows = new List<StageItemRowUI>();
    /// <summary>
    /// Only real stage slots are added, in stage order, so buttons[i] matches stageSet.stages[i];
    /// BuyTheme and the purchase callback rely on this.
    /// </summary>
    private List<StageItem> buttons = new List<StageItem>();
    private List<GameObject> spaces = new List<GameObject>();

    // 보이는 개수
    private static int buttonsInRow { get { return StageManager.StageInRow; } }

    public RectTransform ViewPort;
    public RectTransform Content;

    // 뷰포트는 레이아웃변경 안하니 한번만 갱신하면됨
    private bool initViewPortHeight = false;
    /// <summary>
    /// Stays 0 until InitViewPortHeight runs, which makes GetShowRowMax treat the viewport as
    /// having no height.
    /// </summary>
    private float viewPortHeight = 0;

    private void InitViewPortHeight()
    {
        if (this.initViewPortHeight)
            return;

        this.viewPortHeight = this.ViewPort.rect.height;
        this.initViewPortHeight = true;
    }

    /// <summary>
    /// Returns the first row whose bottom edge lies below the scroll offset. -anchoredPosition.y is
    /// the row centre's distance from the content top. Example: a row at y = -150 with height 100
    /// ends at 200; with the content scrolled to 120, 200 &gt; 120, so it counts as visible.
    /// Returns -1 when no row qualifies, including when there are no rows.
    /// </summary>
    private int GetShowRowMin()
    {
        int rowCount = this.buttonRows.Count;
        float viewportYMin = this.Content.anchoredPosition.y;
                
        for (int i = 0; i < rowCount; i++)
        {
            RectTransform trans = this.buttonRows[i].GetComponent<RectTransform>();
            if (trans)
            {
                if (-trans.anchoredPosition.y + trans.rect.height / 2f > viewportYMin)
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Scans from the bottom for the last row whose top edge is above the viewport's lower edge
    /// (scroll offset plus the cached height). Example: scroll 120, height 600: a row spanning
    /// 650..750 starts at 650 &lt; 720, so it is visible.
    /// </summary>
    private int GetShowRowMax()
    {
        int rowCount = this.buttonRows.Count;
        float viewportYMin = this.Content.anchoredPosition.y;

        for (int i = rowCount - 1; i >= 0; i--)
        {
            RectTransform trans = this.buttonRows[i].GetComponent<RectTransform>();
            if (trans)
            {
                if (-trans.anchoredPosition.y - trans.rect.height / 2f < viewportYMin + this.viewPortHeight)
                    return i;
            }
        }

        return -1;
    }

    public void Init(StageSet stageSet, bool isTuto)
    {
        this.Clear();
        this.stageSet = stageSet;

        // A set counts as owned if it is free, all themes are bought, or its own key is purchased.
        bool purchased = stageSet.isFree || GameIAPManager.IsAllTheme || GameIAPManager.GetPurchased(stageSet.key);

        this.TitleText.text = stageSet.shownName;

        stageRowSample.gameObject.SetActive(false);
        spaceSample.gameObject.SetActive(false);

        // Ceiling division. Example: 10 stages at 4 per row gives 9/4+1 = 3 rows. With 0 stages,
        // -1/4 truncates to 0, so one row is still built and all its slots are hidden.
        int rowCount = (stageSet.stages.Count - 1) / buttonsInRow + 1;
        // Number of rows per skin block. Example: skinRepeatCount 8 at 4 per row gives 2, so a
        // spacer follows every second row, including after the last row when the count divides
        // evenly.
        int skinRepeatRow = (stageSet.skinRepeatCount - 1) / buttonsInRow + 1;
        int repeatCounter = 0;

        // Clones are parented next to the template, under the same container, so they join its
        // layout.
        Transform parent = this.stageRowSample.anim.transform.parent;

        for (int i = 0; i < rowCount; i++)
        {
            StageItemRowUI obj = Instantiate<StageItemRowUI>(this.stageRowSample);
            obj.transform.SetParent(parent);
            obj.transform.localScale = Vector3.one;
            obj.gameObject.SetActive(true);

            // Unlocks a row that is owned, within the free row count, or ad-unlocked; the ad check
            // is keyed by the row's first stage index.
            bool rowShow = purchased || i < StageManager.FreeStageRowCount || UserData.Instance.IsShowStageAd(stageSet, i * buttonsInRow);
            for (int j = 0; j < buttonsInRow; j++)
            {
                int idx = i * buttonsInRow + j;

                // Slots past the last stage are hidden and not added to buttons, which keeps
                // buttons aligned with stages.
                if (idx >= stageSet.stages.Count)
                {
                    obj.stageItems[j].gameObject.SetActive(false);
                    continue;
                }

                if (rowShow)
                {
                    obj.stageItems[j].Init(i * buttonsInRow + j, stageSet, stageSet.stages[idx]);
                }
                else
                {
                    // Locked slots get only their index and no stage data.
                    obj.stageItems[j].InitAd(i * buttonsInRow + j);
                }

                this.buttons.Add(obj.stageItems[j]);

                if(isTuto && idx == 0)
                {
                    obj.stageItems[j].PlayShineAnim();
                }
            }

            obj.Init(stageSet, i * buttonsInRow);
            // The lock overlay covers the whole row when the row is not unlocked.
            obj.LockObj.SetActive(!rowShow);

            this.buttonRows.Add(obj);

            ++repeatCounter;
            if (repeatCounter >= skinRepeatRow)
            {
                GameObject space = Instantiate<GameObject>(this.spaceSample);
                space.transform.SetParent(parent);
                space.transform.localScale = Vector3.one;
                space.gameObject.SetActive(true);
                this.spaces.Add(space);

                repeatCounter = 0;
            }
        }

        // Runs after the first build; later calls return at once because the height is cached.
        InitViewPortHeight();
    }

    /// <summary>
    /// Unlocks every row and rebinds each slot as a playable stage, using the buttons/stages index
    /// alignment.
    /// </summary>
    public void BuyTheme()
    {
        for(int i=0; i<this.buttonRows.Count; i++)
        {
            this.buttonRows[i].LockObj.SetActive(false);
        }

        for (int i = 0; i <this.buttons.Count; i++)
        {
            this.buttons[i].Init(i, this.stageSet, this.stageSet.stages[i]);
        }
    }

    public void OnClickedBuyThemeButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);
        // On success, the callback rebinds every slot as a playable stage; failures go to the
        // purchase-failure popup.
        GameIAPManager.BuyStage(this.stageSet.key, () =>
        {
            for(int i=0; i<this.buttons.Count; i++)
            {
                this.buttons[i].Init(i, this.stageSet, this.stageSet.stages[i]);
            }

        }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the lists are emptied now so Init can
    /// rebuild straight away. Stage slots are children of the destroyed rows, so buttons only needs
    /// clearing.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < this.buttonRows.Count; i++)
        {
            Destroy(this.buttonRows[i].gameObject);
        }

        for(int i=0; i<this.spaces.Count; i++)
        {
            Destroy(this.spaces[i]);
        }

        this.buttons.Clear();
        this.spaces.Clear();
        this.buttonRows.Clear();
    }

    public void OnClickedStageItem(StageItem item)
    {
        // Clicks are ignored during a transition. If no StageInfo is created, nothing is selected
        // and the panel stays open.
        if (this.isAnim)
            return;

        item.PlayClickAnim();
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        StageInfo info = StageInfo.CreateStageInfo(this.stageSet, item.Idx);
        if (GameManager.Instance != null && info != null)
        {
            GameManager.Instance.SelectStage(info);
            this.HideUI();
        }
    }

    /// <summary>
    /// dir true walks top to bottom, dir false bottom to top. Visible rows are spaced so the whole
    /// pass takes about totalTime; for example, rows 2..5 with 0.1s wait 0.025s each. Rows off
    /// screen get the action with no wait.
    /// </summary>
    private IEnumerator ShowingButtonAnimation(bool dir, float totalTime, buttonAnimDelegate del)
    {
        int rowMin = this.GetShowRowMin();
        int rowMax = this.GetShowRowMax();

        if (dir)
        {
            if(rowMin >= 0 && rowMax >= 0 && rowMax >= rowMin)
            {
                for (int i = 0; i < Mathf.Min(rowMin, this.buttonRows.Count); i++)
                    del(this.buttonRows[i]);

                for (int i = rowMin; i <= rowMax; i++)
                {
                    del(this.buttonRows[i]);
                    yield return new WaitForSeconds(totalTime / (rowMax - rowMin + 1));
                }

                for (int i = rowMax + 1; i < this.buttonRows.Count; i++)
                    del(this.buttonRows[i]);
            }
            else
            {
                // When no visible range is found, dir true spaces every row evenly; with zero rows
                // the loop body never runs, so there is no division.
                for (int i = 0; i < this.buttonRows.Count; i++)
                {
                    del(this.buttonRows[i]);
                    yield return new WaitForSeconds(totalTime / this.buttonRows.Count);
                }
            }
        }
        else
        {
            if (rowMin >= 0 && rowMax >= 0 && rowMax >= rowMin)
            {
                for (int i = this.buttonRows.Count - 1; i >= rowMax + 1; i--)
                    del(this.buttonRows[i]);

                for (int i = rowMax; i >= rowMin; i--)
                {
                    del(this.buttonRows[i]);
                    yield return new WaitForSeconds(totalTime / (rowMax - rowMin + 1));
                }

                for (int i = Mathf.Min(rowMin, this.buttonRows.Count) - 1; i >= 0; i--)
                    del(this.buttonRows[i]);
            }
            else
            {
                // In the reverse fallback, every row gets the action at once, with no waiting.
                for (int i = this.buttonRows.Count - 1; i >= 0; i--)
                {
                    del(this.buttonRows[i]);
                }
            }
        }
    }

    public void SetBuyThemeButtons()
    {
        if (!GameIAPManager.IsAllTheme)
        {
            MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, true, true);

            // The per-theme buy button appears only when not all themes are bought and this set is
            // neither owned nor free.
            if (!GameIAPManager.GetPurchased(this.stageSet.key) && !this.stageSet.isFree)
            {
                MainUI.Instance.BuyThemeButton.Init(this.stageSet);
                MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, true, true);
            }
        }
    }

    public IEnumerator ShowFirst()
    {
        if (this.isAnim)
            yield break;

        this.isAnim = true;
        this.isShow = true;
        this.SetBuyThemeButtons();
        this.anim.Play("Select_Stage_Show");
        // Gives the panel's show clip a head start before the rows begin animating.
        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(ShowingButtonAnimation(true, 0.1f, (row) =>
        {
            row.FromThemeAnim();
        }));

        this.isAnim = false;
    }

    public IEnumerator MoveFromTheme(bool isTuto)
    {
        if (isAnim)
            yield break;

        if(!isTuto)
        {
            this.SetBuyThemeButtons();
        }


        // Play, Sample and Stop apply the hide clip's current pose at once, so the FromTheme clip
        // starts from that pose. Buy buttons are skipped in the tutorial.
        this.anim.Play("Select_Stage_Hide");
        this.anim.Sample();
        this.anim.Stop();

        this.isAnim = true;
        this.isShow = true;

        this.anim.Play("Select_Stage_FromTheme");

        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(ShowingButtonAnimation(true, 0.1f, (row) =>
        {
            row.FromThemeAnim();
        }));

        this.isAnim = false;
    }

    /// <summary>
    /// Rows animate out bottom to top first, then the panel clip plays. isShow is cleared only once
    /// that clip has finished playing.
    /// </summary>
    public IEnumerator MoveToTheme()
    {
        if (this.isAnim)
            yield break;

        this.isAnim = true;

        MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, false, true);

        yield return StartCoroutine(ShowingButtonAnimation(false, 0.1f, (row) =>
        {
            row.ToThemeAnim();
        }));

        this.anim.Play("Select_Stage_ToTheme");

        while (this.anim.isPlaying)
            yield return null;

        this.isAnim = false;

        this.isShow = false;
    }

    public void HideUI()
    {
        if (this.isAnim)
            return;

        MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, false, true);
        MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyThemeButton, 0f, false, true);

        // The IsShow check prevents a second hide from starting. isShow is cleared here right
        // away, before the coroutine runs.
        if (this.IsShow)
        {
            StartCoroutine(this.HideAnim());
            this.isShow = false;
        }
    }

    private IEnumerator HideAnim()
    {
        this.isAnim = true;

        yield return StartCoroutine(ShowingButtonAnimation(false, 0.1f, (row) =>
        {
            row.HideAnim();
        }));

        this.anim.Play("Select_Stage_Hide");

        while (this.anim.isPlaying)
            yield return null;

        // Deactivation stops this object's coroutines at the next yield. No yield follows, so the
        // flags below are still reset.
        this.gameObject.SetActive(false);

        this.isShow = false;
        this.isAnim = false;
    }
}
