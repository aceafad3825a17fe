// Stand-in for the Google Mobile Ads mediation adapters (AppLovin, Vungle, IronSource, UnityAds): they take the consent and extras they are given; no ad network is behind them.
namespace GoogleMobileAds.Api.Mediation.AppLovin
{
    public static class AppLovin
    {
        public static void SetHasUserConsent(bool hasUserConsent) { }
    }
}

namespace GoogleMobileAds.Api.Mediation.Vungle
{
    public enum VungleConsent { ACCEPTED = 1, DENIED = 2 }

    public static class Vungle
    {
        public static void UpdateConsentStatus(VungleConsent consentStatus) { }
    }

    public class VungleInterstitialMediationExtras
    {
        public void SetAllPlacements(string[] placements) { }
    }

    public class VungleRewardedVideoMediationExtras
    {
        public void SetAllPlacements(string[] placements) { }
    }
}

namespace GoogleMobileAds.Api.Mediation.IronSource
{
    public static class IronSource
    {
        public static void SetConsent(bool consent) { }
    }
}

namespace GoogleMobileAds.Api.Mediation.UnityAds
{
    /// <summary>Imported by the game, nothing of it called.</summary>
    public static class UnityAds
    {
    }
}
