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

    void Awake()
    {
        // A row that comes with fewer items makes the rest itself.
        int count = stageItems == null ? 0 : stageItems.Length;
        if (count >= StageManager.StageInRow)
        {
            return;
        }

        StageItem[] items = new StageItem[StageManager.StageInRow];
        for (int i = 0; i < items.Length; i++)
        {
            if (i < count)
            {
                items[i] = stageItems[i];
                continue;
            }
            GameObject obj = new GameObject("Stage");
            obj.transform.SetParent(transform, false);
            items[i] = obj.AddComponent<StageItem>();
        }
        stageItems = items;
    }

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
