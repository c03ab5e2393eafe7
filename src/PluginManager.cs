/*
 * Starts the game's platform services once and wraps Google Play Games, notification and iCloud
 * popup calls. PluginManager.Init uses a static flag, then initializes the time, daily puzzle,
 * platform and IAP managers and begins login. PlatformDependent keeps leaderboard and achievement
 * ID strings; after a successful login it opens the saved game named by
 * UserDataSaveLoad.UserDataKey, decodes its bytes as UTF-8 and passes them to UserData.MergeData.
 * Save follows the same open-then-write path only while the local user is authenticated.
 */
using Assets.SimpleAndroidNotifications;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class PluginManager
{
    /// <summary>
    /// Set to true before any initializer runs, so later calls return at once even if an earlier
    /// initializer threw.
    /// </summary>
    public static bool isInit = false;

    public static void Init()
    {
        if (isInit)
            return;

        isInit = true;
        // Order of startup: time, daily puzzle, platform services, login, then in-app purchases.
        TimeManager.Instance.Init();
        DailyPuzzleManager.Init();
        PlatformDependent.Init();
        PlatformDependent.Login();
        GameIAPManager.Init();
    }
}

public class PlatformDependent
{
    // Android
    // leader board
    public static string BASIC_CLEAR_BOARD = "YOUR_LEADERBOARD_ID_BASIC_CLEAR";
    /// <summary>
    /// Leaderboard identifiers of the kind passed as the board argument of SendLeaderBoard.
    /// </summary>
    public static string CHALLENGE_STAR_BOARD = "YOUR_LEADERBOARD_ID_CHALLENGE_STAR";

    // achievement - game
    public static string ACHIEVEMENT_TUTORIAL_CLEAR = "YOUR_ACHIEVEMENT_ID_TUTORIAL_CLEAR";
    /// <summary>
    /// One clear achievement per stage; the matching *_PERFECT entries below follow the same stage
    /// order.
    /// </summary>
    public static string ACHIEVEMENT_THE_EARTH_CLEAR = "YOUR_ACHIEVEMENT_ID_THE_EARTH_CLEAR";
    public static string ACHIEVEMENT_MARS_CLEAR = "YOUR_ACHIEVEMENT_ID_MARS_CLEAR";
    public static string ACHIEVEMENT_SATURN_CLEAR = "YOUR_ACHIEVEMENT_ID_SATURN_CLEAR";
    public static string ACHIEVEMENT_MERCURY_CLEAR = "YOUR_ACHIEVEMENT_ID_MERCURY_CLEAR";
    public static string ACHIEVEMENT_PLUTO_CLEAR = "YOUR_ACHIEVEMENT_ID_PLUTO_CLEAR";
    public static string ACHIEVEMENT_LUNAR_CLEAR = "YOUR_ACHIEVEMENT_ID_LUNAR_CLEAR";
    public static string ACHIEVEMENT_SOLAR_CLEAR = "YOUR_ACHIEVEMENT_ID_SOLAR_CLEAR";
    public static string ACHIEVEMENT_ORION_CLEAR = "YOUR_ACHIEVEMENT_ID_ORION_CLEAR";
    public static string ACHIEVEMENT_CASSIOPEIA_CLEAR = "YOUR_ACHIEVEMENT_ID_CASSIOPEIA_CLEAR";
    public static string ACHIEVEMENT_NEBULA_CLEAR = "YOUR_ACHIEVEMENT_ID_NEBULA_CLEAR";
    public static string ACHIEVEMENT_ANDROMEDA_CLEAR = "YOUR_ACHIEVEMENT_ID_ANDROMEDA_CLEAR";
    public static string ACHIEVEMENT_BLACK_HOLE_CLEAR = "YOUR_ACHIEVEMENT_ID_BLACK_HOLE_CLEAR";
    public static string ACHIEVEMENT_BIG_BANG_CLEAR = "YOUR_ACHIEVEMENT_ID_BIG_BANG_CLEAR";
    public static string ACHIEVEMENT_SUPERNOVA_CLEAR = "YOUR_ACHIEVEMENT_ID_SUPERNOVA_CLEAR";

    public static string ACHIEVEMENT_THE_EARTH_PERFECT = "YOUR_ACHIEVEMENT_ID_THE_EARTH_PERFECT";
    public static string ACHIEVEMENT_MARS_PERFECT = "YOUR_ACHIEVEMENT_ID_MARS_PERFECT";
    public static string ACHIEVEMENT_SATURN_PERFECT = "YOUR_ACHIEVEMENT_ID_SATURN_PERFECT";
    public static string ACHIEVEMENT_MERCURY_PERFECT = "YOUR_ACHIEVEMENT_ID_MERCURY_PERFECT";
    public static string ACHIEVEMENT_PLUTO_PERFECT = "YOUR_ACHIEVEMENT_ID_PLUTO_PERFECT";
    public static string ACHIEVEMENT_LUNAR_PERFECT = "YOUR_ACHIEVEMENT_ID_LUNAR_PERFECT";
    public static string ACHIEVEMENT_SOLAR_PERFECT = "YOUR_ACHIEVEMENT_ID_SOLAR_PERFECT";
    public static string ACHIEVEMENT_ORION_PERFECT = "YOUR_ACHIEVEMENT_ID_ORION_PERFECT";
    public static string ACHIEVEMENT_CASSIOPEIA_PERFECT = "YOUR_ACHIEVEMENT_ID_CASSIOPEIA_PERFECT";
    public static string ACHIEVEMENT_NEBULA_PERFECT = "YOUR_ACHIEVEMENT_ID_NEBULA_PERFECT";
    public static string ACHIEVEMENT_ANDROMEDA_PERFECT = "YOUR_ACHIEVEMENT_ID_ANDROMEDA_PERFECT";
    public static string ACHIEVEMENT_BLACK_HOLE_PERFECT = "YOUR_ACHIEVEMENT_ID_BLACK_HOLE_PERFECT";
    public static string ACHIEVEMENT_BIG_BANG_PERFECT = "YOUR_ACHIEVEMENT_ID_BIG_BANG_PERFECT";
    public static string ACHIEVEMENT_SUPERNOVA_PERFECT = "YOUR_ACHIEVEMENT_ID_SUPERNOVA_PERFECT";

    // achievement - daily
    public static string ACHIEVEMENT_DAILY_CLEAR_FIRST = "YOUR_ACHIEVEMENT_ID_DAILY_CLEAR_FIRST";
    /// <summary>
    /// Achievements tied to daily puzzle play.
    /// </summary>
    public static string ACHIEVEMENT_DAILY_CLEAR_5TH= "YOUR_ACHIEVEMENT_ID_DAILY_CLEAR_5TH";
    public static string ACHIEVEMENT_DAILY_CLEAR_10TH = "YOUR_ACHIEVEMENT_ID_DAILY_CLEAR_10TH";
    public static string ACHIEVEMENT_DAILY_SHARE = "YOUR_ACHIEVEMENT_ID_DAILY_SHARE";
    public static string ACHIEVEMENT_DAILY_1ST = "YOUR_ACHIEVEMENT_ID_DAILY_1ST";
    public static string ACHIEVEMENT_DAILY_5PERCENT = "YOUR_ACHIEVEMENT_ID_DAILY_5PERCENT";
    public static string ACHIEVEMENT_DAILY_10PERCENT = "YOUR_ACHIEVEMENT_ID_DAILY_10PERCENT";

    public static void Init()
    {
        GooglePlayGameServiceManager.Init();
    }

    public static void Login()
    {
        // Login reports its result through the callback; on failure it only logs the message, and
        // nothing is loaded or sent.
        Debug.Log("Login");
        // GPGS Login
        GooglePlayGameServiceManager.Login((success, msg) =>
        {
            Debug.Log("Login End");
            // GPGS Login Success
            if (success)
            {
                Debug.Log("Google Play Game Service Login Success : " + msg);

                // Google Drive Call

                // Open
                GooglePlayGameServiceManager.OpenSavedGame(UserDataSaveLoad.UserDataKey, (status, game) =>
                {
                    // Open Success
                    if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                    {
                        // Load
                        GooglePlayGameServiceManager.LoadGame(game, (load_status, data) =>
                        {
                            // Load Success
                            if(load_status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                            {
                                // Cloud bytes are decoded as UTF-8, the same encoding Save uses to
                                // write them.
                                string str = Encoding.UTF8.GetString(data);
                                UserData.Instance.MergeData(str);
                            }
                            // Load Failed
                            else
                            {
                                Debug.Log("User Data Load Error : " + load_status.ToString());
                            }
                        });
                    }
                    // Open Failed
                    else
                    {
                        Debug.Log("Open Error : " + status.ToString());
                    }
                });

                // Runs in the login-success branch regardless of how the saved-game open turns
                // out; a tutorial step of 2 or more reports the tutorial achievement at 100.
                if (UserData.Instance.TutorialStep >= 2)
                    GameAchievementManager.SendAchievement(ACHIEVEMENT_TUTORIAL_CLEAR, 100f);
            }
            // GPGS Login Failed
            else
            {
                Debug.Log("Google Play Game Service Login Failed : " + msg);
            }
        });
    }

    public static void ShowLeaderBoard()
    {
        GooglePlayGameServiceManager.ShowLeaderBoard();
    }

    public static void ShowAchievement()
    {
        // When the user is not signed in, nothing is shown and no login is attempted.
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
    }

    public static void SendLeaderBoard(int score, string board)
    {
        GooglePlayGameServiceManager.SendLeaderBoard(score, board);
    }

    public static void Save(string data)
    {
        // Does nothing when the local user is not authenticated, so data is not written to the
        // cloud while signed out.
        if (Social.localUser.authenticated)
        {
            // Encoded before the open request, and the lambda captures these bytes for the later
            // SaveGame call.
            byte[] saveData = Encoding.UTF8.GetBytes(data);

            // Open
            GooglePlayGameServiceManager.OpenSavedGame(UserDataSaveLoad.UserDataKey, (status, game) =>
            {
                // Open Success
                if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                {
                    // Save
                    GooglePlayGameServiceManager.SaveGame(game, saveData, (save_status, save_game) =>
                    {
                        // Save Success
                        if (save_status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                        {
                        }
                        // Save Failed
                        else
                        {
                            Debug.Log("Save Error : " + save_status.ToString());
                        }
                    });
                }
                // Open Failed
                else
                {
                    Debug.Log("Open Error : " + status.ToString());
                }
            });

            
        }
    }

    static Action<bool, string> loginAction;
    static Action<GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata> openSavedGameAction;
    static Action<GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus, byte[]> loadGameAction;

    /// <summary>
    /// Shows a native iOS popup reporting whether iCloud initialization succeeded or failed.
    /// </summary>
    static void OnCloudInitAction(SA.Common.Models.Result result)
    {
        if(result.IsSucceeded)
        {
            IOSNativePopUpManager.showMessage("iCloud", "Initiasenlization Success!");
        }
        else
        {
            IOSNativePopUpManager.showMessage("iCloud", "Initialization Failed!");
        }
    }

    /// <summary>
    /// Shows the key together with its string value, or a "data is empty" message when no value
    /// came back.
    /// </summary>
    static void OnCloudDataReceivedAction(iCloudData data)
    {
        if (data.IsEmpty)
        {
            IOSNativePopUpManager.showMessage(data.key, "data is empty");
        }
        else
        {
            IOSNativePopUpManager.showMessage(data.key, data.stringValue);
        }
    }

    public static void CancelAllNotification()
    {
        NotificationManager.CancelAll();
    }

    public static void RegisterLocalNotification(string title, string body, int delay_sec)
    {
        // Converts the delay in seconds to a TimeSpan and sends it with a black color and the bell
        // icon.
        NotificationManager.Send(TimeSpan.FromSeconds(delay_sec), title, body, new Color(0, 0, 0), NotificationIcon.Bell);
    }
}
