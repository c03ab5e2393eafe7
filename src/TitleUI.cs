using UnityEngine;
using TMPro;

// The title bar: the stage's title, and one button in its corner, the stage list in the menus
// or back while a screen or a stage is open.
public class TitleUI : BaseUI
{
    public ButtonUI listButton;
    public ButtonUI backButton;
    public TextMeshProUGUI titleText;
    public Animation anim;

    public bool nowAnim
    {
        get { return anim.isPlaying; }
    }

    private void Start()
    {
        LanguageManager.Instance.LanguageChangeEvent += ChangeLanguage;
    }

    private void OnDestroy()
    {
        LanguageManager.Instance.LanguageChangeEvent -= ChangeLanguage;
    }

    private void ChangeLanguage()
    {
        MainUI.Instance.UpdateTitleText();
    }

    public void SetTitle(string title)
    {
        titleText.text = title;
    }

    public void ToGame()
    {
        anim.Play("Title_ToGame");
        ShowBackButton();
    }

    public void FromGame()
    {
        anim.Play("Title_FromGame");
        ShowListbutton();
    }

    public void ShowListbutton()
    {
        backButton.HideAnim();
        listButton.ShowAnim();
    }

    public void ShowBackButton()
    {
        listButton.HideAnim();
        backButton.ShowAnim();
    }

    public void HideBackButton()
    {
        backButton.HideAnim();
    }
}
