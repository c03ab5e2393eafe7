/*
 * Challenge overlay made of a star row and a title that plays alongside the base show and hide.
 * SetStar sets the star count without animation. GetStar reveals one star with a clip and plays
 * its sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeUI : BaseUI
{
    static readonly string TitleShowAnimName = "ChallengeTitle_Show";
    static readonly string TitleHideAnimName = "ChallengeTitle_Hide";

    public GameObject[] Stars;
    public AudioClip[] StarClips;

    public Animation TitleAnimation;
    bool isShowTitle;

    /// <summary>
    /// Activates the first star entries. For example, star = 2 with three stars shows indices 0 and
    /// 1 and hides index 2. A value of 0 or less hides all of them, and a value at or above Length
    /// shows all of them.
    /// </summary>
    public void SetStar(int star)
    {
        for (int i = 0; i < Stars.Length; ++i)
        {
            if (i < star)
            {
                Stars[i].SetActive(true);
            }
            else
            {
                Stars[i].SetActive(false);
            }
        }
    }

    public override void ShowAnim()
    {
        base.ShowAnim();
        ShowTitle();
    }

    public override void HideAnim()
    {
        base.HideAnim();
        HideTitle();
    }

    public void ShowTitle()
    {
        isShowTitle = true;
        TitleAnimation.Play(TitleShowAnimName);
    }

    public void HideTitle()
    {
        // The flag stops the hide clip from playing when the title isn't shown.
        if (isShowTitle)
        {
            TitleAnimation.Play(TitleHideAnimName);
            isShowTitle = false;
        }
    }

    public void GetStar(int idx)
    {
        // Out-of-range indices are ignored. Index 2 plays the final-star clip, and a sound plays
        // only if StarClips has an entry at that index.
        if (idx < 0 || idx >= Stars.Length) return;

        Stars[idx].SetActive(true);
        var anim = Stars[idx].GetComponent<Animation>();
        if (anim)
        {
            if (idx == 2)
            {
                anim.Play("Challenge_Star_GetFinal");
            }
            else
            {
                anim.Play("Challenge_Star_Get");
            }
        }

        if (idx < StarClips.Length)
        {
            AudioManager.Instance.PlaySE(StarClips[idx], Vector3.zero, AudioManager.SEVolume, 1f, false);
        }
    }
}
