// A banner behind BANNER_ADAPTER (an AdMob banner view or an empty one).
using System;
using GoogleMobileAds.Api;

internal interface IAbstractParser
{
    void Destroy();
    void Show();
    void Hide();
    void LoadAd(object args);
    bool IsLoad { get; set; }
    bool IsOnScreen { get; }
    AdPosition position { get; set; }
    AdSize adSize { get; set; }
    event EventHandler<EventArgs> OnAdLoaded;
    event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    event EventHandler<EventArgs> OnAdOpening;
    event EventHandler<EventArgs> OnAdClosed;
    event EventHandler<EventArgs> OnAdLeavingApplication;
}
