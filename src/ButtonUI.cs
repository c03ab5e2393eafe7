/*
 * Wraps a Unity Button and drives two Animation components. buttonAnim plays the show and hide
 * clips of the button itself, and effectAnim plays overlay effects: click, shine, hint shine and
 * hide. A click first runs the callback registered through SetDel, then plays the click effect and
 * a sound through AudioManager. IsShow reports whether the child button's GameObject is active,
 * and HideImmediatly deactivates that object directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonUI : BaseUI
{
    public delegate void OnButtonDelegate();

    public Button button;
    public Animation buttonAnim;
    public Animation effectAnim;
    public ButtonSound sound;

    static readonly string ButtonShowAnimName = "Button_Show";
    static readonly string ButtonHideAnimName = "Button_Hide";
    static readonly string ButtonClickAnimName = "ButtonEffect_Click";
    static readonly string ButtonEffectShineAnimName = "ButtonEffect_Shine";
    static readonly string ButtonEffectHideAnimName = "ButtonEffect_Hide";
    static readonly string HintShineAnimName = "ButtonEffect_HintShine";

    /// <summary>
    /// Holds a single callback. SetDel replaces it rather than adding to it, and while it is null a
    /// click only plays the effect and the sound.
    /// </summary>
    OnButtonDelegate del;

    public override bool IsShow
    {
        get
        {
            return button.gameObject.activeSelf;
        }
    }

    public void Start()
    {
        // If no button is assigned, one is looked up among the children; if none exists, the whole
        // GameObject is destroyed.
        if(button == null)
        {
            button = GetComponentInChildren<Button>();
            if(button == null)
                Destroy(gameObject);
        }

        if(buttonAnim == null)
        {
            buttonAnim = GetComponent<Animation>();
        }
    }

    public void OnButtonClicked()
    {
        // The callback runs before the click effect and the sound.
        if(del != null)
            del();

        if(effectAnim != null)
        {
            effectAnim.Play(ButtonClickAnimName);
        }

        AudioManager.Instance.PlayButtonSound(sound);
    }

    public void SetButtonEnable(bool enable)
    {
        button.interactable = enable;
    }

    public override void ShowAnim()
    {
        // The show clip only starts while the button object is inactive, so repeated calls don't
        // restart it; the effect overlay is also reset to its hidden clip.
        if (!IsShow)
        {
            buttonAnim.Play(ButtonShowAnimName);
            if (effectAnim)
            {
                effectAnim.Play(ButtonEffectHideAnimName);
            }
        }
    }

    public void SetShine(bool shine)
    {
        if (effectAnim)
        {
            if (shine)
            {
                effectAnim.Play(ButtonEffectShineAnimName);
            }
            else
            {
                effectAnim.Play(ButtonEffectHideAnimName);
            }
        }
    }

    public void SetHintShine(bool shine)
    {
        if (effectAnim)
        {
            if (shine)
            {
                effectAnim.Play(HintShineAnimName);
            }
            else
            {
                // If the click effect is still running, the hide clip is played, sampled and
                // stopped, so its pose applies at once. The click clip is then restarted, so
                // hiding the hint doesn't cut the click effect short.
                if (effectAnim.IsPlaying(ButtonClickAnimName))
                {
                    effectAnim.Play(ButtonEffectHideAnimName);
                    effectAnim.Sample();
                    effectAnim.Stop();
                    effectAnim.Play(ButtonClickAnimName);
                }
                else
                {
                    effectAnim.Play(ButtonEffectHideAnimName);
                }
            }
        }
    }

    public override void HideAnim()
    {
        // This also covers a show clip that is still in progress.
        if (IsShow || buttonAnim.IsPlaying(ButtonShowAnimName))
        {
            buttonAnim.Play(ButtonHideAnimName);
        }
    }

    public override void HideImmediatly()
    {
        if (effectAnim)
        {
            effectAnim.Play(ButtonEffectHideAnimName);
        }

        button.gameObject.SetActive(false);
    }

    public override void ShowImmediatly()
    {
        // Setting the show clip's time to its length, then playing, sampling and stopping, applies
        // its final frame in one step without animating.
        buttonAnim[ButtonShowAnimName].time = buttonAnim[ButtonShowAnimName].length;
        buttonAnim.Play(ButtonShowAnimName);
        buttonAnim.Sample();
        buttonAnim.Stop();
        
    }

    /// <summary>
    /// This replaces any earlier callback.
    /// </summary>
    public void SetDel(OnButtonDelegate del)
    {
        this.del = del;
    }

    public void HideEffectAnim()
    {
        if (effectAnim)
        {
            effectAnim.Play(ButtonEffectHideAnimName);
        }
    }
}
