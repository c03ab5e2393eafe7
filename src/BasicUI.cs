/*
 * A BaseUI panel that can switch its clear icon on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicUI : BaseUI
{
    public GameObject ClearIcon;

    public void SetClear(bool clear)
    {
        ClearIcon.SetActive(clear);
    }
}
