using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    internal interface IGoogleMobileAdsInterstitialClient
    {
        // This function creates an interstitial ad.
        void CreateInterstitialAd(string adUnitId);

        void LoadAd(AdRequest request);

        // This function returns true if the interstitial ad has loaded.
        bool IsLoaded();

        // This function presents the interstitial ad on the screen.
        void ShowInterstitial();

        void DestroyInterstitial();

        // Sets params to use for purchasing from an Interstitial ad
        void SetInAppPurchaseParams(IInAppPurchaseListener listener, string androidPublicKey);
    }
}
