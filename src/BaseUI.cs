/*
 * Shows and hides a UI object by toggling it active, playing a legacy Animation clip whose name
 * ends in Show or Hide when one exists. Clip names are looked up once, lazily, on the first show
 * or hide. A hide that has a clip deactivates the object only after playback ends, and a show
 * during that wait cancels the pending deactivation.
 */
using UnityEngine;
using System.Collections;


public class BaseUI : MonoBehaviour
{
    public bool HideAwake;

	protected Animation animation;
	protected string showAnimName;
	protected string hideAnimName;
	bool isInit;
	bool isHiding;

	void Awake()
	{
		if (HideAwake)
		{
			HideImmediatly();
		}
	}

	protected void InitAnim()
	{
		if (isInit) return;

		isInit = true;
		animation = GetComponent<Animation>();

		showAnimName = string.Empty;
		hideAnimName = string.Empty;

		if (animation)
		{
			// If several clips end with the same suffix, the last one enumerated wins.
			foreach (AnimationState animState in animation)
			{
				if (animState.name.EndsWith("Show"))
				{
					showAnimName = animState.name;
				}
				if (animState.name.EndsWith("Hide"))
				{
					hideAnimName = animState.name;
				}
			}
		}
	}

    public virtual bool IsShow
    {
        get { return gameObject.activeSelf; }
    }

    public virtual void ShowAnim()
    {
		// An object in the middle of hiding is still active and so counts as shown, so isHiding is
		// what lets a show interrupt it.
		if (IsShow && !isHiding) return;
		isHiding = false;

        gameObject.SetActive(true);

		InitAnim();
		if (animation && !string.IsNullOrEmpty(showAnimName))
		{
            animation.Play(showAnimName);
		}
    }

    public virtual void ShowImmediatly()
    {
		isHiding = false;
        gameObject.SetActive(true);
    }

    public virtual void HideAnim()
    {
		if (!IsShow) return;

		InitAnim();
		if(animation && !string.IsNullOrEmpty(hideAnimName))
		{
	        animation.Play(hideAnimName);
			isHiding = true;
			StartCoroutine(HideAfterAnim());
		}
		else
		{
            gameObject.SetActive(false);
		}
    }

	IEnumerator HideAfterAnim()
	{
		while (animation && animation.isPlaying)
		{
            yield return null;
		}
		// A ShowAnim during playback cleared isHiding, so the object stays active.
		if (!isHiding) yield break;
		isHiding = false;
        gameObject.SetActive(false);
	}

    public virtual void HideImmediatly()
    {
        gameObject.SetActive(false);
    }
}
