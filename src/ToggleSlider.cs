using System;
using UnityEngine;
using UnityEngine.UI;

// An on/off switch of the options screen; a tap flips it and hands the new value on.
public class ToggleSlider : MonoBehaviour
{
    public Button button;
    public GameObject OnObj;
    public GameObject OffObj;

    private bool isOn;
    private Action<bool> del;

    void Awake()
    {
        button.onClick.AddListener(OnClicked);
    }

    public void Init(bool isOn)
    {
        this.isOn = isOn;
        UpdateUI();
    }

    public void SetDel(Action<bool> del)
    {
        this.del = del;
    }

    private void OnClicked()
    {
        isOn = !isOn;
        UpdateUI();
        if (del != null)
        {
            del(isOn);
        }
    }

    private void UpdateUI()
    {
        OnObj.SetActive(isOn);
        OffObj.SetActive(!isOn);
    }
}
