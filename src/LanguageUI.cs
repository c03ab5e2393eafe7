/*
 * Runs the language selection panel, which opens with a container clip followed by a staggered
 * cascade of per-item clips, all driven by coroutines. While either coroutine runs, isAnim is
 * true, and ShowAnim and HideAnim ignore calls. When hiding completes, the object is deactivated
 * and OptionUI.FromLanguage is called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LanguageUI : BaseUI
{
    public Animation anim;
    public List<Animation> LanguageItems;
    bool isShow = false;

    void Init()
    {
    }

    public override bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    bool isAnim = false;
    public bool IsAnim
    {
        get
        {
            return isAnim;
        }
    }

    /// <summary>
    /// Activates the object before StartCoroutine, because coroutines cannot start on an inactive
    /// object.
    /// </summary>
    public override void ShowAnim()
    {
        if (isAnim)
        {
            return;
        }

        if (IsShow == false)
        {
            this.gameObject.SetActive(true);
            StartCoroutine(ShowAnimEnum());
            isShow = true;
        }
    }

    public override void HideAnim()
    {
        if (isAnim)
        {
            return;
        }

        if (IsShow == true)
        {
            StartCoroutine(HideAnimEnum());
            isShow = false;
        }
    }

    IEnumerator ShowAnimEnum()
    {
        isAnim = true;

        anim.Play("Language_Show");

        Init();

        // Each item is played, sampled and stopped, which poses it at the first frame of its show
        // clip during the 0.4 s container wait.
        for (int i = 0; i < LanguageItems.Count; i++)
        {
            LanguageItems[i].Play("LanguageItem_Show");
            LanguageItems[i].Sample();
            LanguageItems[i].Stop();
        }

        yield return new WaitForSeconds(0.4f);

        float totalTime = 0.3f;
        for (int i = 0; i < LanguageItems.Count; i++)
        {
            LanguageItems[i].Play("LanguageItem_Show");
            // Each step waits 0.3 divided by the item count, so the cascade takes about 0.3 s
            // whatever the count. For example, 6 items start 0.05 s apart.
            yield return new WaitForSeconds(totalTime / LanguageItems.Count);
        }

        isAnim = false;
    }

    IEnumerator HideAnimEnum()
    {
        isAnim = true;

        float totalTime = 0.3f;
        // Hides items in reverse order, last first, before playing the container's hide clip.
        for (int i = LanguageItems.Count - 1; i >= 0; i--)
        {
            LanguageItems[i].Play("LanguageItem_Hide");
            yield return new WaitForSeconds(totalTime / LanguageItems.Count);
        }

        anim.Play("Language_Hide");
        // Waits for any clip on anim to stop, not just Language_Hide.
        while (anim.isPlaying == true)
        {
            yield return null;
        }

        this.gameObject.SetActive(false);

        isAnim = false;

        // Runs only after deactivation and after isAnim is cleared.
        MainUI.Instance.OptionUI.FromLanguage();
    }
}
