/*
 * Drives the in-game banner through the BANNER_ADAPTER wrapper. AwakeManual subscribes to session,
 * window and editor events; opening a session installs _updaterGame, which Update runs every frame
 * until the session closes. The banner is created hidden, is recreated when its size or anchor
 * changes or after a load failure, and is shown or hidden each frame according to GameLaunch. A
 * Text under GAME_ERROR_BANNER shows while a load has failed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

internal class TopBanner : StaticField<TopBanner>
{
    /// <summary>
    /// Set by the window open and close events and copied into winOpen in LateUpdate, after every
    /// Update of the frame, so GameLaunch reads a value that stays fixed for the whole next frame.
    /// </summary>
    bool canSetWinOpen;

    string gameID;
    GoogleMobileAds.Api.AdSize gameSIZE;
    BANNER_ADAPTER GAME_BANNER;
    GoogleMobileAds.Api.AdPosition? lastAnchor;
    float bannerTimerUpdate;
    bool wasRecreate;

    public RectTransform GAME_ERROR_BANNER;
    bool winOpen;

    public RectTransform EDITRO_ERROR_BANNER;
    BANNER_ADAPTER EDITOR_BANNER;

    Action updater;

    /// <summary>
    /// This has to run before any session opens, because the handlers it attaches set updater and
    /// the window flag; both error banner objects start hidden.
    /// </summary>
    void AwakeManual()
    {
        //work with event Manager
        StaticField<EventsManager>.get.OtherEvents.OnSessionOpen += OnSessionOpen;
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsReady += OnAllLevelsReady;
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;
        StaticField<EventsManager>.get.OtherEvents.OnShowPREWIN += OnShowPrewin;
        StaticField<WindowsManager>.get.OnOpen += OnOpen;
        StaticField<WindowsManager>.get.OnClose += OnClose;
        StaticField<EventsManager>.get.OtherEvents.OnEditorOpen += OnEditorOpen;
        StaticField<EventsManager>.get.OtherEvents.OnEditorClose += OnEditorClose;

        //work with editor banner
        EDITRO_ERROR_BANNER.gameObject.SetActiveFix(false);

        //work with reg banner 
        GAME_ERROR_BANNER.gameObject.SetActiveFix(false);
    }

    void OnClose()
    {
        canSetWinOpen = false;
    }

    void OnOpen()
    {
        canSetWinOpen = true;
    }

    void OnAllLevelsReady(object sender, EventArgs eventArgs)
    {

    }

    internal void Create_GAME_BANNER(GoogleMobileAds.Api.AdSize size, GoogleMobileAds.Api.AdPosition anchor)
    {
        // A size of 80 or taller picks the large unit id; id and size are stored so that
        // recreation in GAME_BANNER_Position reuses them, so this must run before the first
        // positioning.
        gameID = size.Height >= 80 ? "YOUR_ADMOB_BANNER_UNIT_ID_LARGE" : "YOUR_ADMOB_BANNER_UNIT_ID_SMALL";
        gameSIZE = size;

        lastAnchor = anchor;
        // A banner of another size is destroyed here, and GAME_BANNER_Position then builds the
        // replacement.
        if (GAME_BANNER != null && GAME_BANNER.adSize != size)
        {
            GAME_BANNER.Hide();
            GAME_BANNER.Destroy();
            GAME_BANNER = null;
        }

        // The Text at child index 2 is the failure message; it is hidden whenever a new banner is
        // requested.
        Text t = GAME_ERROR_BANNER.transform.GetChild(2).GetComponent<Text>();
        t.gameObject.SetActiveFix(false);
        GAME_BANNER_Position(anchor);
    }

    internal void GAME_BANNER_Position(GoogleMobileAds.Api.AdPosition anchor)
    {
        lastAnchor = anchor;

        Text t = GAME_ERROR_BANNER.transform.GetChild(2).GetComponent<Text>();

        // Moving to another anchor also discards the banner, so a new one is built at the
        // requested position.
        if (GAME_BANNER != null && GAME_BANNER.position != anchor)
        {
            GAME_BANNER.Hide();
            GAME_BANNER.Destroy();
            GAME_BANNER = null;
            t.gameObject.SetActiveFix(false);
        }

        if (GAME_BANNER == null)
        {
            var ban = CREATE_HIDDEN_BANNER(gameID, gameSIZE, anchor);
            GAME_BANNER = ban;
            // On failure the text is shown and GAME_BANNER is cleared, so the next _updaterGame
            // run creates and loads a fresh banner.
            ban.OnAdFailedToLoad += delegate
                            {
                                t.gameObject.SetActive(true);
                                ban.Destroy();
                                ban = null;

                                GAME_BANNER = null;
                            };
            ban.OnAdLoaded += (sender, args) => { t.gameObject.SetActiveFix(false); };
            ban.LoadAd(BANNER_ADAPTER.GetRequest());
        }
    }

    BANNER_ADAPTER CREATE_HIDDEN_BANNER(string id, GoogleMobileAds.Api.AdSize size, GoogleMobileAds.Api.AdPosition anchor)
    {
        var newBan = BANNER_ADAPTER.GenerateBanner(id, size, anchor, BANS.ADMOB);
        // Each banner hides itself once loaded; within this class only _updaterGame calls Show.
        newBan.OnAdLoaded += (sender, args) => newBan.Hide();
        return newBan;
    }

    void OnShowPrewin(object sender, EventArgs eventArgs)
    {
        if (GAME_BANNER != null)
            GAME_BANNER.Hide();
    }

    #region UPDATE
    void OnSessionOpen(object sender, SessionData sessionData)
    {
        updater = _updaterGame;
        GAME_ERROR_BANNER.gameObject.SetActiveFix(true);
    }

    /// <summary>
    /// Stops the per-frame updating and hides the banner without destroying it, so a later
    /// session's updater can show it again once GameLaunch allows.
    /// </summary>
    void OnSessionClose(object sender, EventArgs eventArgs)
    {
        wasRecreate = false;
        updater = null;
        GAME_ERROR_BANNER.gameObject.SetActiveFix(false);

        if (GAME_BANNER != null)
            GAME_BANNER.Hide();
    }

    void LateUpdate()
    {
        winOpen = canSetWinOpen;
    }

    bool GameLaunch()
    {
        // True when the game is not over and the menu is closed; a Center banner also needs no
        // open window, while other anchors ignore windows. Callers must make sure lastAnchor has a
        // value.
        return !StaticField<SessionManager>.get.GameOver && !StaticField<MenuManager>.get.isOpen && ((!winOpen && lastAnchor.Value == GoogleMobileAds.Api.AdPosition.Center) || lastAnchor.Value != GoogleMobileAds.Api.AdPosition.Center);
    }

    void _updaterGame()
    {
        if (lastAnchor == null)
            return;

        if (GAME_BANNER == null)
            GAME_BANNER_Position(lastAnchor.Value);

        // The banner is shown only after it has loaded and while it is off screen; the hide check
        // below runs only for a visible banner.
        if (GAME_BANNER != null && GAME_BANNER.IsLoad && !GAME_BANNER.IsOnScreen && GameLaunch())
            GAME_BANNER.Show();

        if (GAME_BANNER == null || !GAME_BANNER.IsOnScreen)
            return;

        if (!GameLaunch())
        {
            GAME_BANNER.Hide();
            return;
        }

    }
    #endregion

    #region EDITOR
    void OnEditorOpen(object sender, EventArgs eventArgs)
    {
    }

    private void CreateEditorBanner()
    {

    }

    void OnEditorClose(object sender, EventArgs eventArgs)
    {
        EDITRO_ERROR_BANNER.gameObject.SetActiveFix(false);
        if (EDITOR_BANNER != null)
            EDITOR_BANNER.Destroy();
    }

    void _updateEditor()
    {
        if (EDITOR_BANNER == null)
        {
            EDITRO_ERROR_BANNER.gameObject.SetActiveFix(true);
            CreateEditorBanner();
        }
    }
    #endregion


    void Update()
    {
        if (updater != null)
            updater();
    }
}

/// <summary>
/// Wraps an ad object behind IAbstractParser: a null input gets an EmptyParser, a GoogleMobileAds
/// BannerView gets a BannerViewParser, and any other type leaves banner null.
/// </summary>
class BANNER_ADAPTER
{
    internal BANS Type;
    internal IAbstractParser banner;

    internal BANNER_ADAPTER(object inban, BANS Type)
    {
        if (inban == null)
            banner = new EmptyParser();

        if (inban is GoogleMobileAds.Api.BannerView)
            banner = new BannerViewParser((GoogleMobileAds.Api.BannerView) inban);

        this.Type = Type;
    }

    /// <summary>
    /// Destroy, Show, Hide and LoadAd do nothing when banner is null; the property and event
    /// accessors below use banner directly, while IsLoaded and IsOnScreen report false for null.
    /// </summary>
    internal void Destroy()
    {
        if (banner == null)
            return;

        banner.Destroy();
    }

    internal void Show()
    {
        if (banner == null)
            return;

        banner.Show();
    }

    internal void Hide()
    {
        if (banner == null)
            return;

        banner.Hide();
    }

    internal void LoadAd(object args)
    {
        if (banner == null)
            return;

        banner.LoadAd(args);
    }

    internal GoogleMobileAds.Api.AdPosition position
    {
        get { return banner.position; }
        set { banner.position = value; }
    }

    internal GoogleMobileAds.Api.AdSize adSize
    {
        get { return banner.adSize; }
        set { banner.adSize = value; }
    }

    internal bool IsLoad
    {
        get { return banner.IsLoad; }
        set { banner.IsLoad = value; }
    }

    internal bool IsLoaded
    {
        get { return banner != null && banner.IsLoad; }
    }

    internal bool IsOnScreen
    {
        get { return banner != null && banner.IsOnScreen; }
    }

    public event EventHandler<EventArgs> OnAdLoaded
    {
        add { banner.OnAdLoaded += value; }
        remove { banner.OnAdLoaded -= value; }
    }

    public event EventHandler<GoogleMobileAds.Api.AdFailedToLoadEventArgs> OnAdFailedToLoad
    {
        add { banner.OnAdFailedToLoad += value; }
        remove { banner.OnAdFailedToLoad -= value; }
    }

    public event EventHandler<EventArgs> OnAdOpening
    {
        add { banner.OnAdOpening += value; }
        remove { banner.OnAdOpening -= value; }
    }

    public event EventHandler<EventArgs> OnAdClosed
    {
        add { banner.OnAdClosed += value; }
        remove { banner.OnAdClosed -= value; }
    }

    public event EventHandler<EventArgs> OnAdLeavingApplication
    {
        add { banner.OnAdLeavingApplication += value; }
        remove { banner.OnAdLeavingApplication -= value; }
    }

    /// <summary>
    /// Passes null to the constructor, so the adapter always wraps an EmptyParser tagged with
    /// banType; id, size and anchor are not used here.
    /// </summary>
    internal static BANNER_ADAPTER GenerateBanner(string id, GoogleMobileAds.Api.AdSize size, GoogleMobileAds.Api.AdPosition anchor, BANS banType)
    {
        return new BANNER_ADAPTER(null, banType);
    }

    /// <summary>
    /// Returns null, which LoadAd hands on to the parser as its argument.
    /// </summary>
    internal static BANNER_ADAPTER GetRequest()
    {
        return null;
    }
}
