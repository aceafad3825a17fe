/*
 * Keeps one GameManager alive across scenes. It owns the GameData session, starts global services
 * on its first wake, and runs the screen flow as a state machine over integer game states.
 * SwitchTo enables and initialises the target screen before it disables and finishes the current
 * one, then records the new state. The Response_ helpers let network callbacks handle logouts or
 * expired sessions, show server errors in a popup, and retry failed calls. A retry either counts
 * down a budget or asks the player, and quits the app if the player declines. On Android,
 * auto-rotation follows the device setting whenever the app regains focus.
 */
using System;
using UnityEngine;
using Assets.Scripts.Api;
using Welsano.Audio;
using ThirdParty.Mediation;
using Crystal;

namespace Welsano
{
    using Localization;

    public class GameManager : MonoBehaviour
    {
        public TextAsset configJSON;

		// The GameManager is a singleton class.
		public static GameManager Instance   = null;

		private GameData gameData;
        private poco.Ads ads;

        void Awake()
        {
            // Only the first instance becomes the singleton. A duplicate destroys its own
            // GameObject and stops here, leaving the singleton's game data and services as they are.
            if (Instance == null)
                Instance = this;
			else if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad (gameObject);

			// GameData is created only once, on the singleton, because a duplicate returns before
			// this line.
			Instance.gameData = new GameData ();

            BetterStreamingAssets.Initialize();
            new GameObject("AssetCache").AddComponent<Welsano.Helpers.AssetCache>();

            AudioManager.Instance.PlayBackgroundMusic(true );

            MediationManager.Instance.OnAdClosed += OnAdClosed;

            SafeArea.Sim = Welsano.Helpers.Utils.CheckIfSeriesX() ? SafeArea.SimDevice.iPhoneXSeries : SafeArea.SimDevice.None;
        }

        void OnAdClosed()
        {
        }

        void Start()
		{
            //get advertising id ASAP
            AdvertisingID.Init();

			// currentState starts at 0, which matches no state, so this first switch is never
			// skipped and nothing gets disabled.
			SwitchTo(GAMESTATE_SPLASH);
		}

        public void UpdateSessionAdsData(poco.Ads pAds)
        {
            ads = pAds;
        }

        public poco.Ads GetSessionAdsData()
        {
            return ads;
        }

        //================================
        // GAME STATES
        //================================
        public const int GAMESTATE_SPLASH = 1;
		public const int GAMESTATE_TITLE = 2;
		public const int GAMESTATE_CHAPTERS = 3;
		public const int GAMESTATE_CHAPTER_TITLE = 10;
		public const int GAMESTATE_INGAMEPLAY = 20;

		private int currentState;

		/// <summary>
		/// Switching to the current state does nothing, so a screen is never initialised twice in a
		/// row. value is passed to the chapter screen; value, value2 and value3 go to the chapter
		/// title and gameplay screens. A state number with no branch enables nothing, but still
		/// disables the current screen and is recorded.
		/// </summary>
		public void SwitchTo(int newState, int value = 0, string value2 = "", string value3 = "") {

if (currentState == newState)
{
    return;
}
            if (newState == GAMESTATE_SPLASH) {
				SplashScreen.instance.EnableDisableObject (true);
                SplashScreen.instance.CustomInit();
            }

			if (newState == GAMESTATE_TITLE) {
				TitleScreen.instance.EnableDisableObject (true);
			}

			if (newState == GAMESTATE_CHAPTERS) {
				ChapterScreen.instance.EnableDisableObject (true);

				ChapterScreen.instance.CustomInit (value);
			}

			if (newState == GAMESTATE_CHAPTER_TITLE) {
				ChapterTitleScreen.instance.EnableDisableObject (true);

				ChapterTitleScreen.instance.CustomInit (value, value2, value3);
			}
			if (newState == GAMESTATE_INGAMEPLAY) {
				GamePlayScreen.Instance.EnableDisableObject (true);

				GamePlayScreen.Instance.CustomInit (value, value2, value3);
			}
				
			// DISABLE
			if (currentState == GAMESTATE_SPLASH) {
				SplashScreen.instance.EnableDisableObject (false);
			}

			if (currentState == GAMESTATE_TITLE) {
				TitleScreen.instance.EnableDisableObject (false);
			}

			if (currentState == GAMESTATE_CHAPTERS) {
				ChapterScreen.instance.EnableDisableObject (false);
			}

			if (currentState == GAMESTATE_CHAPTER_TITLE) {
				ChapterTitleScreen.instance.EnableDisableObject (false);
				ChapterTitleScreen.instance.CustomDone ();
			}
			if (currentState == GAMESTATE_INGAMEPLAY) {
				GamePlayScreen.Instance.CustomDone ();
                AudioManager.Instance.StopAssetCacheSound();
                GamePlayScreen.Instance.EnableDisableObject (false);
                GameSceneView.Instance.EnableDisable(false);
			}

			currentState = newState;
		}

		public GameData getGameData() {
			return gameData;
		}

		public void LoadOurGamesAndPictureData()
		{
            OurGamesScreen.instance.LoadOurGameData ();
			MyAccountScreen.instance.LoadUserName ();
		}
			

		/// <summary>
		/// Logout is checked before expiry. Either one clears the stored user without calling the
		/// server, hides the loading panel, goes to the title screen and returns true, so the
		/// caller should stop handling the response.
		/// </summary>
		public bool Response_IsLoggedOut(poco.BaseRootObject baseResponse) {
			if (baseResponse.failback != null && baseResponse.failback.logout) {
				gameData.ResetPersistentUser (false);
				LoadingPanel.instance.EnableDisableObject (false,false);
				SwitchTo (GAMESTATE_TITLE);

				return true;
			}

			if (baseResponse.session !=  null &&  baseResponse.session.expired) {
				gameData.ResetPersistentUser (false);
				LoadingPanel.instance.EnableDisableObject (false,false);
				SwitchTo (GAMESTATE_TITLE);

				return true;
			}
			return false;
		}



		public bool Response_HasErrors(poco.BaseRootObject baseResponse)
		{
            return (baseResponse.errors != null && baseResponse.errors.Count > 0);
		}

		/// <summary>
		/// Errors are joined with newlines; for example, ["a","b"] becomes "a\nb". errors must be
		/// non-null. The header is added in front only in dev mode and only when it is non-empty.
		/// By default, closing the popup returns to the chapters screen.
		/// </summary>
		public void Response_ShowErrors(string extraHeader, poco.BaseRootObject baseResponse, bool backToChaptersOnOK = true)
		{
			LoadingPanel.instance.EnableDisableObject(false,false);
			string text = string.Empty;
			for(int i= 0; i < baseResponse.errors.Count; i++) {

				if(text.Length > 0) { text+="\n"; }
				text+= baseResponse.errors[i];
			}
			if (extraHeader.Length > 0 && Config.IS_DEV_MODE) {
				text = extraHeader + "\n" + text;
			}

			PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ALERT_ERRORS_TITLE"),text, delegate(int btnResult) {

				if(backToChaptersOnOK) {
                    Instance.SwitchTo (GAMESTATE_CHAPTERS);
				}
				
			});
		}

		/// <summary>
		/// The caller has to keep the returned count. With 3, the event is called at once and 2 is
		/// returned. At 0, the loading panel hides and the network error popup opens, holding the
		/// event for a manual retry.
		/// </summary>
		public int Response_ErrorRetry(int retryCounter, Action retryEvent)
		{
			if (retryCounter > 0) {

                retryCounter--;

                retryEvent ();
                Debug.Log ("Retrying... " + retryCounter);

                return retryCounter;
			}
			else {
				LoadingPanel.instance.EnableDisableObject (false, false);
				NetErrorPopupScreen.Instance.OpenPopup ();
				NetErrorPopupScreen.Instance.AddRetry (retryEvent);
			}

			return 0;
		}

        /// <summary>
        /// A button result of 1 retries with the same arguments, and any other result quits the
        /// application. The two-argument overload below works the same way.
        /// </summary>
        public void Response_ErrorRetry(Action<int, bool, int> retryEvent,int x, bool y, int c)
        {
            LoadingPanel.instance.EnableDisableObject(false, false);

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ALERT_ERRORS_TITLE"), LocalizationManager.Instance.GetValueForKey("NETWORK_PROBLEM_RETRY_ASK"), delegate (int btnResult) {
                if (btnResult == 1)
                {
                    retryEvent(x, y, c);
                }
                else
                {
                    Application.Quit();
                }
            },false);

        }

        public void Response_ErrorRetry(Action<int, bool> retryEvent, int x, bool y)
        {
            LoadingPanel.instance.EnableDisableObject(false, false);

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ALERT_ERRORS_TITLE"), LocalizationManager.Instance.GetValueForKey("NETWORK_PROBLEM_RETRY_ASK"), delegate (int btnResult) {
                if (btnResult == 1)
                {
                    retryEvent(x, y);
                }
                else
                {
                    Application.Quit();
                }
            },false);

        }

        /// <summary>
        /// The header goes on its own line above the description, and only when it is non-empty.
        /// </summary>
        public void ShowErrorMessage(string header, string description)
        {
            string text = description;

            if (header.Length > 0)
            {
                text = header + "\n" + text;
            }

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ALERT_ERRORS_TITLE"), text, this);
        }
		/// <summary>
		/// This only sets the orientation to AutoRotation and leaves the allowed-orientation flags
		/// as they are.
		/// </summary>
		public void _RotationDelayedPortrait() {
			Screen.orientation = ScreenOrientation.AutoRotation;
		}


        //AUTO rotation
        public static void SetRotationAuto()
		{
			ToggleAutoRotation ();
		}
			
		void OnApplicationFocus(bool haveFocus)
		{
			if(haveFocus) {
				ToggleAutoRotation ();
			}
		}

		/// <summary>
		/// All four orientations are turned on or off together to match the device setting, and
		/// then AutoRotation is set so that those flags take effect.
		/// </summary>
		static void ToggleAutoRotation()
		{
			bool bRotate = DeviceAutoRotationIsOn ();
			Screen.autorotateToPortrait = bRotate;
			Screen.autorotateToPortraitUpsideDown = bRotate;
			Screen.autorotateToLandscapeLeft = bRotate;
			Screen.autorotateToLandscapeRight = bRotate;

			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		/// <summary>
		/// Reads Android's Settings.System "accelerometer_rotation" value through the Java bridge,
		/// where 1 means rotation is on. Any exception inside the try gives false, so rotation is
		/// treated as off.
		/// </summary>
		static bool DeviceAutoRotationIsOn()
		{
			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				try
				{
					using (var actObj = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
					using (var setClass = new AndroidJavaClass("android.provider.Settings$System"))
					using (var resolver = actObj.Call<AndroidJavaObject>("getContentResolver"))
					{
						int isOn = setClass.CallStatic<int>("getInt", resolver, "accelerometer_rotation");

						return isOn == 1;
					}
				}
				catch (Exception)
				{
				}
			}

			return false;
		}
    }
}
