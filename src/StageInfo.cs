/*
 * Describes which puzzle is being played: the stage asset, skin, mode, set name, analytics key and
 * index, plus the date for daily puzzles. The constructor is private, so instances come only from
 * the three factory methods. Each factory returns null for input it cannot resolve. GetTitleStr
 * turns the mode and index into the title shown to the player.
 */
using UnityEngine;
using System;

public class StageInfo {
	public StageAsset stage;
    public StageSkin skin;

    public GameMode mode = GameMode.Basic;
	public string SetName = string.Empty;
	public string analyticsKey = string.Empty;
	public int StageIdx = -1;

	//daily puzzle
	public string dateStr = string.Empty;
    public DateTime dailyPuzzleDateTime = new DateTime();

	StageInfo(){

	}

	public static StageInfo CreateTutorialStageInfo(int idx){
		StageInfo info = new StageInfo();

		// The index is checked against the tutorial count; an out-of-range index gives null.
		if (idx < 0 || idx >= StageManager.Instance.TutorialMax) {
			return null;
		}

		info.mode = GameMode.Tutorial;
		info.stage = StageManager.Instance.GetTutorialStage (idx);
        info.skin = StageManager.Instance.GetTutorialSkin(idx);
        info.SetName = StageManager.TutorialSetName;
		info.analyticsKey = "00tutorial";
		info.StageIdx = idx;
		return info;
	}

	public static StageInfo CreateStageInfo(GameMode mode, StageSet stageSet, int idx){
		if (stageSet == null) {
			return null;
		}

		if (idx < 0 || idx >= stageSet.stages.Count) {
			return null;
		}

		StageAsset stage = stageSet.stages [idx];
        StageSkin skin = StageManager.GetSkin(stageSet, idx);
		// The skin is looked up before this check, but a missing stage still yields null.
		if (stage == null) {
			return null;
		}

		StageInfo info = new StageInfo ();
		info.mode = mode;
		info.stage = stage;
        info.skin = skin;
        info.SetName = stageSet.shownName;
		info.analyticsKey = stageSet.analyticsKey;
		info.StageIdx = idx;
		return info;
	}

	public static StageInfo CreateDailyStageInfo(string dateStr, DateTime dateTime){
		StageInfo info = new StageInfo ();
		info.mode = GameMode.Daily;
		info.stage = StageManager.Instance.GetDailyPuzzleStage (dateStr);
        info.skin = StageManager.Instance.GetDailyPuzzleSkin(dateStr);

        if (info.stage == null) {
			return null;
		}

		info.SetName = StageManager.DailyPuzzleSetName;
        info.analyticsKey = string.Empty;
		info.dateStr = dateStr;
		// StageIdx comes from the stage manager's lookup of the date string, not from a position
		// in a set.
		info.StageIdx = StageManager.Instance.IdxForDailyPuzzle (dateStr);

        info.dailyPuzzleDateTime = dateTime;

		return info;
	}

	public string GetTitleStr(){
		if (mode == GameMode.Tutorial) {
			// Indices are shown one-based, so a StageIdx of 0 reads "Tutorial 1".
			return string.Format ("Tutorial {0}", StageIdx + 1);
		} else if (mode == GameMode.Basic || mode == GameMode.Challenge) {
			StageSet stageSet = StageManager.Instance.GetStageSet (SetName);
			string name = string.Empty;
			if (stageSet != null) {
				name = LanguageManager.Instance.GetText (stageSet.languageKey);
			}

			// For this language the number comes before the set name. An unknown set leaves the
			// name empty, which gives a title such as " 3".
			if (LanguageManager.Instance.Language == Language.AR_XA) {
				return string.Format ("{0} {1}", StageIdx + 1, name);
			}
			return string.Format ("{0} {1}", name, StageIdx + 1);
		} else if (mode == GameMode.Daily) {
			return "Daily Puzzle";
		}
		return string.Empty;
	}
}
