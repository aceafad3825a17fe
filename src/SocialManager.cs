using Assets.Scripts.Api;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Game Center and Google Play Services Integration Manager
/// </summary>
public class SocialManager
{
    private static SocialManager _instance;
    public static UnityAction<bool> OnAuthenticate;
    public static UnityAction<bool, long> OnSubmitScore;
    public static UnityAction<bool, double> OnSubmitAchievement;

    protected SocialManager() { }

    /// <summary>
    /// Singleton Intance of SocialManager
    /// </summary>
    public static SocialManager SharedInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SocialManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Authenticate the User with iOS Game Center/Android Google Play Services
    /// </summary>
    public void AuthenticateUser()
    {
        PlayGamesPlatform.DebugLogEnabled = Config.IS_DEV_MODE;
        PlayGamesPlatform.Activate();
        if (!IsUserAuthenticated())
        {
            Social.localUser.Authenticate(ProcessAuthentication);
        }
    }


    /// <summary>
    /// Is the user currently authenticated 
    /// </summary>
    /// <returns>Returns if the user is authenticated or not</returns>
    public bool IsUserAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    /// <summary>
    /// Current logged in PlayGames User ID
    /// </summary>
    /// <returns></returns>
    public string GetUserID()
    {
        return IsUserAuthenticated() ? ((PlayGamesLocalUser)Social.localUser).id : string.Empty;
    }

    /// <summary>
    /// Current logged in PlayGames User name
    /// </summary>
    /// <returns></returns>
    public string GetUsername()
    {
        return IsUserAuthenticated() ? ((PlayGamesLocalUser)Social.localUser).userName : string.Empty;
    }

    /// <summary>
    /// Show the Leaderboard
    /// </summary>
    /// <param name="androidLeaderboardID">Leaderboard ID for android</param>
    public void ShowLeaderboard(string androidLeaderboardID = "")
    {
        if (IsUserAuthenticated())
        {
            if (androidLeaderboardID.Equals(string.Empty))
            {
                Debug.Log("Leaderboard ID isn't specified for android.");
                return;
            }
            ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(androidLeaderboardID);
        }
        else
        {
            AuthenticateUser();
        }
    }

    /// <summary>
    /// Show the Achievements Lisiting Window, 
    /// Native iOS and AndroidAchievements Window is used
    /// </summary>
    public void ShowAchievements()
    {
        if (IsUserAuthenticated())
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            AuthenticateUser();
        }
    }
    /// <summary>
    /// Submit player's score to the leaderboard
    /// </summary>
    /// <param name="iOsLeaderboardID">Leaderboard ID for iOS (Not Compatible at the moment)</param>
    /// <param name="androidLeaderboardID">Leaderboard ID for android</param>
    /// <param name="score">Score to be recorded at the server</param>
    public void SubmitScore(string iOsLeaderboardID, string androidLeaderboardID, long score)
    {
        string sID = string.Empty;

#if UNITY_IPHONE
            sID = iOsLeaderboardID;
#else
        sID = androidLeaderboardID;
#endif
        if (IsUserAuthenticated())
        {
            Social.ReportScore(score, sID, success =>
            {
                Debug.Log(string.Format("score {0} reported {1}", score, success ? "successfully" : "unsuccessfully"));
                if (OnSubmitScore != null)
                {
                    OnSubmitScore(success, score);
                }
            });
        }
    }

    public void SubmitAchievement(string iOsAchievementID, string androidAchievementID, double progress)
    {

        string achievementID = string.Empty;
#if UNITY_IPHONE
            achievementID = iOsAchievementID;
#else
        achievementID = androidAchievementID;
#endif
        if (IsUserAuthenticated())
        {
            Social.ReportProgress(achievementID, progress, success =>
            {
                Debug.Log(string.Format("Achievement {0} recorded {1}", achievementID, success ? "successfully" : "unsuccessfully"));
                if (OnSubmitAchievement != null)
                {
                    OnSubmitAchievement(success, progress);
                }
            });
        }
    }

    void ProcessAuthentication(bool success)
    {
        Debug.Log("Game Center/Google Play Services: " + success);
        if (success)
        {
            // Show the popups at the top of the screen
            ((PlayGamesPlatform)Social.Active).SetGravityForPopups(Gravity.TOP);
        }
        if (OnAuthenticate != null)
        {
            OnAuthenticate(success);
        }
    }
}
