// Stand-in for the Google Mobile Ads mediation adapters (AppLovin, Vungle, IronSource, UnityAds): they keep the consent and extras they are given.
using System.Collections.Generic;

namespace GoogleMobileAds.Api.Mediation
{
    public abstract class MediationExtras
    {
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
    }
}

namespace GoogleMobileAds.Api.Mediation.AppLovin
{
    public static class AppLovin
    {
        public static bool? HasUserConsent { get; private set; }
        public static void SetHasUserConsent(bool hasUserConsent) => HasUserConsent = hasUserConsent;
    }
}

namespace GoogleMobileAds.Api.Mediation.Vungle
{
    public enum VungleConsent { ACCEPTED = 1, DENIED = 2 }

    public static class Vungle
    {
        public static VungleConsent? ConsentStatus { get; private set; }
        public static void UpdateConsentStatus(VungleConsent consentStatus) => ConsentStatus = consentStatus;
    }

    public class VungleInterstitialMediationExtras : MediationExtras
    {
        public void SetAllPlacements(string[] placements) => Extras["allPlacements"] = string.Join(",", placements);
    }

    public class VungleRewardedVideoMediationExtras : MediationExtras
    {
        public void SetAllPlacements(string[] placements) => Extras["allPlacements"] = string.Join(",", placements);
    }
}

namespace GoogleMobileAds.Api.Mediation.IronSource
{
    public static class IronSource
    {
        public static bool? Consent { get; private set; }
        public static void SetConsent(bool consent) => Consent = consent;
    }
}

namespace GoogleMobileAds.Api.Mediation.UnityAds
{
    /// <summary>Imported by the game, nothing of it called.</summary>
    public static class UnityAds
    {
    }
}
