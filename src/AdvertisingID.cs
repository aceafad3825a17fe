using System;
using UnityEngine;

/// <summary>
/// The device's advertising id, sent with logins and purchase reports. Init obtains it once and
/// keeps it; until then getAdvertisingID returns an empty string.
/// Without a platform advertising service the id is a Guid made on first run and kept in
/// PlayerPrefs, so it stays the same across runs.
/// </summary>
public static class AdvertisingID
{
    const string ADVERTISING_ID_PREFS_KEY = "_advertising_id";

    private static string advertisingId = string.Empty;

    public static void Init()
    {
        if (!string.IsNullOrEmpty(advertisingId))
        {
            return;
        }

        string id = PlayerPrefs.GetString(ADVERTISING_ID_PREFS_KEY, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(ADVERTISING_ID_PREFS_KEY, id);
            PlayerPrefs.Save();
        }

        advertisingId = id;
        Debug.Log("AdvertisingID: " + advertisingId);
    }

    public static string getAdvertisingID()
    {
        return advertisingId;
    }
}
