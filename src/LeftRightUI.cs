/*
 * Provides the left and right stage navigation arrows, which can be clicked or triggered with the
 * arrow keys. A move asks GameManager for the neighbouring stage. A non-null result is pushed to
 * the centre buttons and the locked-stage panel, then Init recomputes which arrows are visible.
 * Showing and hiding only play a clip and flip isShow.
 */
using UnityEngine;

public class LeftRightUI : BaseUI
{
    public Animation anim;

    public GameObject LeftObj;
    public GameObject RightObj;

    public Animation LeftClickAnim;
    public Animation RightClickAnim;

    bool isShow = false;
    public override bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    public void Start()
    {
    }

    private void Update()
    {
        // Keys are polled every frame regardless of isShow and call the same handlers as the
        // buttons.
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnClickedLeftButton();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnClickedRightButton();
        }
    }

    public void OnClickedRightButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        RightClickAnim.Play("LeftRight_Click");

        StageInfo info = GameManager.Instance.MoveRight();

        // A null result means no move happened, and the UI is left unchanged.
        if (info != null)
        {
            MainUI.Instance.CenterButtons.SetInfo(info);
            MainUI.Instance.LockedStageUI.SetInfo(info);
            MainUI.Instance.CenterButtons.UpdatePlayButton();
            Init(info);
        }
    }

    public void OnClickedLeftButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        LeftClickAnim.Play("LeftRight_Click");

        StageInfo info = GameManager.Instance.MoveLeft();

        if (info != null)
        {
            MainUI.Instance.CenterButtons.SetInfo(info);
            MainUI.Instance.LockedStageUI.SetInfo(info);
            MainUI.Instance.CenterButtons.UpdatePlayButton();
            // Only the left move also calls SetPlayButtonShine.
            MainUI.Instance.CenterButtons.SetPlayButtonShine();
            Init(info);
        }
    }

    /// <summary>
    /// A null info hides both arrows. Otherwise the left arrow is hidden at index 0 and the right
    /// arrow at the set's last index. For example, with 20 stages, index 19 hides the right arrow.
    /// A one-stage set hides both arrows.
    /// </summary>
    public void Init(StageInfo info)
    {
        if (info == null)
        {
            LeftObj.SetActive(false);
            RightObj.SetActive(false);
            return;
        }

        LeftObj.SetActive(true);
        RightObj.SetActive(true);

        if (info.StageIdx == 0)
        {
            LeftObj.SetActive(false);
        }
        if (info.StageIdx == StageManager.Instance.GetStageCount(info.SetName) - 1)
        {
            RightObj.SetActive(false);
        }
    }

    public override void ShowAnim()
    {
        if(!isShow)
        {
            anim.Play("LeftRight_Show");
            isShow = true;
        }
    }

    public override void HideAnim()
    {
        if(isShow)
        {
            anim.Play("LeftRight_Hide");
            isShow = false;
        }
    }
}
