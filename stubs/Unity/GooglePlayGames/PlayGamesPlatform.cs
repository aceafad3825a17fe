// Stand-in for Google Play Games (GooglePlayGames): sign-in succeeds with a stand-in user; leaderboard/achievement calls are recorded and answered on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum Gravity { TOP, BOTTOM, LEFT, RIGHT, CENTER_HORIZONTAL }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesLocalUser : ILocalUser
    {
        internal bool signedIn;

        public string id => signedIn ? PlayGamesPlatform.StandInUserId : "";
        public string userName => signedIn ? PlayGamesPlatform.StandInUserName : "";
        public bool authenticated => signedIn;

        /// <summary>Signs in on a later frame (fails only when a test set PlayGamesPlatform.StandInFailSignIn).</summary>
        public void Authenticate(Action<bool> callback)
        {
            // No sign-in UI or network is involved; the outcome depends only on StandInFailSignIn
            // as read at the time of the call.
            bool fail = PlayGamesPlatform.StandInFailSignIn;
            EngineLoop.Post(() =>
            {
                signedIn = !fail;
                callback?.Invoke(signedIn);
            });
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform s_Instance;

        public static bool DebugLogEnabled { get; set; }

        // Test hooks: the signed-in user, a failing sign-in, and what the game asked the service for.
        public static string StandInUserId = "g01234567890123456789";
        public static string StandInUserName = "Stand-in Player";
        public static bool StandInFailSignIn;
        public static readonly List<string> LeaderboardsShown = new List<string>();
        public static int AchievementsUIShown { get; private set; }
        public static readonly List<KeyValuePair<string, long>> ScoresReported = new List<KeyValuePair<string, long>>();
        public static readonly List<KeyValuePair<string, double>> ProgressReported = new List<KeyValuePair<string, double>>();
        public static Gravity? PopupGravity { get; private set; }

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance => s_Instance ?? (s_Instance = new PlayGamesPlatform());

        /// <summary>Makes this the platform behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>Drops the instance (signed-out user) and clears the records and hooks.</summary>
        public static void StandInReset()
        {
            s_Instance = null;
            StandInUserId = "g01234567890123456789";
            StandInUserName = "Stand-in Player";
            StandInFailSignIn = false;
            LeaderboardsShown.Clear();
            AchievementsUIShown = 0;
            ScoresReported.Clear();
            ProgressReported.Clear();
            PopupGravity = null;
            DebugLogEnabled = false;
        }

        public ILocalUser localUser => user;

        public void SetGravityForPopups(Gravity gravity) => PopupGravity = gravity;

        public void ShowLeaderboardUI() => ShowLeaderboardUI(null);

        public void ShowLeaderboardUI(string leaderboardId)
        {
            // No leaderboard UI opens; the request is only recorded, and nothing happens when
            // signed out.
            if (user.authenticated) LeaderboardsShown.Add(leaderboardId ?? "");
        }

        public void ShowAchievementsUI()
        {
            if (user.authenticated) AchievementsUIShown++;
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            // Scores and progress are only recorded, never sent to the service; the callback
            // reports only whether a user was signed in.
            bool ok = user.authenticated;
            if (ok) ScoresReported.Add(new KeyValuePair<string, long>(board, score));
            EngineLoop.Post(() => callback?.Invoke(ok));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok) ProgressReported.Add(new KeyValuePair<string, double>(achievementID, progress));
            EngineLoop.Post(() => callback?.Invoke(ok));
        }
    }
}
