// Stand-ins for the native popup plugins (Mobile Native Popups' MNRateUsPopup, IOS Native's
// IOSNativePopUpManager, iCloudData and SA.Common.Models.Result), written from how the game calls
// them: a popup is printed when shown and fires none of its listeners.
using System;
using UnityEngine;

public class MNPopup
{
    public delegate void MNPopupAction();
}

public class MNRateUsPopup : MNPopup
{
    private readonly string title, message, rateUs, decline, remind;

    public MNRateUsPopup(string title, string message, string rateUs, string decline, string remind)
    {
        this.title = title;
        this.message = message;
        this.rateUs = rateUs;
        this.decline = decline;
        this.remind = remind;
    }

    public void SetAndroidAppUrl(string url) { }

    public void AddDeclineListener(Action listener) { }

    public void AddRemindListener(Action listener) { }

    public void AddRateUsListener(Action listener) { }

    public void AddDismissListener(Action listener) { }

    public void Show()
    {
        Debug.Log("[popup] " + title + ": " + message + " [" + rateUs + "] [" + decline + "] [" + remind + "]");
    }
}

public enum IOSDialogResult { RATED, REMIND, DECLINED }

public static class IOSNativePopUpManager
{
    public static void showMessage(string title, string message) { Debug.Log("[popup] " + title + ": " + message); }
}

public class iCloudData
{
    public string key;
    public string stringValue;
    public bool IsEmpty { get { return string.IsNullOrEmpty(stringValue); } }
}

namespace SA.Common.Models
{
    public class Result
    {
        public bool IsSucceeded { get; set; }
    }
}
