/*
 * Shows a banner when the current stage is ad-locked, listing the stage numbers of its row.
 * SetInfo either hides the banner through SetFree or calls SetAds. SetAds fills in the numbers and
 * shows the banner, or, if the banner is already up for another row, runs a next or previous
 * transition that swaps the numbers between two clips. rowIdxNow tracks the displayed row. Under
 * AR_XA the numbers fill the texts right to left.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

public class LockedStageUI : MonoBehaviour
{
    public Animation anim;

    bool isShow = false;
    public bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    public TextMeshProUGUI[] stageIdxTexts;
    public ButtonUI PlayAdButton;
    public HorizontalLayoutGroup hlg;

    /// <summary>
    /// -1 means no row has been displayed yet. The value is only written in SetAds.
    /// </summary>
    int rowIdxNow = -1;

    private void Start()
    {
        // Wires the ad button to MainUI's handler, so MainUI.Instance must already exist when
        // Start runs.
        PlayAdButton.SetDel(MainUI.Instance.OnClickedLockedStagePlayAdButton);
    }


    public void ShowAnim()
    {
        if (IsShow)
        {
            return;
        }

        isShow = true;
        gameObject.SetActive(true);

        // Starts the button effect in its hidden pose each time the banner opens.
        PlayAdButton.effectAnim.Play("ButtonEffect_Hide");
        anim.Play("Locked_Stage_Show");

        StartCoroutine(UpdateLayout());
    }

    /// <summary>
    /// After 0.2 s, forces the horizontal layout group to recompute its children's sizes and
    /// positions.
    /// </summary>
    IEnumerator UpdateLayout()
    {
        yield return new WaitForSeconds(0.2f);

        hlg.CalculateLayoutInputHorizontal();
        hlg.SetLayoutHorizontal();
    }

    public void HideAnim()
    {
        if (IsShow == false)
        {
            return;
        }

        isShow = false;

        StartCoroutine(HideAnimEnum());
    }

    private IEnumerator HideAnimEnum()
    {
        anim.Play("Locked_Stage_Hide");

        while (anim.IsPlaying("Locked_Stage_Hide"))
        {
            yield return null;
        }

        // ShowAnim may have run during the hide clip. Its show clip stops the hide clip and sets
        // IsShow, so the object stays active.
        if (IsShow)
        {
            yield break;
        }

        this.gameObject.SetActive(false);
    }

    public void SetInfo(StageInfo info)
    {
        // Only Challenge and Basic stages consult the stage state. Other modes count as free. Any
        // state other than Normal or Ad leaves the banner as it is.
        if (info.mode == GameMode.Challenge || info.mode == GameMode.Basic)
        {
            StageSet set = StageManager.Instance.GetStageSet(info.SetName);
            var state = StageManager.Instance.GetStageState(set, info.StageIdx);
            if (state == StageManager.StageState.Normal)
            {
                SetFree();
            }
            else if (state == StageManager.StageState.Ad)
            {
                // Integer division gives the row. For example, with StageInRow 5, stage index 12
                // is row 2.
                SetAds(info.StageIdx / StageManager.StageInRow);
            }
        }
        else
        {
            SetFree();
        }
    }

    void SetFree()
    {
        if (IsShow)
        {
            HideAnim();
        }
    }

    /// <summary>
    /// While hidden, it fills the texts and shows the banner. While shown, it animates only when
    /// the row changes, and the same row does nothing.
    /// </summary>
    void SetAds(int rowIdx)
    {
        if (IsShow == false)
        {
            if(LanguageManager.Instance.Language == Language.AR_XA)
            {
                for (int i = 0; i < StageManager.StageInRow; i++)
                {
                    int idx = rowIdx * StageManager.StageInRow + i;
                    // For row 2 with StageInRow 5, the labels are 11 to 15. Under AR_XA, text 4
                    // gets 11 and text 0 gets 15.
                    stageIdxTexts[StageManager.StageInRow - i - 1].text = (idx + 1).ToString();
                }
            }
            else
            {
                for (int i = 0; i < StageManager.StageInRow; i++)
                {
                    int idx = rowIdx * StageManager.StageInRow + i;
                    stageIdxTexts[i].text = (idx + 1).ToString();
                }
            }
           

            ShowAnim();

            rowIdxNow = rowIdx;
        }
        else
        {
            if (rowIdxNow != rowIdx)
            {
                // rowIdxNow is updated right away, so the next call compares against the target
                // row even while this transition is still playing.
                if (rowIdxNow < rowIdx)
                {
                    // next
                    StartCoroutine(NextBundle(rowIdx));

                    rowIdxNow = rowIdx;
                }
                else if (rowIdxNow > rowIdx)
                {
                    // prev
                    StartCoroutine(PrevBundle(rowIdx));

                    rowIdxNow = rowIdx;
                }
            }
        }
    }

    IEnumerator NextBundle(int newRowIdx)
    {
        anim.Play("Locked_Stage_NextBundle");

        while (anim.IsPlaying("Locked_Stage_NextBundle"))
        {
            yield return null;
        }

        // The numbers are replaced only after the first clip stops, and the language is read at
        // that moment.
        bool reversed = LanguageManager.Instance.Language == Language.AR_XA;
        for (int i = 0; i < StageManager.StageInRow; i++)
        {
            int idx = newRowIdx * StageManager.StageInRow + i;
            int textIdx = reversed ? StageManager.StageInRow - i - 1 : i;
            stageIdxTexts[textIdx].text = (idx + 1).ToString();
        }

        anim.Play("Locked_Stage_NextBundle2");
    }

    /// <summary>
    /// Mirrors NextBundle, using the BeforeBundle clips.
    /// </summary>
    IEnumerator PrevBundle(int newRowIdx)
    {
        anim.Play("Locked_Stage_BeforeBundle");

        while (anim.IsPlaying("Locked_Stage_BeforeBundle"))
        {
            yield return null;
        }

        bool reversed = LanguageManager.Instance.Language == Language.AR_XA;
        for (int i = 0; i < StageManager.StageInRow; i++)
        {
            int idx = newRowIdx * StageManager.StageInRow + i;
            int textIdx = reversed ? StageManager.StageInRow - i - 1 : i;
            stageIdxTexts[textIdx].text = (idx + 1).ToString();
        }

        anim.Play("Locked_Stage_BeforeBundle2");
    }
}
