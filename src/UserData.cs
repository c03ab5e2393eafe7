/*
 * Holds the player's saved record in memory and writes all of it through UserDataSaveLoad after
 * each change, while a few side values go straight to their own PlayerPrefs keys. Clears, played
 * stages, ad-opened rows and daily clears are string lists that AddOnce keeps free of duplicates,
 * and challenge results keep the lowest move count per stage. Hint and undo stocks start at 3 and
 * 5. When a use empties a stock, the synchronized time is stamped, and the first refill check made
 * at least the give time later adds one item back and deletes the stamp. MergeData folds another
 * saved record in, taking the union of the lists and the larger counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The player's record. Its saved part is SerializableUserData (UserDataSaveLoad); the state that
// record has no field for (user id, challenge opened, item zero times, daily resets) is kept in
// its own PlayerPrefs keys.
public class UserData
{
    private static UserData instance;
    /// <summary>
    /// The first read, before anything has set the instance, calls UserDataSaveLoad.Load, which
    /// assigns instance through the internal setter; the getter then returns it.
    /// </summary>
    public static UserData Instance
    {
        get
        {
            if (instance == null)
            {
                UserDataSaveLoad.Load();
            }
            return instance;
        }
        internal set { instance = value; }
    }

    /// <summary>
    /// These PlayerPrefs keys sit outside the JSON record, so Save does not write them and
    /// MergeData does not merge them.
    /// </summary>
    private static readonly string UserIdKey = "USER_ID";
    private static readonly string ChallengeOpenedKey = "CHALLENGE_OPENED";
    private static readonly string HintZeroTimeKey = "HINT_ZERO_TIME";
    private static readonly string UndoZeroTimeKey = "UNDO_ZERO_TIME";
    /// <summary>
    /// One flag key per date string: passing "X" gives the key "DAILY_RESET_X".
    /// </summary>
    private static readonly string DailyResetKeyFormat = "DAILY_RESET_{0}";

    private static readonly int StartHintCount = 3;
    private static readonly int StartUndoCount = 5;
    private static readonly int HintGiveCount = 1;
    private static readonly int UndoGiveCount = 1;

    // One free hint (undo) is given this long after the stock ran out.
    public const float HintGiveTimeSec = 600f;
    public const float UndoGiveTimeSec = 300f;

    public static string UserId
    {
        get
        {
            // The id is made once as a GUID in format N (32 hex digits, no hyphens) and stored, so
            // later reads return the same id for as long as the key exists.
            string id = PlayerPrefs.GetString(UserIdKey, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(UserIdKey, id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }

    private SerializableUserData data;
    private RewardBox rewardBox;

    public UserData(SerializableUserData data)
    {
        // A null record means nothing was loaded; the new record starts with 3 hints, 5 undos and
        // the first daily state Not_Shown.
        if (data == null)
        {
            data = new SerializableUserData();
            data.hintCount = StartHintCount;
            data.undoCount = StartUndoCount;
            data.firstDailyState = (int)global::FirstDailyState.Not_Shown;
        }
        this.data = data;
        // FillLists runs on every record, new or loaded, so each list the class reads or adds to
        // is non-null.
        FillLists(data);
    }

    private static void FillLists(SerializableUserData d)
    {
        if (d.basic_clears == null) d.basic_clears = new List<string>();
        if (d.basic_and_challenge_clears == null) d.basic_and_challenge_clears = new List<string>();
        if (d.challenge_moves == null) d.challenge_moves = new List<SerializableUserData.SerializableChallengeMove>();
        if (d.show_stage_ads == null) d.show_stage_ads = new List<string>();
        if (d.daily_puzzle_clears == null) d.daily_puzzle_clears = new List<string>();
        if (d.played_stages == null) d.played_stages = new List<string>();
        if (d.played_stages_basic == null) d.played_stages_basic = new List<string>();
    }

    private void Save()
    {
        UserDataSaveLoad.Save(data);
    }

    /// <summary>
    /// AddOnce returns whether the value was added, which lets callers skip a Save when nothing
    /// changed; each Contains scans the whole list.
    /// </summary>
    private static bool AddOnce(List<string> list, string value)
    {
        if (list.Contains(value))
        {
            return false;
        }
        list.Add(value);
        return true;
    }

    #region Tutorial
    public int TutorialStep { get { return data.tutorialStep; } }

    public void SetTutorialStep(int step)
    {
        data.tutorialStep = step;
        Save();
    }
    #endregion

    #region Clears
    public bool GetBasicClear(string stageName)
    {
        return data.basic_clears.Contains(stageName);
    }

    /// <summary>
    /// A basic clear also goes into the combined list, whose count is TotalClear.
    /// </summary>
    public void ClearBasic(string stageName)
    {
        AddOnce(data.basic_clears, stageName);
        AddOnce(data.basic_and_challenge_clears, stageName);
        Save();
    }

    /// <summary>
    /// List.Find returns the first record with this key, or null if there is none.
    /// </summary>
    private SerializableUserData.SerializableChallengeMove FindChallengeMove(string stageName)
    {
        return data.challenge_moves.Find(m => m.key == stageName);
    }

    public bool GetChallengeClear(string stageName)
    {
        return FindChallengeMove(stageName) != null;
    }

    // The best (lowest) move count of the stage's challenge clears, 0 if never cleared.
    public int GetChallengeMove(string stageName)
    {
        var record = FindChallengeMove(stageName);
        return record != null ? record.move : 0;
    }

    /// <summary>
    /// A first clear adds a record, and a later clear can only lower the move count: with 12
    /// stored, a clear in 9 replaces it and a clear in 15 is ignored.
    /// </summary>
    public void ClearChallenge(string stageName, int moveCount)
    {
        var record = FindChallengeMove(stageName);
        if (record == null)
        {
            data.challenge_moves.Add(new SerializableUserData.SerializableChallengeMove(stageName, moveCount));
        }
        else if (moveCount < record.move)
        {
            record.move = moveCount;
        }
        // The combined list holds the stage once, whether it was cleared in basic mode, in
        // challenge mode or in both.
        AddOnce(data.basic_and_challenge_clears, stageName);
        Save();
    }

    /// <summary>
    /// TotalClear counts each stage cleared in either mode once. ChallengeLevel counts challenge
    /// records, and the methods here add at most one per stage.
    /// </summary>
    public int TotalClear { get { return data.basic_and_challenge_clears.Count; } }
    public int BasicLevel { get { return data.basic_clears.Count; } }
    public int ChallengeLevel { get { return data.challenge_moves.Count; } }
    public int LevelForAnalytics { get { return TotalClear; } }

    // The average challenge stars, rounded down to a half star ("0.0" .. "3.0").
    public string AverageStarTier
    {
        get
        {
            if (data.challenge_moves.Count == 0)
            {
                return "0.0";
            }

            // Each stage's stars come from StageManager.GetStar, given the best move count stored
            // for it.
            int stars = 0;
            for (int i = 0; i < data.challenge_moves.Count; i++)
            {
                stars += StageManager.Instance.GetStar(data.challenge_moves[i].key, data.challenge_moves[i].move);
            }
            double average = (double)stars / data.challenge_moves.Count;
            // Doubling, flooring and halving rounds down to a half star: 7 stars over 3 stages
            // average 2.33, doubled 4.67, floored 4, halved 2.0. InvariantCulture keeps the
            // decimal point as the separator.
            return (Math.Floor(average * 2) / 2).ToString("0.0", CultureInfo.InvariantCulture);
        }
    }

    public bool IsStagePlayedBasic(string stageName)
    {
        return data.played_stages_basic.Contains(stageName);
    }

    /// <summary>
    /// Saves only when the stage is new to the list.
    /// </summary>
    public void PlayStageBasic(string stageName)
    {
        if (AddOnce(data.played_stages_basic, stageName))
        {
            Save();
        }
    }

    public bool IsStagePlayedChallenge(string stageName)
    {
        return data.played_stages.Contains(stageName);
    }

    public void PlayStageChallenge(string stageName)
    {
        if (AddOnce(data.played_stages, stageName))
        {
            Save();
        }
    }

    /// <summary>
    /// Stored as 1 or 0; a missing key reads as false.
    /// </summary>
    public bool ChallengeOpened
    {
        get { return PlayerPrefs.GetInt(ChallengeOpenedKey, 0) == 1; }
        set
        {
            PlayerPrefs.SetInt(ChallengeOpenedKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
    #endregion

    #region Rows opened by an ad
    /// <summary>
    /// Integer division gives every stage of one row the same key: indexes 0 to StageInRow-1 give
    /// the set's name followed by _0, and the next row gives _1.
    /// </summary>
    private static string StageAdKey(StageSet set, int stageIdx)
    {
        return string.Format("{0}_{1}", set.shownName, stageIdx / StageManager.StageInRow);
    }

    public bool IsShowStageAd(StageSet set, int stageIdx)
    {
        return data.show_stage_ads.Contains(StageAdKey(set, stageIdx));
    }

    /// <summary>
    /// Marking one stage marks its whole row, so IsShowStageAd is then true for every stage in that
    /// row.
    /// </summary>
    public void ShowStageAd(StageSet set, int stageIdx)
    {
        AddOnce(data.show_stage_ads, StageAdKey(set, stageIdx));
        Save();
    }
    #endregion

    #region Hint and undo
    public int HintCount { get { return data.hintCount; } }
    public int UndoCount { get { return data.undoCount; } }

    /// <summary>
    /// A stamp exists only from the use that empties a stock until the next add to that stock.
    /// </summary>
    public bool HasHintZeroTime { get { return PlayerPrefs.HasKey(HintZeroTimeKey); } }
    public bool HasUndoZeroTime { get { return PlayerPrefs.HasKey(UndoZeroTimeKey); } }
    public DateTime HintZeroTime { get { return ReadTime(HintZeroTimeKey); } }
    public DateTime UndoZeroTime { get { return ReadTime(UndoZeroTimeKey); } }

    /// <summary>
    /// A missing key gives an empty string, which long.Parse rejects, so these reads need
    /// HasHintZeroTime or HasUndoZeroTime first, as RefillDue checks.
    /// </summary>
    private static DateTime ReadTime(string key)
    {
        return new DateTime(long.Parse(PlayerPrefs.GetString(key), CultureInfo.InvariantCulture));
    }

    // The stock hit zero now: remember when (on the server's clock once it is known).
    private static void MarkZeroTime(string key)
    {
        // Ticks are stored as an invariant-culture string because PlayerPrefs has no setter for a
        // 64-bit integer.
        PlayerPrefs.SetString(key, TimeManager.Instance.SynchronizedTime.Ticks.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.Save();
    }

    private static void ClearZeroTime(string key)
    {
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Any add, even of zero, deletes the zero stamp, which stops the refill countdown for that
    /// stock.
    /// </summary>
    public void AddHintCount(int count)
    {
        data.hintCount += count;
        ClearZeroTime(HintZeroTimeKey);
        Save();
    }

    public void AddUndoCount(int count)
    {
        data.undoCount += count;
        ClearZeroTime(UndoZeroTimeKey);
        Save();
    }

    public void UseHint()
    {
        Use(ref data.hintCount, GameIAPManager.IsHintFree, HintZeroTimeKey);
    }

    public void UseUndo()
    {
        Use(ref data.undoCount, GameIAPManager.IsUndoFree, UndoZeroTimeKey);
    }

    /// <summary>
    /// count is passed by ref to the record's field, so one body serves both stocks. A free item or
    /// an empty stock changes nothing and saves nothing. Otherwise one item is taken, and only the
    /// step from 1 to 0 stamps the time.
    /// </summary>
    private void Use(ref int count, bool free, string zeroTimeKey)
    {
        if (free || count <= 0)
        {
            return;
        }
        count--;
        if (count == 0)
        {
            MarkZeroTime(zeroTimeKey);
        }
        Save();
    }

    public void CheckRefillHint()
    {
        if (RefillDue(data.hintCount, HintZeroTimeKey, HintGiveTimeSec))
        {
            // AddHintCount deletes the stamp, so each emptying gives one refill rather than one
            // per check. Another refill needs Use to empty the stock again.
            AddHintCount(HintGiveCount);
        }
    }

    public void CheckRefillUndo()
    {
        if (RefillDue(data.undoCount, UndoZeroTimeKey, UndoGiveTimeSec))
        {
            AddUndoCount(UndoGiveCount);
        }
    }

    /// <summary>
    /// A refill is due only while the stock is still zero and stamped, once the synchronized clock
    /// reaches stamp plus give time. With a stamp at T, a hint check refills at T+600 s or later,
    /// and an undo check at T+300 s or later.
    /// </summary>
    private static bool RefillDue(int count, string zeroTimeKey, float giveTimeSec)
    {
        return count == 0 && PlayerPrefs.HasKey(zeroTimeKey)
            && TimeManager.Instance.SynchronizedTime >= ReadTime(zeroTimeKey).AddSeconds(giveTimeSec);
    }

    // The server time is known: check the refills against it.
    public void TimeSync()
    {
        CheckRefillHint();
        CheckRefillUndo();
    }
    #endregion

    #region Daily puzzle
    /// <summary>
    /// Clearing the same date string twice counts it once.
    /// </summary>
    public void ClearDailyPuzzle(string dateStr)
    {
        AddOnce(data.daily_puzzle_clears, dateStr);
        Save();
    }

    public int DailyPuzzleClearCount { get { return data.daily_puzzle_clears.Count; } }

    /// <summary>
    /// The flag reads true from GetDailyReset until UseDailyReset deletes the key for that date.
    /// </summary>
    public bool IsDailyReset(string dateStr)
    {
        return PlayerPrefs.GetInt(string.Format(DailyResetKeyFormat, dateStr), 0) == 1;
    }

    public void GetDailyReset(string dateStr)
    {
        PlayerPrefs.SetInt(string.Format(DailyResetKeyFormat, dateStr), 1);
        PlayerPrefs.Save();
    }

    public void UseDailyReset(string dateStr)
    {
        PlayerPrefs.DeleteKey(string.Format(DailyResetKeyFormat, dateStr));
        PlayerPrefs.Save();
    }

    public FirstDailyState FirstDailyState { get { return (FirstDailyState)data.firstDailyState; } }

    public void SetDailyFirstState(FirstDailyState state)
    {
        data.firstDailyState = (int)state;
        Save();
        AnalyticsManager.Instance.SetFirstDailyState(state);
    }
    #endregion

    /// <summary>
    /// Made on first use and kept outside the saved record.
    /// </summary>
    public RewardBox RewardBox
    {
        get
        {
            if (rewardBox == null)
            {
                rewardBox = new RewardBox();
            }
            return rewardBox;
        }
    }

    // Folds a saved game (the same JSON) into this record: the union of the lists, the better of
    // each figure.
    public void MergeData(string json)
    {
        // An empty string, or JSON that parses to null, leaves the record unchanged and unsaved.
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        SerializableUserData other = JsonUtility.FromJson<SerializableUserData>(json);
        if (other == null)
        {
            return;
        }
        // The incoming record's lists are filled first, so the merges below never read a null
        // list.
        FillLists(other);

        // Each count takes the larger side: 2 hints here and 4 in the other record give 4.
        // firstDailyState likewise keeps the higher number.
        data.hintCount = Math.Max(data.hintCount, other.hintCount);
        data.undoCount = Math.Max(data.undoCount, other.undoCount);
        data.retryCount = Math.Max(data.retryCount, other.retryCount);
        data.tutorialStep = Math.Max(data.tutorialStep, other.tutorialStep);
        data.firstDailyState = Math.Max(data.firstDailyState, other.firstDailyState);

        MergeList(data.basic_clears, other.basic_clears);
        MergeList(data.basic_and_challenge_clears, other.basic_and_challenge_clears);
        MergeList(data.show_stage_ads, other.show_stage_ads);
        MergeList(data.daily_puzzle_clears, other.daily_puzzle_clears);
        MergeList(data.played_stages, other.played_stages);
        MergeList(data.played_stages_basic, other.played_stages_basic);

        // Challenge moves merge the way ClearChallenge does: an unknown stage gets a new record,
        // and a known stage keeps the lower move count.
        for (int i = 0; i < other.challenge_moves.Count; i++)
        {
            var move = other.challenge_moves[i];
            var record = FindChallengeMove(move.key);
            if (record == null)
            {
                data.challenge_moves.Add(new SerializableUserData.SerializableChallengeMove(move.key, move.move));
            }
            else if (move.move < record.move)
            {
                record.move = move.move;
            }
        }

        // A single Save covers the whole merge.
        Save();
    }

    private static void MergeList(List<string> to, List<string> from)
    {
        for (int i = 0; i < from.Count; i++)
        {
            AddOnce(to, from[i]);
        }
    }
}
