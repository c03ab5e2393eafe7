using UnityEngine;
using UiEffect;

// One row of the stage list: StageManager.StageInRow stages of the open theme, and the lock over
// them while the row waits for an ad or a purchase.
[RequireComponent(typeof(RectTransform))]
public class StageItemRowUI : BaseUI
{
    public StageItem[] stageItems;
    public GameObject LockObj;
    public GradientColor Back;
    public Animation anim;

    public void Init(GameMode mode, StageSet set, int firstStageIdx)
    {
        if (Back)
        {
            Back.colorLeft = set.ThemeUILeftColor;
            Back.colorRight = set.ThemeUIRightColor;
        }
    }

    public void FromThemeAnim()
    {
        gameObject.SetActive(true);
        anim.Play("StageRow_FromTheme");
    }
}
