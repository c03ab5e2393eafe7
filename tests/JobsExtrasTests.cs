/*
 * Runs each job end to end through the host. Every test first sets up a player with StartWith or
 * StartAfterTutorial. It then taps, drags and waits, and checks both the printed output and the
 * game's static objects: UserData, PlayerPrefs, MainUI and NotificationManager. A test that
 * restarts calls HostRunner.Stop before HostRunner.Start or StartWith, so the record saved in the
 * same player folder carries over to the next run. The two checks on another culture wrap their
 * steps in InCulture, so the process culture is put back even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

// The jobs around play (J23-J26, J28, J32): sharing a GIF, the rate-us popup, the gift box, the
// options, local notifications and analytics, from the player's side through the host.
public class JobsExtrasTests : HostFixture
{
    [Fact]
    public void J23_ADailyClearSavesItsGifWhichTheResultAndTheDailyScreenShare()
    {
        // With as many clears as the daily's open cut, the daily is already unlocked, so
        // OpenAndPlayDaily reaches its board straight away.
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        // Read before the drags, because both the GIF file name and the shared text are keyed by
        // this date.
        string date = Game.StageInfo.dateStr;
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        // The GIF is written to a gif subfolder of this test's player folder, named DAILY_ plus
        // the yyyyMMdd date.
        string gif = Path.Combine(folder, "gif", "DAILY_" + date + ".gif");
        Assert.True(File.Exists(gif));

        // The expected line uses the game's own score-to-text formatting, so the check holds
        // however long the drags took.
        string shared = "[gif] share DAILY_" + date + ".gif: "
            + string.Format(Text("DAILY_SHARE_COMMENT"), DailyPuzzleManager.ScoreToTimeStrSimple(DailyPuzzleManager.Score));
        Assert.Contains(shared, Run("tap dailyResultUI/ShareButton"));
        // The achievement line is printed only after a wait that follows the share; 5.5 seconds is
        // the time allowed for it here.
        Assert.Contains(PlatformDependent.ACHIEVEMENT_DAILY_SHARE, Run("wait 5.5"));

        // The daily screen shares the same saved file with the same text as the result screen.
        Tap("dailyResultUI/CheckButton");
        Assert.True(MainUI.Instance.DailyPuzzleUI.IsShow);
        Assert.Contains(shared, Run("tap DailyPuzzleUI/DailyShareButton"));
    }

    [Fact]
    public void J24_TheRateUsPopupShowsAtItsClearCountsUntilRatedOrDeclined()
    {
        // The 9th clear, by drags; the popup comes with the next stage, which starts at once.
        StartWith(AfterTutorial, 8);
        // The popup line is built from the localized texts, so the check follows the current
        // language.
        string popup = "[popup] " + Text("REVIEW_POPUP_TITLE") + ": " + Text("REVIEW_POPUP_BODY");
        // A click on the board starts stage play; with 8 clears the popup must not come yet.
        Assert.DoesNotContain("[popup]", ClickBoard());
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        // Nine counts the eight clears written by StartWith plus the one just played.
        Assert.Equal(9, UserData.Instance.TotalClear);
        string first = Tap("resultUI/NextButton");
        // The next stage starts at once: Basic mode, index 1 of the first theme.
        Assert.Equal((GameMode.Basic, 1), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
        Assert.Contains(popup, first);
        Assert.Contains("screen=/review_top", first);
        // The button is tapped by its localized text, and the answer is reported as review_later.
        Assert.Contains("review_later", Run("tap " + Text("REVIEW_POPUP_LATER")));

        // The next start at the same count: no second popup.
        HostRunner.Stop();
        HostRunner.Start(folder);
        // The same record at the same count: starting a stage prints the play event but no popup.
        string again = ClickBoard();
        Assert.Contains("stage_play_basic", again);
        Assert.DoesNotContain("[popup]", again);

        // Asked later, it comes again at 18 clears; rated, never after.
        HostRunner.Stop();
        // StartWith reuses the same folder, so the earlier answer of later is still in the record
        // when the count moves on.
        StartWith(AfterTutorial, 17);
        Assert.Contains(popup, ClickBoard());
        // Rating prints the market link that opens.
        Assert.Contains("[popup] rate: opens market://", Run("tap " + Text("REVIEW_POPUP_OK")));
        HostRunner.Stop();
        StartWith(AfterTutorial, 35);
        // The count is checked first, so the missing popup below is tied to a count well past the
        // earlier ones.
        Assert.Equal(36, UserData.Instance.TotalClear);
        Assert.DoesNotContain("[popup]", ClickBoard());
    }

    [Fact]
    public void J25_TheGiftBoxGivesHintsOrUndosMoreAfterAnAdThenWaitsSixHours()
    {
        StartAfterTutorial();
        // Hints and undos are added together because the box may give either kind.
        int items = UserData.Instance.HintCount + UserData.Instance.UndoCount;
        Assert.Contains("PresentButton/TimeText: " + Text("PRESENT_BUTTON_GET"), Screen());
        Run("tap PresentButtonUI.OnButtonClicked");
        Assert.Contains("GiftUI/BoxDescText: " + Text("PRESENT_POPUP_DESC"), Screen());
        Tap("GiftUI.OnClickedBoxButton");
        int opened = UserData.Instance.HintCount + UserData.Instance.UndoCount;
        // Only the total gain is checked, between 2 and 20; the split between the two kinds is
        // not.
        Assert.InRange(opened - items, 2, 20);
        // Opening the box stores its time under REWARD_OPEN_TIME; the countdown and the later
        // restart read it back.
        Assert.True(PlayerPrefs.HasKey("REWARD_OPEN_TIME"));

        // More after an ad, then the box waits its period.
        Assert.Contains("[ad] rewarded video shown", Run("tap GiftUI/RewardAdButton"));
        Run("wait 2");
        Assert.InRange(UserData.Instance.HintCount + UserData.Instance.UndoCount - opened, 2, 20);
        Tap("GiftUI/RewardOKButton", 1);
        // Just after opening, the wait shows as 5:5x, a little under six hours.
        Assert.Contains("PresentButton/TimeText: 5:5", Screen());
        Run("tap PresentButtonUI.OnButtonClicked");
        int before = UserData.Instance.HintCount;
        Tap("GiftUI.OnClickedBoxButton", 1);
        Assert.False(MainUI.Instance.GiftUI.IsShow);
        // A tap while the box is waiting closes the popup and gives no hint.
        Assert.Equal(before, UserData.Instance.HintCount);

        // Six hours on (by the device clock), the box is full again.
        HostRunner.Stop();
        // Six hours and one second back, written in the invariant yyyy/MM/dd-HH:mm:ss layout, so
        // the stored time is just past the wait.
        string sixHoursAgo = DateTime.Now.AddHours(-6).AddSeconds(-1).ToString("yyyy/MM/dd-HH:mm:ss", CultureInfo.InvariantCulture);
        // StartWith writes this pref before the start, so the box reads as full again.
        StartWith(AfterTutorial, prefs: new Dictionary<string, string> { { "REWARD_OPEN_TIME", sixHoursAgo } });
        Assert.Contains("PresentButton/TimeText: " + Text("PRESENT_BUTTON_GET"), Screen());

        // On a device that writes its dates another way, the box opened there is read back at the next start.
        InCulture("ar-SA", () =>
        {
            Run("tap PresentButtonUI.OnButtonClicked");
            Tap("GiftUI.OnClickedBoxButton");
            HostRunner.Stop();
            // Under ar-SA the box's time is saved the way that culture writes dates, and the
            // restart must read it back with no error line.
            Assert.DoesNotContain("[error]", HostRunner.Start(folder) + Run("wait 1"));
            // 5:59:5x shows that the wait is counted from the time just saved, not from a misread
            // date.
            Assert.Contains("PresentButton/TimeText: 5:59:5", Screen());
        });
    }

    [Fact]
    public void J26_TheLanguageOfTheOptionsChangesTheTexts()
    {
        StartAfterTutorial();
        Tap("OptionButton");
        Tap("OptionUI.OnClickedLanguageButton");
        Assert.True(MainUI.Instance.LanguageUI.IsShow);
        Tap("LanguageUI/KO");

        // The choice is saved in PlayerPrefs under SELECTED_LANGUAGE.
        Assert.Equal("KO", PlayerPrefs.GetString("SELECTED_LANGUAGE"));
        Assert.True(MainUI.Instance.OptionUI.IsShow);
        Tap("TitleUI/backButton");
        // The expected text is taken directly from the KO table, so it does not depend on the
        // language currently in use.
        string get = "PresentButton/TimeText: " + LanguageManager.Instance.GetText(Language.KO, "PRESENT_BUTTON_GET");
        string screen = Screen();
        Assert.Contains(get, screen);
        // The title follows the stage's own title string, and the English theme name must no
        // longer show.
        Assert.Contains("titleText: " + Game.StageInfo.GetTitleStr(), screen);
        Assert.DoesNotContain("THE EARTH", screen);

        // The next start keeps the language.
        HostRunner.Stop();
        HostRunner.Start(folder);
        // After the restart the language is still KO, read back from the saved choice.
        Assert.Equal(Language.KO, LanguageManager.Instance.Language);
        Assert.Contains(get, Screen());

        // Arabic, the one language GetText shapes line by line.
        Tap("OptionButton");
        Tap("OptionUI.OnClickedLanguageButton");
        Tap("LanguageUI/AR_XA");
        Tap("TitleUI/backButton");
        // The expected Arabic text comes from GetText itself, so it matches the text after GetText
        // has shaped it.
        string arabic = LanguageManager.Instance.GetText(Language.AR_XA, "PRESENT_BUTTON_GET");
        Assert.NotEmpty(arabic);
        Assert.Contains("PresentButton/TimeText: " + arabic, Screen());
    }

    [Fact]
    public void J28_NotificationsAreScheduledAndCancelledWhenSwitchedOff()
    {
        // The start's own output carries the print of the notification that was scheduled.
        string start = StartAfterTutorial();
        // A "come back" reminder in about five days (moved into the day's 10:00-22:00 window).
        Assert.Contains("[notification] in ", start);
        // Exactly one notification, the return reminder, is scheduled right after the start.
        ScheduledNotification back = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal(Text("PUSH_RETURN_TITLE"), back.Title);
        Assert.InRange(back.Delay.TotalDays, 4, 6);

        // The gift box: a reminder when it is full again.
        Run("tap PresentButtonUI.OnButtonClicked");
        Run("tap GiftUI.OnClickedBoxButton");
        // The gift reminder's delay must be over 5.9 hours, just under the box's six-hour wait.
        Assert.Contains(NotificationManager.Scheduled, n => n.Title == Text("PUSH_GIFT_TITLE") && n.Delay > TimeSpan.FromHours(5.9));
        Tap("GiftUI/RewardOKButton", 1);

        Tap("OptionButton");
        // Switching notifications off stores PUSH_ON as 0 and leaves no notification scheduled.
        Run("tap NotificationToggle");
        Assert.Equal(0, PlayerPrefs.GetInt("PUSH_ON", 1));
        Assert.Empty(NotificationManager.Scheduled);
        Run("tap NotificationToggle");
        // Switching them back on schedules two again: the return reminder and the gift reminder.
        Assert.Equal(2, NotificationManager.Scheduled.Count);
    }

    [Fact]
    public void J32_AnalyticsEventsArePrintedToEachService()
    {
        // With no arguments StartWith gives a fresh player at tutorial step 0, so the start
        // reports the loading screen.
        string start = StartWith();
        Assert.Contains("[analytics] google screen screen=/loading", start);

        // One click starts the first tutorial stage, and each analytics service prints its own
        // line for it.
        string play = ClickBoard();
        Assert.Contains("[analytics] toast STAGE_START STAGE_START_TUTORIAL", play);
        Assert.Contains("[analytics] design tutorial:stage_001:start", play);
        Assert.Contains("[analytics] google event category=stage action=play", play);
        Assert.Contains("[analytics] firebase tutorial1_start", play);
    }
}
