using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;
using Welsano.Helpers;
using System.Collections.Generic;

namespace Welsano.Localization
{
    /// <summary>
    /// Lazily created singleton holding key-to-text pairs for the current locale. A language change
    /// reloads them.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        private static LocalizationManager _instance;
        private Dictionary<string, string> localTextDictionary;


        private LocalizationManager() { }

        public static LocalizationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access and kept across scene loads.
                    _instance = new GameObject("_LocalizationManager").AddComponent<LocalizationManager>();

                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }
        private void Awake()
        {
            // Awake runs inside AddComponent, so the subscription exists as soon as Instance
            // returns.
            ActionEvents.OnLanguageChanged += HandleOnLanguageChanged;
        }

        /// <summary>
        /// Loads the default dictionary for the language selected.
        /// </summary>
        public void LoadDictionary()
        {
            localTextDictionary = GetDictionaryJSON(Utils.GetLocaleCode());
        }

        public bool IsDictionaryLoaded()
        {
            return localTextDictionary == null ? false : true;
        }

        /// <summary>
        /// Gets the dictionary for the language specified.
        /// </summary>
        /// <param name="lang_code"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetDictionaryJSON(string lang_code)
        {
            // Expects Resources/Languages/<locale code> to hold one flat JSON object of string
            // keys and string values.
            TextAsset txt = Resources.Load<TextAsset>("Languages/" + lang_code);

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(txt.text);
        }

        /// <summary>
        /// Gets the value for key.
        /// </summary>
        /// <returns></returns>
        /// <param name="key">Key.</param>
        public string GetValueForKey(string key, bool shouldCapitalize = false)
        {
            // Loads on first use.
            if (localTextDictionary == null)
            {
                localTextDictionary = GetDictionaryJSON(Utils.GetLocaleCode());

            }
            if (key != null)
            {
                string value;
                if (localTextDictionary != null && localTextDictionary.TryGetValue(key, out value))
                {
                    if (shouldCapitalize)
                    {
                        value = value.ToUpper();
                    }
                    return value;
                }
                UnityEngine.Debug.LogWarning("Localization Text for key: " + key + " is missing.");
                // A missing key returns the key itself so the gap shows on screen. A null key
                // returns "missing_key".
                return key;
            }

            UnityEngine.Debug.LogWarning("Key sent to LocalizationManager.GetValueForKey is null");
            return "missing_key";
        }

        private void HandleOnLanguageChanged()
        {
            // Loads the new language at once, so labels shown from now on (LocalizedLabel.OnEnable
            // fills only from a loaded dictionary) come in it.
            LoadDictionary();
        }
    }
}
