/*
 * Shows a list of theme buttons, one per StageSet, and animates it in, out and across to the stage
 * list. The first Init sorts StageManager.Instance.Sets in place (free sets first, then by name),
 * clones the template per set and destroys the template; later calls rebind the same buttons
 * through UpdateData. Both paths use the static clearSetName to make the button after a
 * just-cleared set shine, then reset it. ShowUI, HideUI and MoveFromStage return early while
 * isAnim is set, and every transition staggers per-button animations through
 * ShowingButtonAnimation over the buttons in the viewport.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectThemeUI : MonoBehaviour
{
    public ThemeItem buttonSample = null;

    /// <summary>
    /// Buttons in sorted set order, so buttons[i] is bound to Sets[i] as sorted at the last build.
    /// </summary>
    private List<ThemeItem> buttons = new List<ThemeItem>();

    private delegate void buttonAnimDelegate(ThemeItem item);

    public Animation anim = null;

    public RectTransform ViewPort;
    public RectTransform Content;

    // 뷰포트는 레이아웃변경 안하니 한번만 갱신하면됨
    private bool initViewPortHeight = false;
    /// <summary>
    /// Stays 0 until ShowAnim calls InitViewPortHeight.
    /// </summary>
    private float viewPortHeight = 0;

    /// <summary>
    /// 처음 시작 한번만 해주면 됨
    /// </summary>
    private void InitViewPortHeight()
    {
        if (this.initViewPortHeight)
            return;

        this.viewPortHeight = this.ViewPort.rect.height;
        this.initViewPortHeight = true;
    }

    /// <summary>
    /// Returns the first button whose bottom edge (-y + height/2) lies below the scroll offset, or
    /// -1 if none does. Example: a button at y = -150 with height 100 ends at 200, which is beyond
    /// a scroll of 120.
    /// </summary>
    private int GetShowIdxMin()
    {
        int rowCount = this.buttons.Count;
        float viewportYMin = this.Content.anchoredPosition.y;

        for (int i = 0; i < rowCount; i++)
        {
            RectTransform trans = this.buttons[i].GetComponent<RectTransform>();
            if (trans)
            {
                if (-trans.anchoredPosition.y + trans.rect.height / 2f > viewportYMin)
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Scans from the end for the last button whose top edge (-y - height/2) is above scroll offset
    /// + viewport height, or returns -1.
    /// </summary>
    private int GetShowIdxMax()
    {
        int rowCount = this.buttons.Count;
        float viewportYMin = this.Content.anchoredPosition.y;

        for (int i = rowCount - 1; i >= 0; i--)
        {
            RectTransform trans = this.buttons[i].GetComponent<RectTransform>();
            if (trans)
            {
                if (-trans.anchoredPosition.y - trans.rect.height / 2f < viewportYMin + this.viewPortHeight)
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Set after the first build; later Init calls only refresh the data.
    /// </summary>
    private bool isInit = false;

    private bool isShow = false;
    private bool isAnim = false;

    /// <summary>
    /// Tracks the current transition. IsHidingAnim reads it, and ShowAnim only moves to Show if
    /// nothing has replaced Showing in the meantime.
    /// </summary>
    private AnimState animState = AnimState.Hide;

    private enum AnimState
    {
        Hide,
        Showing,
        Show,
        Hiding,
        ToStage,
        FromStage
    }

    /// <summary>
    /// Compared with the previous set's shownName, and with the tutorial set name for the first
    /// button, to choose which button shines. It is emptied after each build so the shine plays
    /// once.
    /// </summary>
    public static string clearSetName = string.Empty;

    public void Init()
    {
        if (this.isInit)
        {
            this.UpdateData();
            return;
        }

        this.isInit = true;

        List<StageSet> set = StageManager.Instance.Sets;
       
        // Sorts the manager's own list in place, so its new order is also what
        // OnClickedThemeButton searches. Example: a free set "B" sorts before a paid set "A"; sets
        // of the same kind sort by name.
        set.Sort((StageSet setA, StageSet setB) =>
        {
            if (!setA.isFree && setB.isFree)
                return 1;
            else if (setA.isFree && !setB.isFree)
                return -1;

            return string.Compare(setA.name, setB.name);
        });

        for (int i = 0; i < set.Count; i++)
        {
            ThemeItem sampleButton = Instantiate<ThemeItem>(this.buttonSample);
            Transform showButtonTrans = sampleButton.transform;
            showButtonTrans.SetParent(this.buttonSample.transform.parent);
            showButtonTrans.localScale = Vector3.one;

            sampleButton.Init(set[i]);

            
            // The first button shines only after the tutorial set is cleared. Any other button
            // shines when the set before it was just cleared and the button reports HasSet.
            if(i==0)
            {
                if(SelectThemeUI.clearSetName == StageManager.TutorialSetName)
                {
                    sampleButton.PlayShineAnim();
                }
            }
            else
            {
                if(set[i-1].shownName == SelectThemeUI.clearSetName && sampleButton.HasSet)
                {
                    sampleButton.PlayShineAnim();
                }
            }
            
            this.buttons.Add(sampleButton);
        }

        SelectThemeUI.clearSetName = string.Empty;

        // The template is gone after the first build, so later refreshes must go through
        // UpdateData, which reuses these buttons.
        Destroy(this.buttonSample.gameObject);
    }

    /// <summary>
    /// Re-sorts and rebinds the existing buttons in place, without creating or destroying any, then
    /// repeats the shine rule.
    /// </summary>
    public void UpdateData()
    {
        List<StageSet> set = StageManager.Instance.Sets;

        set.Sort((StageSet setA, StageSet setB) =>
        {
            if (!setA.isFree && setB.isFree)
                return 1;
            else if (setA.isFree && !setB.isFree)
                return -1;

            return string.Compare(setA.name, setB.name);
        });

        int length = Mathf.Max(set.Count, this.buttons.Count);
        for(int i=0; i < length; i++)
        {
            this.buttons[i].Init(set[i]);

            if (i == 0)
            {
                if (SelectThemeUI.clearSetName == StageManager.TutorialSetName)
                {
                    this.buttons[i].PlayShineAnim();
                }
            }
            else
            {
                if (set[i - 1].shownName == SelectThemeUI.clearSetName && this.buttons[i].HasSet)
                {
                    this.buttons[i].PlayShineAnim();
                }
            }
        }

        SelectThemeUI.clearSetName = string.Empty;
    }

    public void OnClickedThemeButton(GameObject sender)
    {
        ThemeItem item = sender.GetComponent<ThemeItem>();
        item.PlayClickAnim();
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        // The sender's GameObject name is matched against shownName. The first match opens that
        // set's stage list; if nothing matches, nothing opens.
        string themeName = sender.name;

        List<StageSet> set = StageManager.Instance.Sets;

        for (int i = 0; i < set.Count; i++)
        {
            if (set[i].shownName == themeName)
            {
                MainUI.Instance.ShowStageUI(set[i]);
                break;
            }
        }
    }

    public bool IsShow { get { return this.isShow; } }

    public bool IsAnim { get { return this.isAnim; } }

    /// <summary>
    /// True during a plain hide and during the move to the stage list.
    /// </summary>
    public bool IsHidingAnim { get { return this.animState == AnimState.Hiding || this.animState == AnimState.ToStage; } }

    public void ShowUI(bool isTuto)
    {
        if (this.isAnim)
            return;

        if (!this.IsShow)
        {
            // The object is activated before StartCoroutine because Unity cannot start coroutines
            // on an inactive object. Buy buttons are skipped in the tutorial.
            gameObject.SetActive(true);

            if (!isTuto)
            {
                if (!GameIAPManager.IsAllTheme)
                {
                    MainUI.Instance.BuyAllThemeButtonStageList.Init();
                    MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, true, true);
                }

                if (!GameIAPManager.IsAdFree)
                {
                    MainUI.Instance.BuyAdFreeButton.Init();
                    MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAdFreeButton, 0f, true, true);
                }
            }

            StartCoroutine(ShowAnim());

            this.isShow = true;
        }
    }

    /// <summary>
    /// dir true goes in list order and dir false in reverse. Visible buttons are spaced so the pass
    /// takes about totalTime; for example, 5 visible buttons at 0.1s wait 0.02s each. Unlike the
    /// stage list, the reverse fallback also waits between buttons.
    /// </summary>
    private IEnumerator ShowingButtonAnimation(bool dir, float totalTime, buttonAnimDelegate del)
    {
        int min = this.GetShowIdxMin();
        int max = this.GetShowIdxMax();

        if (dir)
        {
            if (min >= 0 && max >= 0 && max >= min)
            {
                for (int i = 0; i < min; i++)
                    del.Invoke(this.buttons[i]);

                for (int i = min; i <= max; i++)
                {
                    del.Invoke(this.buttons[i]);
                    yield return new WaitForSeconds(totalTime / (max - min + 1));
                }

                for (int i = max + 1; i < this.buttons.Count; i++)
                    del.Invoke(this.buttons[i]);
            }
            else
            {
                // Neither fallback loop runs when there are no buttons, so the division by Count
                // is never reached.
                for (int i = 0; i < this.buttons.Count; i++)
                {
                    del.Invoke(this.buttons[i]);
                    yield return new WaitForSeconds(totalTime / this.buttons.Count);
                }
            }
        }
        else
        {
            if (min >= 0 && max >= 0 && max >= min)
            {
                for (int i = this.buttons.Count - 1; i > max; i--)
                    del.Invoke(this.buttons[i]);

                for (int i = max; i >= min; i--)
                {
                    del.Invoke(this.buttons[i]);
                    yield return new WaitForSeconds(totalTime / (max - min + 1));
                }

                for (int i = min - 1; i >= 0; i--)
                    del.Invoke(this.buttons[i]);
            }
            else
            {
                for (int i = this.buttons.Count - 1; i >= 0; i--)
                {
                    del.Invoke(this.buttons[i]);
                    yield return new WaitForSeconds(totalTime / this.buttons.Count);
                }
            }
        }
    }

    private IEnumerator ShowAnim()
    {
        this.InitViewPortHeight();

        this.isAnim = true;
        this.animState = AnimState.Showing;
        this.anim.Play("Select_Theme_Show");
        // Buttons are built or refreshed 0.3s into the show clip. Then one frame passes before
        // visibility is measured from their positions.
        yield return new WaitForSeconds(0.3f);
        this.Init();

        yield return null;

        yield return StartCoroutine(ShowingButtonAnimation(true, 0.1f, (button) => 
        {
            button.ShowAnim();
        }));

        // Leaves the state alone if another transition changed it while this one was running.
        if(this.animState == AnimState.Showing)
        {
            this.animState = AnimState.Show;
            this.isAnim = false;
        }
    }

    public void HideUI()
    {
        if (this.isAnim)
            return;

        if (this.IsShow)
        {
            // Buy buttons are hidden right away, while the list animates out in HideAnim.
            MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, false, true);
            MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAdFreeButton, 0f, false, true);
            StartCoroutine(this.HideAnim());
            this.isShow = false;
        }
    }

    private IEnumerator HideAnim()
    {
        this.isAnim = true;
        this.animState = AnimState.Hiding;
        yield return StartCoroutine(ShowingButtonAnimation(false, 0.1f, (button) =>
        {
            button.HideAnim();
        }));

        this.anim.Play("Select_Theme_Hide");

        while (this.anim.isPlaying)
            yield return null;

        // Button effects are cleared after the clip ends, then the object is deactivated. The flag
        // resets after SetActive still run because no yield follows.
        for(int i= 0; i <this.buttons.Count; i++)
        {
            this.buttons[i].ClearEffect();
        }

        gameObject.SetActive(false);

        this.isAnim = false;
        this.animState = AnimState.Hide;
    }

    /// <summary>
    /// Starts without checking isAnim and, unlike HideAnim, leaves the object active; only isShow
    /// and the state are reset.
    /// </summary>
    public IEnumerator MoveToStage()
    {
        this.isAnim = true;
        this.animState = AnimState.ToStage;
        MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAdFreeButton, 0f, false, true);
        yield return StartCoroutine(ShowingButtonAnimation(false, 0.1f, (button) =>
        {
            button.ToStageAnim();
        }));

        this.anim.Play("Select_Theme_ToStage");

        while (this.anim.isPlaying)
            yield return null;

        for(int i=0; i<this.buttons.Count; i++)
        {
            this.buttons[i].ClearEffect();
        }

        this.isShow = false;
        this.isAnim = false;
        this.animState = AnimState.Hide;
    }

    public IEnumerator MoveFromStage(bool isTuto)
    {
        if (this.isAnim)
            yield break;

        // Setting the show clip's time to its length, then Play, Sample and Stop, snaps the panel
        // to its fully shown pose before the FromStage clip plays.
        this.anim["Select_Theme_Show"].time = this.anim["Select_Theme_Show"].length;
        this.anim.Play("Select_Theme_Show");
        this.anim.Sample();
        this.anim.Stop();

        this.isAnim = true;
        this.isShow = true;
        this.animState = AnimState.FromStage;

        if (!isTuto)
        {
            if (!GameIAPManager.IsAllTheme)
            {
                MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAllThemeButtonStageList, 0f, true, true);
            }

            if (!GameIAPManager.IsAdFree)
            {
                MainUI.Instance.AddUIAnimation(MainUI.Instance.BuyAdFreeButton, 0f, true, true);
            }
        }

        // Builds the buttons on the first visit and otherwise refreshes them, so the shine rule is
        // applied again.
        this.Init();

        this.anim.Play("Select_Theme_FromStage");

        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(ShowingButtonAnimation(true, 0.1f, (button) =>
        {
            button.FromStageAnim();
        }));

        // The last button gets its animation last in top-down order, so waiting on it holds isAnim
        // until every button has finished.
        while (this.buttons[this.buttons.Count-1].anim.isPlaying)
            yield return null;

        this.isAnim = false;

        this.animState = AnimState.Show;
    }
}
