/*
 * Static game settings and small helpers: undo and hint allowances, a reward period, GIF name
 * formats, a platform test and colour mixing.
 */
using UnityEngine;

public class RushHourHelper{
	public static bool ShowDebugUI = false;

	public static readonly int AdUndoCount = 2;
    public static readonly int AdHintCount = 1;
    public static readonly int DailyUndoCount = 2;
    public static readonly int DailyHintCount = 2;

    public static readonly int RewardPeriodHour = 6;
    public static readonly int RewardPeriodMinute;

    public static string DailyGifFilenameFormat = "DAILY_{0}";
    public static string ARGifFilenameName = "AR_CLIP";

    /// <summary>
    /// Only Android and iPhone players count as mobile; the editor and desktop builds select the
    /// mouse controller instead.
    /// </summary>
    public static bool isPlatformMobile(){
		return (Application.platform == RuntimePlatform.Android || 
			Application.platform == RuntimePlatform.IPhonePlayer);
	}

	/// <summary>
	/// Takes a weighted sum of each channel, alpha included, with no clamping: red and blue at 0.5
	/// each give (0.5, 0, 0.5, 1).
	/// </summary>
	public static Color MixColor(Color colorA, Color colorB, float factorA, float factorB){
		return new Color (colorA.r * factorA + colorB.r * factorB, 
			colorA.g * factorA + colorB.g * factorB, 
			colorA.b * factorA + colorB.b * factorB, 
			colorA.a * factorA + colorB.a * factorB);
	}

    public static bool IsIphoneX()
    {
        return (SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6");
    }

    public static int HintMoveCount(int bestMove)
    {
        return 5;
    }

	public static string BundleVersion = "1.24.5";
}
