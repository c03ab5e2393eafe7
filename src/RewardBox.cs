/*
 * Tracks a timed reward box and draws a weighted reward set. The constructor restores the last
 * open time from PlayerPrefs and builds the weighted table. OpenReward checks the waiting time,
 * then stamps and saves a new open time. PickReward then draws one set from the table. The
 * constructor, RemainRewardTime and OpenReward share the open time and its saved string, so they
 * must keep the same pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class RewardUnit
{
    public RewardType type;
    public int count;

    public RewardUnit(RewardType type, int count)
    {
        this.type = type;
        this.count = count;
    }

    public override string ToString()
    {
        return string.Format("[{0}] x {1}", type, count);
    }
}

/// <summary>
/// A group of rewards granted together, with an integer weight that counts relative to the sum of
/// all weights in the table.
/// </summary>
public class RewardSetChance
{
    public List<RewardUnit> rewards;
    public int chance;

    public RewardSetChance(int chance, params RewardUnit[] reward)
    {
        this.chance = chance;
        rewards = new List<RewardUnit>();
        for (int i = 0; i < reward.Length; i++)
        {
            rewards.Add(reward[i]);
        }
    }
}

public class RewardBox
{
    private static readonly string RewardOpenTimeKey = "REWARD_OPEN_TIME";
    /// <summary>
    /// Uses seconds precision and the invariant culture, so a restored open time is cut to whole
    /// seconds and parses the same under any device locale.
    /// </summary>
    private static readonly string DateTimePattern = "yyyy/MM/dd-HH:mm:ss";

    public DateTime RewardOpenTime { get; private set; }
    public bool HasRewardOpenTime { get; private set; }

    /// <summary>
    /// Open time plus period minus now; e.g. opened at 10:00 with a 4h period, at 12:30 this gives
    /// 1h30. Zero or less means the box can open.
    /// </summary>
    public TimeSpan RemainRewardTime
    {
        get
        {
            if (HasRewardOpenTime)
            {
                DateTime current = System.DateTime.Now;
                return RewardOpenTime - current + RewardPeriod;
            }

            // One negative tick, so OpenReward treats a box that was never opened as ready.
            return new TimeSpan(-1);
        }
    }

    public static TimeSpan RewardPeriod
    {
        get { return new TimeSpan(RushHourHelper.RewardPeriodHour, RushHourHelper.RewardPeriodMinute, 0); }
    }

    private int rewardChanceSum;
    private List<RewardSetChance> RewardChances = new List<RewardSetChance>();

    public RewardBox()
    {
        string openTimeStr = PlayerPrefs.GetString(RewardOpenTimeKey);
        if (string.IsNullOrEmpty(openTimeStr))
        {
            HasRewardOpenTime = false;
        }
        else
        {
            HasRewardOpenTime = true;
            // ParseExact throws FormatException if the saved string does not match the pattern
            // exactly.
            RewardOpenTime = DateTime.ParseExact(openTimeStr, DateTimePattern, System.Globalization.CultureInfo.InvariantCulture);
        }

        InitRewards();
    }

    private void InitRewards()
    {
        RewardChances.Add(new RewardSetChance(2, new RewardUnit[] { new RewardUnit(RewardType.HINT, 10), new RewardUnit(RewardType.UNDO, 10) }));
        RewardChances.Add(new RewardSetChance(3, new RewardUnit[] { new RewardUnit(RewardType.HINT, 5), new RewardUnit(RewardType.UNDO, 5) }));
        RewardChances.Add(new RewardSetChance(5, new RewardUnit[] { new RewardUnit(RewardType.HINT, 3), new RewardUnit(RewardType.UNDO, 3) }));
        RewardChances.Add(new RewardSetChance(10, new RewardUnit[] { new RewardUnit(RewardType.HINT, 2), new RewardUnit(RewardType.UNDO, 2) }));
        RewardChances.Add(new RewardSetChance(5, new RewardUnit[] { new RewardUnit(RewardType.HINT, 10)}));
        RewardChances.Add(new RewardSetChance(10, new RewardUnit[] { new RewardUnit(RewardType.HINT, 5)}));
        RewardChances.Add(new RewardSetChance(15, new RewardUnit[] { new RewardUnit(RewardType.HINT, 3)}));
        RewardChances.Add(new RewardSetChance(10, new RewardUnit[] { new RewardUnit(RewardType.HINT, 2)}));
        RewardChances.Add(new RewardSetChance(5, new RewardUnit[] { new RewardUnit(RewardType.UNDO, 10)}));
        RewardChances.Add(new RewardSetChance(10, new RewardUnit[] { new RewardUnit(RewardType.UNDO, 5)}));
        RewardChances.Add(new RewardSetChance(15, new RewardUnit[] { new RewardUnit(RewardType.UNDO, 3)}));
        RewardChances.Add(new RewardSetChance(10, new RewardUnit[] { new RewardUnit(RewardType.UNDO, 2)}));


        // The weights above sum to 100, and this total is the exclusive upper bound of
        // PickReward's roll.
        rewardChanceSum = 0;

        for (int i = 0; i < RewardChances.Count; i++)
        {
            rewardChanceSum += RewardChances[i].chance;
        }
    }

    /// <summary>
    /// Returns false and changes nothing while time remains. A true result grants nothing, so
    /// callers call PickReward separately.
    /// </summary>
    public bool OpenReward()
    {
        DateTime current = DateTime.Now;
        
        if (RemainRewardTime <= new TimeSpan(0))
        {
            RewardOpenTime = current;
            HasRewardOpenTime = true;

            string openTimeStr = current.ToString(DateTimePattern, CultureInfo.InvariantCulture);

            // Saving here lets the constructor restore the waiting time after a restart.
            PlayerPrefs.SetString(RewardOpenTimeKey, openTimeStr);

            LocalPushManager.OpenBox();
            return true;
        }

        return false;
    }

    public RewardSetChance PickReward()
    {
        // Integer Random.Range excludes the max, so the roll runs from 0 to rewardChanceSum - 1.
        int roll = UnityEngine.Random.Range(0, rewardChanceSum);

        int i = 0;
        int ac = 0;

        // Walks a running total of weights; e.g. roll 4 passes the first set (total 2) and stops
        // at the second (total 5), giving 5 hints and 5 undos.
        for (i = 0; i < RewardChances.Count; i++)
        {
            ac += RewardChances[i].chance;
            if (roll < ac)
            {
                return RewardChances[i];
            }
        }

        // Reached only when no running total exceeds the roll.
        return RewardChances[RewardChances.Count - 1];
    }
}
