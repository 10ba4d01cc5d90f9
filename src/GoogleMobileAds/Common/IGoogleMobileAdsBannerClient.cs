using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    internal interface IGoogleMobileAdsBannerClient
    {
        // This function creates a banner view.
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        void LoadAd(AdRequest request);

        // This function shows the banner view on the screen.
        void ShowBannerView();

        // This function hides the banner view.
        void HideBannerView();

        void DestroyBannerView();
    }
}
