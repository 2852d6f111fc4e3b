/*
 * Main menu panel. Its Awake activates every sibling sub-menu so they can initialise and register.
 * RefrasheStates runs whenever the panel becomes centred: it sets the highlight markers from
 * PlayerPrefs and syncs the player-count drop-down into SessionManager.MenuStates. It also enables
 * Continue when a saved adventure can be resumed. Button handlers reach the other panels either by
 * changing their Pos or through OpenWindow, and Back saves and quits the application.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class Menu_MAINMENU : SubMenu<Menu_MAINMENU>
{
    #region MAINMENU
    public GameObject ShopButton;
    public GameObject adventureObject;
    public GameObject sopHighObj;
    public AudioSource WelcomeAudio;
    public bool welcomeWas;
    public Text TranslateText;
    public Animator MainAnimator;
    public ButtonOverride ButtonAdventureNew;
    public ButtonOverride ButtonAdventureContinue;
    public ButtonOverride ButtonTimeChallange;
    public ButtonOverride ButtonFreeStyle;
    public ButtonOverride ButtonTournament;
    public DropDownOverride DropMultyPlayer;
    public Text Text_ContinueScore;
    public Text Text_ContinueLeveIndex;
    private static bool _MainAnimEnable = true;

    internal static bool MainAnimEnable
    {
        // The animator runs only while the flag is set and the adventure menu is not centred.
        get { return _MainAnimEnable && !Menu_ADVENTURE.get.CenterPos; }
        set
        {
            _MainAnimEnable = value;
            // The value is stored even when no main menu instance exists yet; the animator is
            // refreshed only if one does.
            if (Menu_MAINMENU.get != null)
                Menu_MAINMENU.get.RefreshAnimatorState();
        }
    }

    internal void RefreshAnimatorState()
    {
        MainAnimator.enabled = MainAnimEnable;
    }

    internal void Awake()
    {
        // The true argument includes inactive children. Activating them lets Unity run their Awake
        // and Start, and Start adds each one to MenuManager.SubMenus.
        foreach (var subMenu in transform.parent.GetComponentsInChildren<ISubMenu>(true))
        {
            subMenu.gameObject.SetActiveFix(true,true);
        }
        base.Awake();
    }

    public void OpenShop()
    {
        // Any stored value counts, because RefrasheStates checks only HasKey; writing 0 still
        // hides the shop highlight.
        PlayerPrefs.SetInt("SHOP_HIGH", 0);
        PlayerPrefs.Save();
        ShopWindow.get.Open(this, string.Empty);
    }

    void Update()
    {
        // The banner is checked only while this panel is centred, nearly settled and is
        // MenuManager's current menu.
        bool condition =
            Pos == SubMenuPos.Center && fadeTime < 0.1f && ReferenceEquals(MenuManager.get.currentMenuState, this);
        if (condition && Menu_ADVENTURE.get.IntroComplete())
            AdsManager.get.CheckShowMenuBanner();

        // The welcome sound is considered once, after the MenuManager fade drops to 0.1 or below.
        // welcomeWas is set even when sound is off, so it never plays later.
        if (welcomeWas || MenuManager.get.fadeTime > 0.1f) return;
        if (PlayerPrefs.HasKey("SET_sound") && PlayerPrefs.GetInt("SET_sound") == 1)
        {
            WelcomeAudio.Play();
        }
        welcomeWas = true;
    }

    internal void AwakeManual()
    {
        this.RefreshAnimatorState();
        // Sound is switched off only around the Pos assignment, so the first centring is silent
        // but still refreshes and registers this panel. A fadeTime of 0 snaps the panel to the
        // centre without sliding.
        enableSound = false;
        Pos = SubMenuPos.Center;
        enableSound = true;
        fadeTime = 0;
    }

    protected override void RefrasheStates()
    {
        ShopButton.SetActive(PlayerPrefs.HasKey("Shop"));
        adventureObject.SetActive(!PlayerPrefs.HasKey("ADV_HIGH"));
        sopHighObj.SetActive(!PlayerPrefs.HasKey("SHOP_HIGH"));
        var sessionStruct = SessionManager.get.MenuStates;

        // The options are filled only once, and the saved index is restored the first time.
        if (!DropMultyPlayer.wasInit)
        {
            DropMultyPlayer.SetDropList(new[] {TextManager.get.PLAYER1, TextManager.get.PLAYER2, TextManager.get.PLAYER3, TextManager.get.PLAYER4}, null);
            DropMultyPlayer.SetValueIndex(sessionStruct.DEF_PlayerCountIndex);
        }

        if (Pos == SubMenuPos.Center)
            MenuManager.get.ButtonExitText.text = TextManager.get.BUTTON_EXIT;

        // The selected index is kept only if its option text starts with a digit; otherwise 1 is
        // stored.
        sessionStruct.DEF_PlayerCountIndex = DropMultyPlayer.dropDown.options[DropMultyPlayer.dropDown.value].text[0].IsNumeric() ? DropMultyPlayer.dropDown.value : 1;
        SessionManager.get.MenuStates = sessionStruct;

        TranslateText.text = PlayerPrefs.GetString("lang");
        // Continue stays disabled unless LastPole is saved and GetContinue finds it (it returns
        // something other than -1).
        ButtonAdventureContinue.interactable = false;
        if (PlayerPrefs.HasKey("LastPole"))
        {
            var poleName = PlayerPrefs.GetString("LastPole");
            int find = Menu_ADVENTURE.get.GetContinue(poleName);
            if (find != -1)
            {
                ButtonAdventureContinue.interactable = true;
                Text_ContinueLeveIndex.text = Menu_ADVENTURE.get.LevelsWindow.GetPoleNameText(poleName);
            }
        }

        // Index 0 is single player, as AdventureFreeStyle also treats it. A tournament needs more
        // than one player; the time challenge allows only one.
        ButtonTournament.interactable = DropMultyPlayer.dropDown.value != 0;
        ButtonTimeChallange.interactable = DropMultyPlayer.dropDown.value == 0;
    }

    public void AdventureOpen()
    {
        if (!PlayerPrefs.HasKey("ADV_HIGH"))
        {
            // Setting the key hides the adventure highlight from the next refresh onwards.
            PlayerPrefs.SetInt("ADV_HIGH", 1);
            PlayerPrefs.Save();
        }
        Menu_ADVENTURE.get.OPEN();
    }

    public void AdventureContinue()
    {
        MainManager.get.EventBraker(null, null);
        Menu_ADVENTURE.get.OPEN();
        // The adventure panel is explicitly activated before StartContinue runs.
        Menu_ADVENTURE.get.gameObject.SetActive(true);
        Menu_ADVENTURE.get.StartContinue();
    }

    public void AdventureTimeChallange()
    {
        // Centring the time challenge panel triggers its own refresh and makes it the current
        // menu. First throws if that panel has not registered.
        Pos = SubMenuPos.Left;
        MenuManager.get.SubMenus.First(s => s is Menu_TIMECHALLANGE).Pos = SubMenuPos.Center;
    }

    public void AdventureFreeStyle()
    {
        ISubMenu findNext = MenuManager.get.SubMenus.First(s => s is Menu_FREESTYLE);
        // A single player goes straight to free style with a one-element default player array.
        // More players go through the split-screen panel, with free style as the forward target.
        if (SessionManager.get.MenuStates.DEF_PlayerCountIndex == 0)
        {
            findNext.SendData = new ActivePlayersSortData() { PlayersList = new ActivePlayers[] { default(ActivePlayers) } };
            findNext.OpenWindow(this, null, null);
        }
        else
        {
            Menu_2PLAYERS_SpleetScreen.get.SendData = Menu_2PLAYERS_SpleetScreen.get.GetPlayerArray();
            Menu_2PLAYERS_SpleetScreen.get.OpenWindow(this, findNext, true);
        }
    }

    public void AdventureFreeTournament()
    {
        Menu_2PLAYERS_SpleetScreen.get.SendData = Menu_2PLAYERS_SpleetScreen.get.GetPlayerArray();
        // A tournament always goes through player selection, with the tour type panel as the
        // forward target.
        Menu_2PLAYERS_SpleetScreen.get.OpenWindow(this, Menu_TOUR_TYPE.get, false);
    }

    protected override void _BackAction()
    {
        // Session data is saved before the application quits.
        SessionManager.get.SAVE_DATA_FULL();
        Application.Quit();
    }
    #endregion
}
