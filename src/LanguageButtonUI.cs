/*
 * Applies this button's lan, then closes the language panel.
 */
using UnityEngine;

public class LanguageButtonUI : MonoBehaviour {
    public Language lan;

    public void OnClickedButton()
    {
        LanguageManager.Instance.ChangeLanguage(lan);
        MainUI.Instance.LanguageUI.HideAnim();
    }
}
