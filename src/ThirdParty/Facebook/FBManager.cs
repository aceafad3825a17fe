using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace ThirdParty.Facebook
{
    /// <summary>
    /// Facebook sign-in: starts the SDK, logs in with read permissions and loads the profile
    /// (id, name, e-mail). The outcome is reported through OnFacebookProfileLoaded or
    /// OnFacebookProfileError.
    /// </summary>
    public class FBManager : MonoBehaviour
    {
        /// <summary>
        /// Error codes passed to OnFacebookProfileError.
        /// </summary>
        public const int ERROR_NOT_INITIALIZED = 1;
        public const int ERROR_LOGIN_FAILED = 2;
        public const int ERROR_PROFILE_FAILED = 3;

        static readonly List<string> READ_PERMISSIONS = new List<string> { "public_profile", "email" };

        /// <summary>
        /// Raised when the SDK is ready (true) or could not start (false).
        /// </summary>
        public event Action<bool> OnFacebookInitialized;
        /// <summary>
        /// Raised after login with (accessToken, facebookId, email, username).
        /// </summary>
        public event Action<string, string, string, string> OnFacebookProfileLoaded;
        public event Action<int> OnFacebookProfileError;

        private static FBManager _instance;

        private bool isInitializing;
        /// <summary>
        /// A login asked for before the SDK was ready; it starts once the SDK is.
        /// </summary>
        private bool loginPending;

        private FBManager() { }

        /// <summary>
        /// Get the Singleton Instance of the FBManager
        /// </summary>
        public static FBManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("_FBManager");
                    _instance = go.AddComponent<FBManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        #region Initialization
        /// <summary>
        /// Starts the SDK once; when it is already running this only reports it as initialized.
        /// </summary>
        public void Init()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                RaiseInitialized(true);
                return;
            }

            if (isInitializing)
            {
                return;
            }

            isInitializing = true;
            FB.Init(OnInitComplete, OnHideUnity);
        }

        void OnInitComplete()
        {
            isInitializing = false;

            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                Debug.Log("FBManager: the Facebook SDK failed to initialize");
            }

            RaiseInitialized(FB.IsInitialized);

            if (loginPending)
            {
                loginPending = false;
                if (FB.IsInitialized)
                {
                    LoginWithReadPerm();
                }
                else
                {
                    RaiseProfileError(ERROR_NOT_INITIALIZED);
                }
            }
        }

        /// <summary>
        /// The game pauses while the Facebook dialog covers it.
        /// </summary>
        void OnHideUnity(bool isGameShown)
        {
            Time.timeScale = isGameShown ? 1f : 0f;
        }
        #endregion

        #region Login
        public bool IsLoggedIn()
        {
            return FB.IsInitialized && FB.IsLoggedIn;
        }

        /// <summary>
        /// Logs in (or reuses the current login) and loads the profile.
        /// </summary>
        public void LoginWithReadPerm()
        {
            if (!FB.IsInitialized)
            {
                loginPending = true;
                Init();
                return;
            }

            if (FB.IsLoggedIn)
            {
                LoadProfile();
                return;
            }

            FB.LogInWithReadPermissions(READ_PERMISSIONS, HandleLoginResult);
        }

        void HandleLoginResult(ILoginResult result)
        {
            if (FB.IsLoggedIn)
            {
                LoadProfile();
            }
            else
            {
                Debug.Log("FBManager: login was cancelled or failed");
                RaiseProfileError(ERROR_LOGIN_FAILED);
            }
        }

        public void LogoutUser()
        {
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                FB.LogOut();
            }
        }
        #endregion

        #region Profile
        void LoadProfile()
        {
            FB.API("/me?fields=id,name,email", HttpMethod.GET, HandleProfileResult);
        }

        void HandleProfileResult(IGraphResult result)
        {
            IDictionary<string, object> profile = result != null ? result.ResultDictionary : null;

            string fbId = ReadString(profile, "id");
            if (string.IsNullOrEmpty(fbId))
            {
                Debug.Log("FBManager: the profile could not be loaded");
                RaiseProfileError(ERROR_PROFILE_FAILED);
                return;
            }

            string username = ReadString(profile, "name");
            // The e-mail is absent when the player did not grant it.
            string email = ReadString(profile, "email");

            AccessToken token = AccessToken.CurrentAccessToken;
            string accessToken = token != null ? token.TokenString : string.Empty;

            Action<string, string, string, string> handler = OnFacebookProfileLoaded;
            if (handler != null)
            {
                handler(accessToken, fbId, email, username);
            }
        }

        static string ReadString(IDictionary<string, object> dict, string key)
        {
            object value;
            if (dict != null && dict.TryGetValue(key, out value) && value != null)
            {
                return value.ToString();
            }
            return string.Empty;
        }
        #endregion

        void RaiseInitialized(bool result)
        {
            Action<bool> handler = OnFacebookInitialized;
            if (handler != null)
            {
                handler(result);
            }
        }

        void RaiseProfileError(int errorCode)
        {
            Action<int> handler = OnFacebookProfileError;
            if (handler != null)
            {
                handler(errorCode);
            }
        }
    }
}
