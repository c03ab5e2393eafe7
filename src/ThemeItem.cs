using UnityEngine;
using UnityEngine.UI;
using UiEffect;
using TMPro;

// One theme of the stage list: its name, colours and progress in the list's mode; a tap opens its
// stages below it.
[RequireComponent(typeof(RectTransform))]
public class ThemeItem : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI progressText;
    public GradientColor Back;
    public Animation anim;
    public Animation effectAnim;

    private bool hasSet;

    public bool HasSet
    {
        get { return hasSet; }
    }

    public void Init(bool isChallenge, StageSet set)
    {
        gameObject.name = set.shownName;
        hasSet = StageManager.Instance.IsThemePurchasedOrFree(set.shownName);

        nameText.text = LanguageManager.Instance.GetText(set.languageKey);
        int done = 0;
        for (int i = 0; i < set.stages.Count; i++)
        {
            string stageName = set.stages[i].name;
            if (isChallenge)
            {
                done += StageManager.Instance.GetStar(stageName, UserData.Instance.GetChallengeMove(stageName));
            }
            else if (UserData.Instance.GetBasicClear(stageName))
            {
                done++;
            }
        }
        int max = isChallenge ? set.stages.Count * 3 : set.stages.Count;
        progressText.text = string.Format("{0}/{1}", done, max);

        if (Back)
        {
            Back.colorLeft = set.ThemeUILeftColor;
            Back.colorRight = set.ThemeUIRightColor;
        }

        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClicked);
    }

    private void OnClicked()
    {
        MainUI.Instance.SelectPuzzleUI.OnClickedThemeButton(this);
    }

    public void ShowAnim()
    {
        anim.Play("Theme_Show");
    }

    public void HideAnim()
    {
        anim.Play("Theme_Hide");
    }

    public void OpenAnim()
    {
        anim.Play("Theme_Open");
    }

    public void CloseAnim()
    {
        anim.Play("Theme_Close");
    }

    public void CloseImmediatly()
    {
        anim["Theme_Close"].time = anim["Theme_Close"].length;
        anim.Play("Theme_Close");
        anim.Sample();
        anim.Stop();
    }

    public void PlayShineAnim()
    {
        effectAnim.Play("ButtonEffect_Shine");
    }

    public void PlayClickAnim()
    {
        effectAnim.Play("ButtonEffect_Click");
    }

    public void ClearEffect()
    {
        effectAnim.Play("ButtonEffect_Hide");
    }
}
