/*
 * Holds the stage sets and answers where the player is, which stage comes next, whether a stage is
 * open, how many stars it earned, and the theme achievement progress. Position lives in
 * PlayerPrefs: the last mode, plus a set name and stage index for each mode. FindCurrentStage
 * reads them once the tutorial is done. Daily puzzles map a yyyyMMdd date onto the daily pool by
 * counting days from a fixed first day, wrapping around the pool. A stage is open when its theme
 * is free or bought, when it lies in the free rows, or when UserData marks its row's ad as shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class StageManager : MonoBehaviour
{
    public enum StageState
    {
        Normal = 0,
        /// <summary>
        /// Ad marks a stage whose row stays locked until an ad is watched or the theme is bought.
        /// </summary>
        Ad = 1,
    }

    public static StageManager Instance { get; private set; } = null;

    public const int StageInRow = 5;
    /// <summary>
    /// With five stages per row and two free rows, indices 0 to 9 of every theme are always open.
    /// </summary>
    public const int FreeStageRowCount = 2;
    public static string TutorialSetName = "Tutorial";
    public static string DailyPuzzleSetName = "DailyPuzzle";

    // Filled from src/Data by host/DataLoader.cs (asset references in the scene).
    public List<StageSet> stageSets;          // the themes in order, tutorial not included
    public StageSet tutorialSet;              // tutorial stages and their skins
    public StageSet dailyPuzzleSet;           // the daily puzzle pool and its skins

    private static readonly string LastModeKey = "LAST_STAGE_MODE";
    /// <summary>
    /// {0} is the mode's name, so the Basic keys are LAST_Basic_SET and LAST_Basic_IDX.
    /// </summary>
    private static readonly string LastSetKeyFormat = "LAST_{0}_SET";
    private static readonly string LastIdxKeyFormat = "LAST_{0}_IDX";
    private static readonly string DailyPlayCountKeyFormat = "DAILY_PUZZLE_PLAY_COUNT_{0}";
    private static readonly string DailyRemainKeyFormat = "DAILY_PUZZLE_REMAIN_{0}";
    private static readonly DateTime DailyPuzzleFirstDay = new DateTime(2018, 1, 1);

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public List<StageSet> Sets { get { return stageSets; } }

    public StageSet GetStageSet(string shownName)
    {
        // The first set whose shownName matches exactly wins; null means no match, which
        // GetStageCount turns into 0.
        for (int i = 0; i < stageSets.Count; i++)
        {
            if (stageSets[i].shownName == shownName)
            {
                return stageSets[i];
            }
        }
        return null;
    }

    public int GetStageCount(string shownName)
    {
        StageSet set = GetStageSet(shownName);
        return set != null ? set.stages.Count : 0;
    }

    public static StageSkin GetSkin(StageSet set, int stageIdx)
    {
        if (set == null || set.skins == null || set.skins.Count == 0)
        {
            return null;
        }
        // Each run of skinRepeatCount stages shares a skin, then the skins cycle. With 3 skins and
        // a repeat of 2, stage 5 gives 5/2 = 2 and 2 % 3 = 2, while stage 6 gives 3 % 3 = 0.
        // Max(1, ...) keeps a zero or negative repeat count from dividing by zero.
        return set.skins[(stageIdx / Mathf.Max(1, set.skinRepeatCount)) % set.skins.Count];
    }

    #region Tutorial
    public int TutorialMax { get { return tutorialSet != null ? tutorialSet.stages.Count : 0; } }

    public StageAsset GetTutorialStage(int idx)
    {
        // idx must lie from 0 to TutorialMax - 1; any other index throws.
        return tutorialSet.stages[idx];
    }

    public StageSkin GetTutorialSkin(int idx)
    {
        return GetSkin(tutorialSet, idx);
    }
    #endregion

    #region Daily puzzle
    public int IdxForDailyPuzzle(string dateStr)
    {
        // Any format other than eight digits as yyyyMMdd throws a FormatException; the invariant
        // culture keeps parsing the same on every device.
        DateTime date = DateTime.ParseExact(dateStr, "yyyyMMdd", CultureInfo.InvariantCulture);
        // A date before the first day gives a negative number of days.
        int days = (int)(date - DailyPuzzleFirstDay).TotalDays;
        int count = dailyPuzzleSet.stages.Count;
        // The pool must not be empty. Adding count and taking the remainder again keeps negative
        // days in range: with -1 days and 30 stages, -1 % 30 = -1, then 29 % 30 = 29.
        return ((days % count) + count) % count;
    }

    public StageAsset GetDailyPuzzleStage(string dateStr)
    {
        if (dailyPuzzleSet == null || dailyPuzzleSet.stages.Count == 0)
        {
            return null;
        }
        return dailyPuzzleSet.stages[IdxForDailyPuzzle(dateStr)];
    }

    public StageSkin GetDailyPuzzleSkin(string dateStr)
    {
        if (dailyPuzzleSet == null || dailyPuzzleSet.stages.Count == 0)
        {
            return null;
        }
        return GetSkin(dailyPuzzleSet, IdxForDailyPuzzle(dateStr));
    }

    public static int DailyPuzzlePlayCount(string dateStr)
    {
        // Reads 0 for a date with no play count stored.
        return PlayerPrefs.GetInt(string.Format(DailyPlayCountKeyFormat, dateStr), 0);
    }

    public static void SetDailyPuzzlePlayCount(string dateStr, int count)
    {
        PlayerPrefs.SetInt(string.Format(DailyPlayCountKeyFormat, dateStr), count);
        PlayerPrefs.Save();
    }

    public static string DailyPuzzleRemainStage(string dateStr)
    {
        // Reads an empty string when nothing was saved for that date.
        return PlayerPrefs.GetString(string.Format(DailyRemainKeyFormat, dateStr), string.Empty);
    }

    public static void SaveDailyPuzzleRemainStage(string dateStr, string stageText)
    {
        PlayerPrefs.SetString(string.Format(DailyRemainKeyFormat, dateStr), stageText);
        PlayerPrefs.Save();
    }
    #endregion

    #region Where the player is
    public StageInfo FindCurrentStage()
    {
        int step = UserData.Instance.TutorialStep;
        // Until every tutorial stage is played, the step doubles as the index of the tutorial
        // stage to resume.
        if (step < TutorialMax)
        {
            return StageInfo.CreateTutorialStageInfo(step);
        }

        // A missing key reads as an empty string, which is not Challenge, so a new player resumes
        // in Basic.
        if (PlayerPrefs.GetString(LastModeKey) == GameMode.Challenge.ToString())
        {
            return FindLastChallengeStage();
        }
        return FindLastBasicStage();
    }

    public void SetLastStage(StageInfo info)
    {
        // Tutorial and Daily are never stored, so resuming never lands on them.
        if (info.mode != GameMode.Basic && info.mode != GameMode.Challenge)
        {
            return;
        }

        PlayerPrefs.SetString(LastModeKey, info.mode.ToString());
        // The set and index keys are per mode, so Basic and Challenge each keep their own place.
        PlayerPrefs.SetString(string.Format(LastSetKeyFormat, info.mode), info.SetName);
        PlayerPrefs.SetInt(string.Format(LastIdxKeyFormat, info.mode), info.StageIdx);
        PlayerPrefs.Save();
    }

    public StageInfo FindLastBasicStage()
    {
        return FindLastStage(GameMode.Basic);
    }

    public StageInfo FindLastChallengeStage()
    {
        return FindLastStage(GameMode.Challenge);
    }

    // The last stage played in the mode, or the first stage of the first theme.
    private StageInfo FindLastStage(GameMode mode)
    {
        // A missing or unknown set name makes the set null.
        StageSet set = GetStageSet(PlayerPrefs.GetString(string.Format(LastSetKeyFormat, mode)));
        int idx = PlayerPrefs.GetInt(string.Format(LastIdxKeyFormat, mode), 0);

        StageInfo info = StageInfo.CreateStageInfo(mode, set, idx);
        // When no stage info comes back for the saved set and index, play falls back to the first
        // stage of the first theme. stageSets must not be empty for this.
        if (info == null)
        {
            info = StageInfo.CreateStageInfo(mode, stageSets[0], 0);
        }
        return info;
    }

    public StageInfo FindNextStage(StageInfo current)
    {
        if (current.mode == GameMode.Tutorial)
        {
            if (current.StageIdx + 1 < TutorialMax)
            {
                return StageInfo.CreateTutorialStageInfo(current.StageIdx + 1);
            }
            // None: GameManager.NextStage then opens the stage list in its tutorial state, the
            // tutorial's third step, which leads into the first theme.
            return null;
        }

        // Basic and Challenge move to the next index within the same set; Daily gets null from
        // NeighbourStage.
        return NeighbourStage(current, 1);
    }

    public StageInfo RestartStage(StageInfo current)
    {
        if (current.mode == GameMode.Tutorial)
        {
            return StageInfo.CreateTutorialStageInfo(current.StageIdx);
        }

        if (current.mode == GameMode.Daily)
        {
            return StageInfo.CreateDailyStageInfo(current.dateStr, current.dailyPuzzleDateTime);
        }

        return StageInfo.CreateStageInfo(current.mode, GetStageSet(current.SetName), current.StageIdx);
    }

    public StageInfo LeftStage(StageInfo current)
    {
        return NeighbourStage(current, -1);
    }

    public StageInfo RightStage(StageInfo current)
    {
        return NeighbourStage(current, 1);
    }

    private StageInfo NeighbourStage(StageInfo current, int step)
    {
        // Null input, Tutorial and Daily have no neighbours; for other modes the shifted index
        // goes to CreateStageInfo unchanged.
        if (current == null || (current.mode != GameMode.Basic && current.mode != GameMode.Challenge))
        {
            return null;
        }
        return StageInfo.CreateStageInfo(current.mode, GetStageSet(current.SetName), current.StageIdx + step);
    }
    #endregion

    #region Stage state
    public bool IsThemePurchasedOrFree(string shownName)
    {
        StageSet set = GetStageSet(shownName);
        // A name that matches no set counts as open.
        return set == null || IsThemePurchasedOrFree(set);
    }

    private static bool IsThemePurchasedOrFree(StageSet set)
    {
        // The all-theme purchase opens every theme; otherwise the set's own key is checked as a
        // product id.
        return set.isFree || GameIAPManager.IsAllTheme || GameIAPManager.GetPurchased(set.key);
    }

    public StageState GetStageState(StageInfo info)
    {
        if (info.mode != GameMode.Basic && info.mode != GameMode.Challenge)
        {
            // Tutorial and Daily stages are never locked.
            return StageState.Normal;
        }
        return GetStageState(GetStageSet(info.SetName), info.StageIdx);
    }

    public StageState GetStageState(StageSet set, int stageIdx)
    {
        int row = stageIdx / StageInRow;
        // For example, stage 12 lies in row 2, which is not a free row, so it is Normal only when
        // its theme is owned or the ad for row start index 10 has been shown.
        if (IsThemePurchasedOrFree(set) || row < FreeStageRowCount || UserData.Instance.IsShowStageAd(set, row * StageInRow))
        {
            return StageState.Normal;
        }
        return StageState.Ad;
    }
    #endregion

    #region Stars
    // Three stars at the best move count, two within half as many moves again, else one.
    public static int ChallengeStar(int bestMove, int moveCount)
    {
        // A move count of 0 or less means no recorded clear, so there are no stars.
        if (moveCount <= 0)
        {
            return 0;
        }
        if (moveCount <= bestMove)
        {
            return 3;
        }
        // Integer division: with a best of 7 the limit is 7 + 3 = 10, so 8 to 10 moves earn two
        // stars and 11 or more earn one. With a best of 1 the limit stays 1, so two stars cannot
        // happen.
        if (moveCount <= bestMove + bestMove / 2)
        {
            return 2;
        }
        return 1;
    }

    public static int ChallengeStar(StageInfo info)
    {
        return ChallengeStar(info.stage.move, UserData.Instance.GetChallengeMove(info.stage.name));
    }

    public int GetStar(string stageName, int moveCount)
    {
        // Scans every theme for the first stage with this name; stages outside stageSets, such as
        // tutorial or daily ones, yield 0.
        for (int i = 0; i < stageSets.Count; i++)
        {
            List<StageAsset> stages = stageSets[i].stages;
            for (int j = 0; j < stages.Count; j++)
            {
                if (stages[j].name == stageName)
                {
                    return ChallengeStar(stages[j].move, moveCount);
                }
            }
        }
        return 0;
    }
    #endregion

    #region Achievements
    public void CheckAchievement(StageInfo clearedStage)
    {
        StageSet set = GetStageSet(clearedStage.SetName);
        if (set == null)
        {
            return;
        }

        string[] ids = ThemeAchievements(set.shownName);
        if (ids == null)
        {
            return;
        }

        // Counts the theme's stages done in the cleared stage's mode: cleared for Basic, three
        // stars for any other mode.
        int done = 0;
        for (int i = 0; i < set.stages.Count; i++)
        {
            StageAsset stage = set.stages[i];
            if (clearedStage.mode == GameMode.Basic ? UserData.Instance.GetBasicClear(stage.name)
                : ChallengeStar(stage.move, UserData.Instance.GetChallengeMove(stage.name)) == 3)
            {
                done++;
            }
        }

        // For example, 7 of 20 stages done gives 35 percent.
        float percent = (float)done / set.stages.Count * 100f;
        // The first id (CLEAR) goes with Basic; any other mode reports to the second id (PERFECT).
        GameAchievementManager.SendAchievement(clearedStage.mode == GameMode.Basic ? ids[0] : ids[1], percent);
    }

    // The CLEAR and PERFECT achievement ids of a theme.
    private static string[] ThemeAchievements(string shownName)
    {
        // Matched on the exact shown name; a theme not listed returns null, and no achievement is
        // sent.
        switch (shownName)
        {
            case "THE EARTH": return new[] { PlatformDependent.ACHIEVEMENT_THE_EARTH_CLEAR, PlatformDependent.ACHIEVEMENT_THE_EARTH_PERFECT };
            case "MARS": return new[] { PlatformDependent.ACHIEVEMENT_MARS_CLEAR, PlatformDependent.ACHIEVEMENT_MARS_PERFECT };
            case "SATURN": return new[] { PlatformDependent.ACHIEVEMENT_SATURN_CLEAR, PlatformDependent.ACHIEVEMENT_SATURN_PERFECT };
            case "MERCURY": return new[] { PlatformDependent.ACHIEVEMENT_MERCURY_CLEAR, PlatformDependent.ACHIEVEMENT_MERCURY_PERFECT };
            case "PLUTO": return new[] { PlatformDependent.ACHIEVEMENT_PLUTO_CLEAR, PlatformDependent.ACHIEVEMENT_PLUTO_PERFECT };
            case "LUNAR": return new[] { PlatformDependent.ACHIEVEMENT_LUNAR_CLEAR, PlatformDependent.ACHIEVEMENT_LUNAR_PERFECT };
            case "SOLAR": return new[] { PlatformDependent.ACHIEVEMENT_SOLAR_CLEAR, PlatformDependent.ACHIEVEMENT_SOLAR_PERFECT };
            case "ORION": return new[] { PlatformDependent.ACHIEVEMENT_ORION_CLEAR, PlatformDependent.ACHIEVEMENT_ORION_PERFECT };
            case "CASSIOPEIA": return new[] { PlatformDependent.ACHIEVEMENT_CASSIOPEIA_CLEAR, PlatformDependent.ACHIEVEMENT_CASSIOPEIA_PERFECT };
            case "NEBULA": return new[] { PlatformDependent.ACHIEVEMENT_NEBULA_CLEAR, PlatformDependent.ACHIEVEMENT_NEBULA_PERFECT };
            case "ANDROMEDA": return new[] { PlatformDependent.ACHIEVEMENT_ANDROMEDA_CLEAR, PlatformDependent.ACHIEVEMENT_ANDROMEDA_PERFECT };
            case "BLACK HOLE": return new[] { PlatformDependent.ACHIEVEMENT_BLACK_HOLE_CLEAR, PlatformDependent.ACHIEVEMENT_BLACK_HOLE_PERFECT };
            case "BIG BANG": return new[] { PlatformDependent.ACHIEVEMENT_BIG_BANG_CLEAR, PlatformDependent.ACHIEVEMENT_BIG_BANG_PERFECT };
            case "SUPERNOVA": return new[] { PlatformDependent.ACHIEVEMENT_SUPERNOVA_CLEAR, PlatformDependent.ACHIEVEMENT_SUPERNOVA_PERFECT };
        }
        return null;
    }
    #endregion
}
