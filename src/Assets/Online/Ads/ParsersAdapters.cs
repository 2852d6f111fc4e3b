/*
 * Two implementations of IAbstractParser. EmptyParser accepts every call and every subscription
 * without any effect. BannerViewParser wraps a GoogleMobileAds BannerView: it passes event
 * subscriptions straight to the banner and forwards Destroy to it, while its Show, Hide and LoadAd
 * are empty and its flags and layout properties are plain storage.
 */
using System;
using GoogleMobileAds.Api;

    internal class EmptyParser : IAbstractParser
  {
    public void Destroy()
    {
    }

    public void Show()
    {
    }

    public void Hide()
    {
    }

    public void LoadAd(object args)
    {
    }

    public bool IsLoad { get; set; }

    public bool IsOnScreen { get; set; }

    public event EventHandler<EventArgs> OnAdLoaded;

    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    public event EventHandler<EventArgs> OnAdOpening;

    public event EventHandler<EventArgs> OnAdClosed;

    public event EventHandler<EventArgs> OnAdLeavingApplication;


    public GoogleMobileAds.Api.AdPosition position { get; set; }

    public GoogleMobileAds.Api.AdSize adSize { get; set; }

  }

  internal class BannerViewParser : IAbstractParser
  {
    /// <summary>
    /// The banner given to the constructor. Every event accessor and Destroy act on it, so it must
    /// not be null when they are used.
    /// </summary>
    internal BannerView admob;
    internal BannerViewParser(BannerView banner)
    {
      admob = banner;
    }

    /// <summary>
    /// Adding or removing a handler here changes the banner's own event. Handlers therefore run
    /// when the banner raises it, and removal needs the same delegate that was added.
    /// </summary>
    public event EventHandler<EventArgs> OnAdLoaded
    {
      add { admob.OnAdLoaded += value; }
      remove { admob.OnAdLoaded -= value; }
    }

    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad
    {
      add { admob.OnAdFailedToLoad += value; }
      remove { admob.OnAdFailedToLoad -= value; }
    }

    public event EventHandler<EventArgs> OnAdOpening
    {
      add { admob.OnAdOpening += value; }
      remove { admob.OnAdOpening -= value; }
    }

    public event EventHandler<EventArgs> OnAdClosed
    {
      add { admob.OnAdClosed += value; }
      remove { admob.OnAdClosed -= value; }
    }

    public event EventHandler<EventArgs> OnAdLeavingApplication
    {
      add { admob.OnAdLeavingApplication += value; }
      remove { admob.OnAdLeavingApplication -= value; }
    }

    public void Destroy()
    {
      admob.Destroy();
    }

    public void Show()
    {
    }

    public void Hide()
    {
    }

    public void LoadAd(object args)
    {
    }

    public bool IsLoad { get; set; }

    public bool IsOnScreen { get; set; }

    public GoogleMobileAds.Api.AdPosition position { get; set; }

    public GoogleMobileAds.Api.AdSize adSize { get; set; }
  }
