/*
 * Init reads progress from UserData: a challenge stage shows stars from its recorded move count,
 * and a basic stage shows its clear mark. InitAd shows the lock instead. Both paths end in
 * SetItem, which stores the index, sets the label and marks, and rewires the button so a tap
 * reports this item to the stage-select UI.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// One stage of an open theme in the stage list: its number, its clear mark or stars, or a lock
// while its row waits for an ad or a purchase. A tap picks the stage.
[RequireComponent(typeof(RectTransform))]
public class StageItem : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI numberText;
    public GameObject ClearObj;
    public GameObject LockObj;
    public GameObject[] Stars;
    public Animation effectAnim;

    private int idx;

    public int Idx
    {
        get { return idx; }
    }

    public void Init(bool isChallenge, int stageIdx, StageSet set, StageAsset stage)
    {
        // Only one of star or clear is filled for the mode, so a challenge item never shows the
        // clear mark and a basic item never shows stars.
        int star = 0;
        bool clear = false;
        if (isChallenge)
        {
            star = StageManager.Instance.GetStar(stage.name, UserData.Instance.GetChallengeMove(stage.name));
        }
        else
        {
            clear = UserData.Instance.GetBasicClear(stage.name);
        }
        SetItem(stageIdx, false, clear, star);
    }

    public void InitAd(int stageIdx)
    {
        SetItem(stageIdx, true, false, 0);
    }

    private void SetItem(int stageIdx, bool locked, bool clear, int star)
    {
        idx = stageIdx;
        // idx is zero-based while the label and name are one-based: index 4 shows "5" and names
        // the object Stage5.
        gameObject.name = "Stage" + (stageIdx + 1);
        gameObject.SetActive(true);
        numberText.text = (stageIdx + 1).ToString();

        // The parts are optional, so a prefab without a lock, clear mark or stars still works.
        if (LockObj)
        {
            LockObj.SetActive(locked);
        }
        if (ClearObj)
        {
            ClearObj.SetActive(clear);
        }
        if (Stars != null)
        {
            for (int i = 0; i < Stars.Length; i++)
            {
                // The first star entries light up: a star of 2 with three objects turns on the
                // first two and hides the third.
                Stars[i].SetActive(i < star);
            }
        }

        // Reused items would otherwise pile up listeners and report one tap several times.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClicked);
    }

    private void OnClicked()
    {
        MainUI.Instance.SelectPuzzleUI.OnClickedStageItem(this);
    }

    public void PlayShineAnim()
    {
        if (effectAnim)
        {
            effectAnim.Play("ButtonEffect_Shine");
        }
    }

    public void PlayClickAnim()
    {
        if (effectAnim)
        {
            effectAnim.Play("ButtonEffect_Click");
        }
    }
}
