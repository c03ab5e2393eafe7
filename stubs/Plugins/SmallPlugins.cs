// Stand-ins, in the smallest form that compiles, written from how the game calls them, for plugins
// whose work is only drawn or only imported: UiEffect.GradientColor (holds its colours, draws
// nothing), UIBlur (nothing to re-render), GSheetData<T>/GSheetDataEntry (the sheet importer's asset
// base: a list of entries that JsonUtility fills), EasyAlphabetArabic (CorrectString returns its
// input: no shaping), and placeholders for the namespaces the game only imports
// (LoginBonus.Home.Daily, GoogleMobileAds.Common, GoogleARCore.Examples.ObjectManipulation).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UiEffect
{
    public class GradientColor : MonoBehaviour
    {
        public Color colorTop = Color.white;
        public Color colorBottom = Color.white;
        public Color colorLeft = Color.white;
        public Color colorRight = Color.white;
    }
}

public static class UIBlur
{
    public static void NeedUpdate() { }
}

[Serializable]
public class GSheetDataEntry
{
}

public class GSheetData<T> : ScriptableObject where T : GSheetDataEntry
{
    public List<T> data = new List<T>();
}

namespace EasyAlphabetArabic
{
    public static class EasyArabicCore
    {
        public static string CorrectString(string text) { return text; }
    }
}

namespace LoginBonus.Home.Daily
{
    public class LoginBonusPlaceholder { }
}

namespace GoogleMobileAds.Common
{
    public class MobileAdsCommonPlaceholder { }
}

namespace GoogleARCore.Examples.ObjectManipulation
{
    public class ObjectManipulationPlaceholder { }
}
