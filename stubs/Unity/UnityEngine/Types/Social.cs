// Stand-in for UnityEngine.Social and the UnityEngine.SocialPlatforms interfaces the game and the Play Games stand-in use.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_Active;

        /// <summary>The platform in use: the one a plugin activated, else one with no service behind it.</summary>
        public static ISocialPlatform Active
        {
            // With no platform set, this fallback fails sign-in and every report, while Unity's
            // default local platform signs in and keeps achievements and scores in memory.
            get => s_Active ?? (s_Active = new NoPlatform());
            set => s_Active = value;
        }

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();

        // No social service: sign-in and reports fail.
        sealed class NoPlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser => this;
            public string userName => "";
            public string id => "";
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
            public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
            public void ShowAchievementsUI() { }
            public void ShowLeaderboardUI() { }
        }
    }
}
