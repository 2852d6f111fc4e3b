/*
 * Controls the menu layer: it tracks the current submenu and its exit button text, drives a fade
 * animation from fadeTime, and refreshes and updates every registered submenu. Open and close
 * requests are queued and applied in LateUpdateManual, which MainManager calls at the end of its
 * LateUpdate, and the menu events fire there. While a fade is in progress, BLOCK_CONTROL reports
 * input as locked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using System.Collections.Generic;
 
class MenuManager : StaticField<MenuManager>
{
    //Items
    public GameObject ExitScreen;
    public Animator FadeAnimator;
    public Text ButtonExitText;
    public Menu_MAINMENU mainMenuWindows;
    internal static int FadeAnimatorHash;

    private ISubMenu _currentMenuState;
    /// <summary>
    /// Setting it rewrites the exit button: the main menu with no escape handlers shows Exit, other
    /// menus show Back, and Menu_MAPPARAMS with SETAPPLY or Menu_TOUR_NAMES show Apply.
    /// </summary>
    internal ISubMenu currentMenuState
    {
        get { return _currentMenuState; }
        set
        {
            _currentMenuState = value;
            ButtonExitText.text = value is Menu_MAINMENU ? !MainManager.get.escapeStack.ContainsKey(_currentMenuState) ? TextManager.get.BUTTON_EXIT : TextManager.get.BUTTON_BACK : TextManager.get.BUTTON_BACK;
            if ((value is Menu_MAPPARAMS && (value as Menu_MAPPARAMS).SETAPPLY) || value is Menu_TOUR_NAMES)
                ButtonExitText.text = TextManager.get.BUTTON_APPLY;
        }
    }
    /// <summary>
    /// fadeTime 0 is fully open and 1 is fully closed. Control is locked when the current menu
    /// isn't open or the fade is more than 0.05 from its target.
    /// </summary>
    internal bool BLOCK_CONTROL { get { return !currentMenuState.isOpenSet || (_isOpen && fadeTime > 0.05f) || (_isOpen == false && fadeTime < 0.95f); } }
    private bool lockOverflow = false;
    private bool _isOpen = true;
    internal float fadeTime = 0.65f;
    private float cacheFade = -1;
    private System.Action lateAction;
    void Awake()
    {
        if (!mainMenuWindows.gameObject.activeInHierarchy)
            mainMenuWindows.gameObject.SetActiveFix(true, true);
        base.Awake();
    }
    void AwakeManual()
    {
        AnimBeh ab = FadeAnimator.GetComponent<AnimBeh>();
        if (ab)
            Destroy(ab);
        FadeAnimator.gameObject.SetActiveFix(true, true);
        FadeAnimator.SetFloat("Speed", 0);
    }
    void Start()
    {
        FadeAnimatorHash = Animator.StringToHash("ANIM1");
    }
    internal void RefreshWindows() { RefreshWindows(-1); }
    internal void RefreshWindows(string arg0) { RefreshWindows(-1); }
    internal void RefreshWindows(int arg0)
    {
        // lockOverflow stops re-entrant refreshes triggered from inside RefrasheStates.
        if (lockOverflow)
            return;
        if (SessionManager.get.SessionLaunch)
            return;
        lockOverflow = true;
        foreach (var item in SubMenus)
        {
            if (!item.gameObject.activeInHierarchy)
                continue;
            item.RefrasheStates();
        }
        lockOverflow = false;
    }
    public void CloseCurrent()
    {
        if (MainManager.get.CheckEscape(currentMenuState))
            return;
        currentMenuState.BackAction();
    }
    /// <summary>
    /// Keeps reporting open until the closing fade passes 0.9, so Escape routing treats a closing
    /// menu as still open.
    /// </summary>
    internal bool isOpen { get { return _isOpen || fadeTime < 0.9f; } set {
            // A repeated request is ignored unless a change is already queued. Opening refreshes
            // the current menu at once, while the events and _isOpen apply later in
            // LateUpdateManual, and the last request in a frame wins.
            if (_isOpen == value && lateAction == null)
                return;
            if (value)
            {
                    _currentMenuState.RefrasheStates();
            }
            lateAction = () => {

                if (value)
                {
                    RefreshWindows(-1);
                    EventsManager.get.OtherEvents.OnMenuOpen(this, null);
                }
                else
                    EventsManager.get.OtherEvents.OnMenuClose(this, null);
                _isOpen = value; 
            };
        } }

    private void Update()
    {

        // Moves one unit per second, so a full fade takes about one second.
        fadeTime = Mathf.MoveTowards(fadeTime, _isOpen ? 0 : 1, Time.deltaTime);
        // Once the fade has settled at 0 or 1 and that value was already played, the animator is
        // switched off until the next fade.
        if (cacheFade == 0f || cacheFade == 1f)
        {
            if (fadeTime == cacheFade)
                FadeAnimator.enabled = false;
        }
        if (!FadeAnimator.enabled && fadeTime > 0f && fadeTime < 1f)
            FadeAnimator.enabled = true;
        if (FadeAnimator.gameObject.activeInHierarchy && FadeAnimator.enabled)
        {
            FadeAnimator.Play(FadeAnimatorHash, 0, fadeTime);
            cacheFade = fadeTime;
        }
        foreach (var item in SubMenus)
        {
            item._Update();
        }
    }

    internal System.Collections.Generic.List<ISubMenu> SubMenus = new System.Collections.Generic.List<ISubMenu>();

    internal void LateUpdateManual()
    {
        if (lateAction != null)
        {
            lateAction();
            lateAction = null;
        }
    }
}
