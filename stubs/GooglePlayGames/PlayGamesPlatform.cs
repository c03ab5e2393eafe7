// Stand-in for the Google Play Games plugin (GooglePlayGames, .BasicApi, .BasicApi.SavedGame),
// written from how the game calls it: sign-in succeeds as a local player; saved games are files in
// the player's folder (EngineHost.PlayerFolder/savedgames); reported scores and achievement
// progress are kept in the player's folder (playgames.json, read at sign-in) and printed; the
// leaderboard and achievement screens are printed.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        private readonly LocalPlayer player = new LocalPlayer();
        private readonly SavedGameFiles savedGames = new SavedGameFiles();

        private class Record
        {
            public Dictionary<string, long> scores = new Dictionary<string, long>();
            public Dictionary<string, double> achievements = new Dictionary<string, double>();
        }

        private Record record = new Record();

        private static string RecordPath { get { return Path.Combine(EngineHost.PlayerFolder, "playgames.json"); } }

        private void Load()
        {
            record = File.Exists(RecordPath) ? JsonConvert.DeserializeObject<Record>(File.ReadAllText(RecordPath)) : new Record();
        }

        private void Save()
        {
            File.WriteAllText(RecordPath, JsonConvert.SerializeObject(record));
        }

        /// <summary>
        /// The configuration is ignored in this stub, unlike the plugin, where it sets up the
        /// client, for example by enabling saved games.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ISavedGameClient SavedGame { get { return savedGames; } }

        public ILocalUser localUser { get { return player; } }

        public void SignOut() { player.authenticated = false; }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            record.scores[board] = score;
            Save();
            Debug.Log("[play games] score " + score + " on " + board);
            callback?.Invoke(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            double old;
            record.achievements[achievementID] = record.achievements.TryGetValue(achievementID, out old) ? Math.Max(old, progress) : progress;
            Save();
            Debug.Log("[play games] achievement " + achievementID + " " + progress + "%");
            callback?.Invoke(true);
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[play games] leaderboards:");
            foreach (KeyValuePair<string, long> entry in record.scores) Debug.Log("[play games]   " + entry.Key + " " + entry.Value);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("[play games] achievements:");
            foreach (KeyValuePair<string, double> entry in record.achievements) Debug.Log("[play games]   " + entry.Key + " " + entry.Value + "%");
        }

        private class LocalPlayer : ILocalUser
        {
            public bool authenticated { get; set; }

            /// <summary>
            /// Sign-in here always succeeds at once, unlike Play Games, where it can fail or be
            /// cancelled and the callback then reports false.
            /// </summary>
            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = true;
                Instance.Load();
                Debug.Log("[play games] signed in as the local player");
                callback(true, "local player");
            }
        }

        private class SavedGameFiles : ISavedGameClient
        {
            private class Metadata : ISavedGameMetadata
            {
                public string Path;
            }

            /// <summary>
            /// The data source and conflict strategy are ignored here, since no cloud copy exists,
            /// and opening never fails, unlike the plugin, which resolves conflicts and can report
            /// errors.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                string folder = System.IO.Path.Combine(EngineHost.PlayerFolder, "savedgames");
                Directory.CreateDirectory(folder);
                callback(SavedGameRequestStatus.Success, new Metadata { Path = System.IO.Path.Combine(folder, filename) });
            }

            /// <summary>
            /// The metadata update is ignored, so descriptions, images and played time are not
            /// kept, unlike the plugin, which stores them with the data.
            /// </summary>
            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                File.WriteAllBytes(((Metadata)metadata).Path, data);
                callback(SavedGameRequestStatus.Success, metadata);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
            {
                string path = ((Metadata)metadata).Path;
                callback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() { return this; }

            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1 }

    public enum ConflictResolutionStrategy { UseOriginal }

    public interface ISavedGameMetadata { }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }
}
