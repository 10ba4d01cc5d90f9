/*
 * Stand-in for the Google Mobile Ads SDK: the two types that the ads interfaces in src/ name.
 * Nothing calls a member of either, so both are empty.
 */
namespace GoogleMobileAds.Api
{
    public class AdSize
    {
    }

    public class AdRequest
    {
    }
}
