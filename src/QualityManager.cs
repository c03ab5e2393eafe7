/*
 * Keeps the player's Low or High graphics choice in PlayerPrefs and maps it to Unity quality
 * levels 0 and 1, with level 2 used for AR. Init reapplies the saved choice, defaulting to Low.
 * While AR is on, SetQuality leaves the engine level unchanged but still stores the choice and
 * reports it as an analytics user property; SetQualityAR(false) then restores the level from the
 * stored choice.
 */
using UnityEngine;

public class QualityManager
{
    private static readonly string prefs_key = "QUALITY_LEVEL";
    public enum Quality
    {
        Low,
        High
    }

    static Quality quality;

    public static Quality QualityLevel
    {
        get { return quality; }
        set {
            quality = value;
            // Saved as the enum's integer value, which Init casts back.
            PlayerPrefs.SetInt(prefs_key, (int)value);
        }
    }

    public static void Init()
    {
        SetQuality((Quality)PlayerPrefs.GetInt(prefs_key, (int)Quality.Low));
    }

    public static void SetQuality(Quality q)
    {
        // While AR is active only the stored choice changes, so the AR quality level stays in
        // effect.
        if (!ARManager.Instance.IsOnAR)
        {
            if (q == Quality.Low)
                SetQualityLow();
            else if (q == Quality.High)
                SetQualityHigh();
        }

        QualityLevel = q;

        AnalyticsManager.Instance.Firebase_UserProperties("graphic", q.ToString().ToLower());
    }

    static void SetQualityLow()
    {
        QualitySettings.SetQualityLevel(0);
    }

    static void SetQualityHigh()
    {
        QualitySettings.SetQualityLevel(1);
    }

    static void SetQualityAR()
    {
        QualitySettings.SetQualityLevel(2);
    }

    public static void SetQualityAR(bool isAR)
    {
        if (isAR)
            SetQualityAR();
        else
        {
            if(QualityLevel == Quality.Low)
                SetQualityLow();
            else if(QualityLevel == Quality.High)
                SetQualityHigh();
        }
    }

    public static int AntialiasingLevel
    {
        get
        {
            // Low gives 1, High gives 2.
            if (quality == Quality.Low)
                return 1;
            else
                return 2;
        }
    }
}
