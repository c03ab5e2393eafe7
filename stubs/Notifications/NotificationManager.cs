// Stand-in for the Simple Android Notifications plugin (Assets.SimpleAndroidNotifications), written
// from how the game calls it: Send keeps and prints each notification, CancelAll clears them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Bell }

    public class ScheduledNotification
    {
        public TimeSpan Delay;
        public string Title;
    }

    public static class NotificationManager
    {
        public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        public static int Send(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            Scheduled.Add(new ScheduledNotification { Delay = delay, Title = title });
            Debug.Log("[notification] in " + delay + ": " + title + " / " + message);
            return Scheduled.Count;
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
            Debug.Log("[notification] all cancelled");
        }
    }
}
