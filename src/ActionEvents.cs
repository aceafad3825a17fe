using System;

/// <summary>
/// Game-wide notifications. Screens subscribe in Awake; the raisers do nothing when nobody
/// listens. A handler may unsubscribe itself while the event is being raised.
/// </summary>
public static class ActionEvents
{
    /// <summary>
    /// Raised once the configuration is loaded (and again after a logout brings the game back).
    /// </summary>
    public static event Action OnLoadGameData;

    /// <summary>
    /// Raised when the player logs out; screens clear their data.
    /// </summary>
    public static event Action OnLogoutPlayer;

    /// <summary>
    /// Raised after the locale code changed.
    /// </summary>
    public static event Action OnLanguageChanged;

    /// <summary>
    /// Raised when a chest's timer has run out and its reward can be collected.
    /// </summary>
    public static event Action OnChestRewardIsAvailable;

    public static void LoadGameData()
    {
        Action handler = OnLoadGameData;
        if (handler != null)
        {
            handler();
        }
    }

    public static void LogoutPlayer()
    {
        Action handler = OnLogoutPlayer;
        if (handler != null)
        {
            handler();
        }
    }

    public static void LanguageChanged()
    {
        Action handler = OnLanguageChanged;
        if (handler != null)
        {
            handler();
        }
    }

    public static void ChestRewardIsAvailable()
    {
        Action handler = OnChestRewardIsAvailable;
        if (handler != null)
        {
            handler();
        }
    }
}
