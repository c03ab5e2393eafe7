/*
 * Static wrapper over Google Play Games through Unity's Social API for sign-in, leaderboards,
 * achievements and cloud saved games. Init must run first: it enables saved games and makes Play
 * Games the active Social platform, only once. Saved data is reached through OpenSavedGame, whose
 * callback metadata is then passed to SaveGame or LoadGame.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GooglePlayGameServiceManager
{
	public static bool isInit = false;
	static Action<bool> logoutCallback = null;

	public static void Init()
	{
		if (isInit == true)
		{
			return;
		}
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
		  .EnableSavedGames()
		  .Build();

		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();

		isInit = true;
	}

	public static bool isLogin = false;

	/// <summary>
	/// Authenticates only when not signed in; if already signed in, the callback is never invoked.
	/// </summary>
	public static void Login(Action<bool, string> callback)
	{
		if (Social.localUser.authenticated == false)
		{
			Social.localUser.Authenticate(callback);
		}
	}

	/// <summary>
	/// The cast relies on Init having made PlayGamesPlatform the active Social platform.
	/// </summary>
	public static void Logout()
	{
		if (Social.localUser.authenticated == true)
		{

			((PlayGamesPlatform)Social.Active).SignOut();
			isLogin = false;

		}
	}

	public static void ShowLeaderBoard()
	{
		if (Social.localUser.authenticated == true)
		{
			Social.ShowLeaderboardUI();
		}
	}

	/// <summary>
	/// Reports only when signed in; the success result is ignored.
	/// </summary>
	public static void SendLeaderBoard(int score, string board)
	{
		if (Social.localUser.authenticated == true)
		{

			Social.ReportScore(score, board, (bool success) => {
			});
		}
	}

	public static void ShowAchievement()
	{
		if (Social.localUser.authenticated == true)
		{
			Social.ShowAchievementsUI();
		}
	}

	public static void SendAchievement()
	{
	}

	public static void OpenSavedGame(string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
	{
		ISavedGameClient saveGame = PlayGamesPlatform.Instance.SavedGame;
		// Reads from cache or network; if versions conflict, UseOriginal keeps the original.
		saveGame.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseOriginal, callback);
	}

	public static void SaveGame(ISavedGameMetadata game, byte[] savedData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
	{
		ISavedGameClient saveGame = PlayGamesPlatform.Instance.SavedGame;
		SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
		
		// The metadata update is empty, so only the data bytes change.
		SavedGameMetadataUpdate updatedMetadata = builder.Build();

		saveGame.CommitUpdate(game, updatedMetadata, savedData, callback);
	}

	public static void LoadGame(ISavedGameMetadata game, Action<SavedGameRequestStatus, byte[]> callback)
	{
		ISavedGameClient saveGame = PlayGamesPlatform.Instance.SavedGame;
		saveGame.ReadBinaryData(game, callback);
	}
}
