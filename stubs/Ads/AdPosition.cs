// Stand-in for GoogleMobileAds.Api.AdPosition (AdMob plugin): where a banner is anchored.
namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Top,
		Center
	}
}
