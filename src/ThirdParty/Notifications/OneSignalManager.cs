/*
 * Wraps OneSignal push notifications in a lazily created singleton that persists across scenes.
 * Init reads the app id from the game config, starts OneSignal with a handler for opened
 * notifications, and marks the manager initialised. AddTag initialises on demand before sending a
 * tag. The static open handler reads a "page" value from the notification's extra data and runs
 * the matching MenuScreen action.
 */
using OneSignalPush.MiniJSON;
using Welsano;
using UnityEngine;

namespace ThirdParty.Notifications
{
    /// <summary>
    /// OneSignal Push Notifications Feature
    /// </summary>
    public class OneSignalManager : MonoBehaviour
    {
        private static OneSignalManager _instance;

        /// <summary>
        /// Set only at the end of Init and never cleared.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Get the Singleton Instance of the OneSignalManager
        /// </summary>
        public static OneSignalManager SharedInstance
        {
            get
            {
                if (_instance == null)
                {
                    // The first access creates the object, and DontDestroyOnLoad keeps it across
                    // scene loads.
                    GameObject go = new GameObject("_OneSignalManager");
                    _instance = go.AddComponent<OneSignalManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Initialize the OneSignal Manager
        /// </summary>
        public void Init()
        {
            // Needs loaded game data with a big config at call time.
            string appId = GameManager.Instance.getGameData().GetBigConfig().payload.game.plugins.oneSignal.appId;

            if (Assets.Scripts.Api.Config.IS_DEV_MODE)
            {
                // In dev mode the configured id is replaced by this fixed string.
                appId = "YOUR_ONESIGNAL_DEV_APP_ID";
            }
            OneSignal.StartInit(appId, null).HandleNotificationOpened((OneSignal.NotificationOpened)HandleNotificationOpened).EndInit();
            // Notifications that arrive while the app is in the foreground are shown as
            // notifications.
            OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
            isInitialized = true;
        }

        /// <summary>
        /// Add Tag or Modify given tag to the OneSignal Services
        /// </summary>
        /// <param name="key"> The key for the tag. Generally its Tag Name in OneSignal portal</param>
        /// <param name="value"> Value for the tag.</param>
        public void AddTag(string key, string value)
        {
            // Lets AddTag be called before Init.
            if (!isInitialized)
            {
                Init();
            }
            OneSignal.SendTag(key, value);
        }

        /// <summary>
        /// Method gets called when OneSignal Notification is Opened
        /// </summary>
        /// <param name="result"></param>
        private static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            // Opens that arrive before a user is logged in are dropped, not queued.
            if (GameManager.Instance == null || GameManager.Instance.getGameData() == null || !GameManager.Instance.getGameData().IsUserLoggedIn())
            {
                return;
            }

            // Every step of the payload chain is checked for null before reading the extra data.
            if (result != null && result.notification != null && result.notification.payload != null && result.notification.payload.additionalData != null)
            {
                if (result.notification.payload.additionalData.ContainsKey("page"))
                {

                    Debug.Log("OneSignal Notification for page : " + result.notification.payload.additionalData["page"]);

                    if (MenuScreen.instance != null)
                    {
                        // Matching is case-sensitive. GAMEPLAY and unknown pages only log. DRESSUP
                        // runs only when dress-up is enabled, and nothing runs when the menu
                        // screen is missing.
                        switch (result.notification.payload.additionalData["page"].ToString())
                        {
                            case "FREEPA":
                                MenuScreen.instance.FreeApClickEvent();
                                break;
                            case "GAMEPLAY":
                                break;
                            case "BANK":
                                MenuScreen.instance.BankClickEvent();
                                break;
                            case "DRESSUP":
                                if (MenuScreen.instance.isDressupEnabled)
                                {
                                    MenuScreen.instance.DressUpClickEvent();
                                }
                                break;
                        }
                    }
                }
            }

        }

    }
}
