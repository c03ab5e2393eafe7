// Stand-ins for the native popup plugins (Mobile Native Popups' MNRateUsPopup, IOS Native's
// IOSNativePopUpManager, iCloudData and SA.Common.Models.Result), written from how the game calls
// them: a popup is printed when shown; the rate-us popup keeps its listeners while it shows and
// fires the one of the player's answer (the host taps a button by its label, Escape dismisses it).
using System;
using UnityEngine;

public class MNPopup
{
    public delegate void MNPopupAction();
}

public class MNRateUsPopup : MNPopup
{
    // The popup on screen, waiting for an answer.
    public static MNRateUsPopup Shown { get; set; }

    private readonly string title, message, rateUs, decline, remind;
    private string url;
    private Action onRateUs, onDecline, onRemind, onDismiss;

    public MNRateUsPopup(string title, string message, string rateUs, string decline, string remind)
    {
        this.title = title;
        this.message = message;
        this.rateUs = rateUs;
        this.decline = decline;
        this.remind = remind;
    }

    public void SetAndroidAppUrl(string url) { this.url = url; }

    public void AddDeclineListener(Action listener) { onDecline += listener; }

    public void AddRemindListener(Action listener) { onRemind += listener; }

    public void AddRateUsListener(Action listener) { onRateUs += listener; }

    public void AddDismissListener(Action listener) { onDismiss += listener; }

    public void Show()
    {
        Debug.Log("[popup] " + title + ": " + message + " [" + rateUs + "] [" + decline + "] [" + remind + "]");
        Shown = this;
    }

    // The button with this label is pressed: the popup closes and its listeners run. False if no button has it.
    public bool Answer(string label)
    {
        if (label != rateUs && label != decline && label != remind) return false;
        Shown = null;
        if (label == rateUs) Debug.Log("[popup] rate: opens " + url);
        (label == rateUs ? onRateUs : label == decline ? onDecline : onRemind)?.Invoke();
        return true;
    }

    // Closed by the back key, with no answer.
    public void Dismiss()
    {
        Shown = null;
        onDismiss?.Invoke();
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
