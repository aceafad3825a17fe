using System.Globalization;
using UnityEngine;

namespace ThirdParty.Analytics
{
    /// <summary>
    /// Hands the game's analytics events (screen visits, taps, ads, purchases) to the analytics
    /// service. This build has no analytics service, so each event is written to the log as
    /// "Analytics: name content".
    /// </summary>
    public class AnalyticsManager : MonoBehaviour
    {
        private static AnalyticsManager _instance;

        private bool isInitialized;

        private AnalyticsManager() { }

        /// <summary>
        /// Get the Singleton Instance of the AnalyticsManager
        /// </summary>
        public static AnalyticsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("_AnalyticsManager");
                    _instance = go.AddComponent<AnalyticsManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Starts the session once; later calls do nothing.
        /// </summary>
        public void Init()
        {
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;
            Debug.Log("Analytics: session started");
        }

        public void TrackContentEvent(string eventName, string content)
        {
            Track(eventName, content);
        }

        /// <summary>
        /// A completed in-app purchase with the price the server confirmed.
        /// </summary>
        public void TrackIAPEvent(double price, string currency, string productId)
        {
            Track("iap_purchase", productId + " " + price.ToString(CultureInfo.InvariantCulture) + " " + currency);
        }

        void Track(string eventName, string content)
        {
            Debug.Log("Analytics: " + eventName + " " + content);
        }
    }
}
