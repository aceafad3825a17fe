using UnityEngine;

namespace ThirdParty.Mediation
{
    /// <summary>
    /// Full-screen placement that advertises the studio's own promoted game. LoadInterstitial
    /// fetches the promotion and caches its pictures ahead of time; once loaded it is not fetched
    /// again.
    /// </summary>
    public static class CrossPromoInterstitial
    {
        private static bool isLoading;
        private static bool isLoaded;

        public static void LoadInterstitial()
        {
            if (isLoading || isLoaded)
                return;

            isLoading = true;
            CrossPromo.LoadPromotion((item) =>
            {
                isLoading = false;
                isLoaded = item != null;

                Debug.Log(isLoaded ? "CrossPromoInterstitial: loaded " + item.name : "CrossPromoInterstitial: nothing to show");
            });
        }
    }
}
