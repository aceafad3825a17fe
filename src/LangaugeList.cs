/// <summary>
/// The languages the configuration offers, set by the splash screen when the configuration
/// loads. defaultLang is the locale used until the player picks one.
/// </summary>
public static class LangaugeList
{
    public static ConfigBig.Languages langaugeList;

    /// <summary>
    /// "en" until the configuration names its own default.
    /// </summary>
    public static string defaultLang = "en";
}
