/*
 * Reports achievement progress to the platform's Social service; a failed report is only logged,
 * never retried.
 */
using UnityEngine;

public static class GameAchievementManager
{
    // percent: 0..100
    public static void SendAchievement(string achievementId, float percent)
    {
        Social.ReportProgress(achievementId, percent, (bool success) =>
        {
            if (!success)
            {
                Debug.Log("Achievement report failed : " + achievementId);
            }
        });
    }
}
