// Stand-in for GoogleMobileAds.Api.AdFailedToLoadEventArgs (AdMob plugin): arguments of a failed banner load.
using System;

namespace GoogleMobileAds.Api
{
	public class AdFailedToLoadEventArgs : EventArgs
	{
	}
}
