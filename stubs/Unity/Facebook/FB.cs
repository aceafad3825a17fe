// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, log-in with a stand-in profile, and the "/me" Graph query; answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    /// <summary>Test hooks: the profile a log-in gives, and whether the user cancels it.</summary>
    public static class StandInProfile
    {
        public static string Id = "1000000000000001";
        public static string Name = "Stand-in Player";
        public static string Email = "standin.player@example.com";
        public static string Token = "standin-facebook-token";
        public static bool CancelLogin;

        public static void Reset()
        {
            Id = "1000000000000001";
            Name = "Stand-in Player";
            Email = "standin.player@example.com";
            Token = "standin-facebook-token";
            CancelLogin = false;
            FB.IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }

        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions.ToList();
        }
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }

    internal class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult { get; set; } = "";
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; internal set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Both onHideUnity and authResponse are ignored here; the real SDK calls onHideUnity when
        /// its own UI covers or uncovers the game, which never happens in this stub.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            EngineLoop.Post(() =>
            {
                IsInitialized = true;
                onInitComplete?.Invoke();
            });
        }

        public static void ActivateApp()
        {
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
            var perms = (permissions ?? Enumerable.Empty<string>()).ToList();
            bool cancel = StandInProfile.CancelLogin;
            EngineLoop.Post(() =>
            {
                var result = new Result();
                if (cancel)
                {
                    result.Cancelled = true;
                    result.ResultDictionary["cancelled"] = true;
                    result.RawResult = "{\"cancelled\":true}";
                }
                else
                {
                    // Unlike the real log-in, no dialog is shown and every requested permission is
                    // granted; the token lasts a fixed 60 days from now.
                    var token = new AccessToken(StandInProfile.Token, StandInProfile.Id, DateTime.UtcNow.AddDays(60), perms);
                    AccessToken.CurrentAccessToken = token;
                    result.AccessToken = token;
                    result.ResultDictionary["access_token"] = token.TokenString;
                    result.ResultDictionary["user_id"] = token.UserId;
                    result.RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(result.ResultDictionary);
                }
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>Answers "me" queries ("/me?fields=id,name,email") from the stand-in profile; other queries get an error.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // The real SDK sends any Graph path over the network and posts formData; this stub
            // ignores formData and answers only GET /me, locally.
            bool loggedIn = IsLoggedIn;
            EngineLoop.Post(() =>
            {
                var result = new Result();
                string path = (query ?? "").Split('?')[0].Trim('/');
                if (!loggedIn) result.Error = "An active access token must be used to query information about the current user.";
                else if (method != HttpMethod.GET || path != "me") result.Error = "The stand-in answers only GET /me.";
                else
                {
                    var fields = new List<string> { "id", "name" };
                    int q = query.IndexOf('?');
                    if (q >= 0)
                        foreach (string part in query.Substring(q + 1).Split('&'))
                            if (part.StartsWith("fields=", StringComparison.Ordinal))
                                fields = Uri.UnescapeDataString(part.Substring(7)).Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
                    // Fields the profile lacks are skipped silently, whereas the Graph API rejects
                    // a request that names a nonexisting field.
                    foreach (string f in fields)
                    {
                        if (f == "id") result.ResultDictionary["id"] = StandInProfile.Id;
                        else if (f == "name") result.ResultDictionary["name"] = StandInProfile.Name;
                        else if (f == "email") result.ResultDictionary["email"] = StandInProfile.Email;
                    }
                    result.RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(result.ResultDictionary);
                }
                if (result.Error != null) result.RawResult = "{\"error\":{\"message\":" + Newtonsoft.Json.JsonConvert.ToString(result.Error) + "}}";
                callback?.Invoke(result);
            });
        }
    }
}
