/*
 * Schedules three kinds of local notification (return, daily and gift) by storing each fire time
 * in PlayerPrefs as an invariant-culture string and then rebuilding the whole set. StartGame,
 * PlayDailyFirst and OpenBox each compute a time, move it into an allowed hour window, save it and
 * call UpdateNotification. UpdateNotification cancels everything, stops if push is off, registers
 * each stored time still in the future with localized title and body, and clears stored times that
 * have passed. Setting IsPushOn triggers the same rebuild.
 */
using Assets.SimpleAndroidNotifications;
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public class LocalPushManager
{
    /// <summary>
    /// Allowed hours run from 10:00 up to but not including 22:00 local time; computed times
    /// outside that range are moved.
    /// </summary>
    static readonly int pushOKTimeMin = 10;
    static readonly int pushOKTimeMax = 22;

    /// <summary>
    /// 12:30 is the replacement time for return and daily pushes; gift pushes use pushOKTimeMin,
    /// 10:00, instead.
    /// </summary>
    static readonly int defaultPushHour = 12;
    static readonly int defaultPushMinute = 30;

    static readonly string DailyTitleKey = "PUSH_DAILY_TITLE";
    static readonly string DailyBodyKey = "PUSH_DAILY_BODY";
    static readonly string GiftTitleKey = "PUSH_GIFT_TITLE";
    static readonly string GiftBodyKey = "PUSH_GIFT_BODY";
    static readonly string ReturnTitleKey = "PUSH_RETURN_TITLE";
    static readonly string ReturnBodyKey = "PUSH_RETURN_BODY";

    /// <summary>
    /// Both the Set*PushTime writers and ParseExact in UpdateNotification use this pattern with the
    /// invariant culture, so changing one side alone breaks parsing of stored values.
    /// </summary>
    static readonly string DateTimePattern = "yyyy/MM/dd-HH:mm:ss";

    static readonly string DailyPushTimeKey = "DAILY_PUSH_TIME";
    static readonly string GiftPushTimeKey = "GIFT_PUSH_TIME";
    static readonly string ReturnPushTimeKey = "RETURN_PUSH_TIME";

    static readonly string PUSH_ON_KEY = "PUSH_ON";

    static void SetDailyPushTime(DateTime time)
    {
        string push_str = time.ToString(DateTimePattern, CultureInfo.InvariantCulture);
        PlayerPrefs.SetString(DailyPushTimeKey, push_str);
    }
    static void SetGiftPushTime(DateTime time)
    {
        string push_str = time.ToString(DateTimePattern, CultureInfo.InvariantCulture);
        PlayerPrefs.SetString(GiftPushTimeKey, push_str);
    }
    static void SetReturnPushTime(DateTime time)
    {
        string push_str = time.ToString(DateTimePattern, CultureInfo.InvariantCulture);
        PlayerPrefs.SetString(ReturnPushTimeKey, push_str);
    }

    public static bool IsPushOn
    {
        // Defaults to on when the key was never written.
        get { return PlayerPrefs.GetInt(PUSH_ON_KEY, 1) > 0; }
        set {
            PlayerPrefs.SetInt(PUSH_ON_KEY, value ? 1 : 0);
            // The change applies at once: turning push off cancels all notifications, and turning
            // it on re-registers stored times that are still in the future.
            UpdateNotification();
        }
    }

    public static void StartGame()
    {
        DateTime time_now = DateTime.Now;
        // Example: started at 08:00, the time five days later is before 10:00, so it becomes 12:30
        // that day; started at 23:00, it becomes 12:30 of the following day, six days ahead.
        DateTime push_time = time_now + TimeSpan.FromDays(5);

        if (push_time.Hour < pushOKTimeMin)
        {
            push_time = new DateTime(push_time.Year, push_time.Month, push_time.Day, defaultPushHour, defaultPushMinute, 0);
        }
        else if (push_time.Hour >= pushOKTimeMax)
        {
            push_time = new DateTime(push_time.Year, push_time.Month, push_time.Day, defaultPushHour, defaultPushMinute, 0) + TimeSpan.FromDays(1);
        }

        SetReturnPushTime(push_time);
        UpdateNotification();
    }

    public static void PlayDailyFirst()
    {
        DateTime time_now = DateTime.Now;
        DateTime daily_reset_time = time_now + TimeSpan.FromDays(1);

        DateTime push_time = daily_reset_time;
        // Early and late times are both moved to 12:30 of the same day; started at 23:00, tomorrow
        // 23:00 becomes tomorrow 12:30, about 13.5 hours from now.
        if (daily_reset_time.Hour < pushOKTimeMin || daily_reset_time.Hour >= pushOKTimeMax)
        {
            push_time = new DateTime(daily_reset_time.Year, daily_reset_time.Month, daily_reset_time.Day, defaultPushHour, defaultPushMinute, 0);
        }

        SetDailyPushTime(push_time);
        UpdateNotification();
    }

    public static void OpenBox()
    {
        DateTime time_now = DateTime.Now;
        // The next box time is now plus the reward period from RushHourHelper; at 07:00 it moves
        // to 10:00 that day, and at 22:30 it moves to 10:00 the next day.
        DateTime next_open_time = time_now + new TimeSpan(RushHourHelper.RewardPeriodHour, RushHourHelper.RewardPeriodMinute, 0);

        DateTime push_time = next_open_time;
        if (next_open_time.Hour < pushOKTimeMin)
        {
            push_time = new DateTime(next_open_time.Year, next_open_time.Month, next_open_time.Day, pushOKTimeMin, 0, 0);
        }
        else if (next_open_time.Hour >= pushOKTimeMax)
        {
            push_time = new DateTime(next_open_time.Year, next_open_time.Month, next_open_time.Day, pushOKTimeMin, 0, 0) + TimeSpan.FromDays(1);
        }

        SetGiftPushTime(push_time);
        UpdateNotification();
    }

    static void UpdateNotification()
    {
        // Every call cancels all pending notifications and rebuilds from the stored times, so
        // repeated calls do not stack duplicate notifications.
        PlatformDependent.CancelAllNotification();

        if (!IsPushOn)
            return;

        DateTime time_now = DateTime.Now;
        string return_time_str = PlayerPrefs.GetString(ReturnPushTimeKey, string.Empty);
        if (!string.IsNullOrEmpty(return_time_str))
        {
            DateTime return_time = DateTime.ParseExact(return_time_str, DateTimePattern, CultureInfo.InvariantCulture);
            // The delay is whole seconds truncated to int; title and body use the language that is
            // current when the notification is scheduled.
            if (return_time > time_now)
            {
                PlatformDependent.RegisterLocalNotification(
                    LanguageManager.Instance.GetText(ReturnTitleKey),
                    LanguageManager.Instance.GetText(ReturnBodyKey),
                    (int)(return_time - time_now).TotalSeconds);
            }
            else
            {
                // Stored times that have already passed are cleared so later rebuilds skip them.
                PlayerPrefs.SetString(ReturnPushTimeKey, string.Empty);
            }
        }

        string daily_time_str = PlayerPrefs.GetString(DailyPushTimeKey, string.Empty);
        if (!string.IsNullOrEmpty(daily_time_str))
        {
            DateTime daily_time = DateTime.ParseExact(daily_time_str, DateTimePattern, CultureInfo.InvariantCulture);
            if (daily_time > time_now)
            {
                PlatformDependent.RegisterLocalNotification(
                    LanguageManager.Instance.GetText(DailyTitleKey),
                    LanguageManager.Instance.GetText(DailyBodyKey),
                    (int)(daily_time - time_now).TotalSeconds);
            }
            else
            {
                PlayerPrefs.SetString(DailyPushTimeKey, string.Empty);
            }
        }

        string gift_time_str = PlayerPrefs.GetString(GiftPushTimeKey, string.Empty);
        if (!string.IsNullOrEmpty(gift_time_str))
        {
            DateTime gift_time = DateTime.ParseExact(gift_time_str, DateTimePattern, CultureInfo.InvariantCulture);
            if (gift_time > time_now)
            {
                PlatformDependent.RegisterLocalNotification(
                    LanguageManager.Instance.GetText(GiftTitleKey),
                    LanguageManager.Instance.GetText(GiftBodyKey),
                    (int)(gift_time - time_now).TotalSeconds);
            }
            else
            {
                PlayerPrefs.SetString(GiftPushTimeKey, string.Empty);
            }
        }
    }
}
