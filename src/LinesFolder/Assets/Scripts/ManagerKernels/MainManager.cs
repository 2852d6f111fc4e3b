/*
 * Drives the per-frame game loop. Each Update handles the Escape key through a priority chain,
 * raycasts newly begun world touches onto touchable objects, steps the queued predicate actions,
 * feeds delta times to every current game and finally drops ended touches. MyTouchModule keeps up
 * to six touches mapped to Input touch indices; RegistrateTouches fills it and CleanToches empties
 * it. Predicate actions added through AddPredAction run once per frame until their exit condition
 * holds or EventBraker cancels them all. Input is switched off while the menu blocks control, an
 * error is flagged, or start-up has not yet activated the manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Assets.Online;
using static MyTouchModule;
using UnityEngine.EventSystems;
using UnityEngine.UI;

class MainManager : StaticField<MainManager>
{
    public UIDotsBox MainUI;
    public Canvas canvas;
    public RectTransform canvasRect;
    public Text VersionText;
    public GameObject[] ObjectEnableOnStart;
    public GameObject[] ObjectAwakeOnStart;
    public RewardWindow reward;
    public EventSystem UnityEventSystem;
    public StandaloneInputModule InputModule;
    public GraphicRaycaster graphicRaycaster;
    /// <summary>
    /// Set after an Escape press is handled and exposed through ESCAPE. It is cleared at the start
    /// of a later Update.
    /// </summary>
    private bool m_ESCAPE = false;
    /// <summary>
    /// True only while EventBraker runs. Every predicate action treats it as a break signal.
    /// </summary>
    private bool m_EventBraker;
    /// <summary>
    /// Invoked in Start after the AwakeManual broadcast. The default sets C_ACTIVATE, which lifts
    /// the Buttons_BLOCK lock on input.
    /// </summary>
    internal System.Action OnAfterManualStart = () => get.C_ACTIVATE = true;
    public bool BLOCK = false;
    /// <summary>
    /// Frame counter for the shutdown after an error in Update.
    /// </summary>
    private float errorTime;
    private MyTouchModule m_myTouchModule = new MyTouchModule();
    /// <summary>
    /// Input is locked while the menu blocks control (fading, or the current menu is not open),
    /// while an error is flagged, or before start-up activates the manager.
    /// </summary>
    internal bool Buttons_BLOCK { get { return MenuManager.get.BLOCK_CONTROL || DebugManager.ERROR || !C_ACTIVATE; } }
    /// <summary>
    /// Reads false whenever Buttons_BLOCK holds, so consumers only see an Escape press while input
    /// is live.
    /// </summary>
    internal bool ESCAPE
    {
        get
        {
            return !Buttons_BLOCK && m_ESCAPE;
        }
        set
        {
            m_ESCAPE = value;
        }
    }
    /// <summary>
    /// Objects in ObjectAwakeOnStart get their IAwaker.Awake called, and objects in
    /// ObjectEnableOnStart are activated, all before base.Awake runs.
    /// </summary>
    private void Awake()
    {
        reward.Awake();
        wasInit = false;
        Screen.fullScreen = true;
        foreach (var obj in ObjectAwakeOnStart)
        {
            obj.GetInterface<IAwaker>().Awake();
        }
        foreach (var obj in ObjectEnableOnStart)
        {
            obj.gameObject.SetActive(true);
        }
        base.Awake();
    }
    private void OnDestroy()
    {
        // wasInit is static, so clearing it here lets a later MainManager instance run Start's
        // one-time setup again.
        wasInit = false;
    }
    private void Start()
    {
        // Only the first Start after wasInit is cleared performs the setup.
        if (wasInit)
            return;
        wasInit = true;
        Input.multiTouchEnabled = true;

        MyRandom.Init();
        // -1 is SleepTimeout.NeverSleep, which keeps the screen from dimming.
        Screen.sleepTimeout = -1;
        canvas.pixelPerfect = false;

        ScriptExtensions.InvokeInAllObjects("AwakeManual");

        OnAfterManualStart.Invoke();

        MenuManager.get.RefreshWindows(-1);

        DAILYREWARDS.get.CallOnLoad();
        DAILYADS.get.CallOnLoad();
    }
    private void AwakeManual()
    {
        // Opening or closing a session or the menu cancels all pending predicate actions and ends
        // the current touches.
        EventsManager.get.OtherEvents.OnSessionOpen += EventBraker;
        EventsManager.get.OtherEvents.OnSessionClose += EventBraker;
        EventsManager.get.OtherEvents.OnMenuOpen += EventBraker;
        EventsManager.get.OtherEvents.OnMenuClose += EventBraker;
        EventsManager.get.OtherEvents.OnAllLevelsLoaded += OnAllLevelsLoaded;
        UnityEventSystem.useGUILayout = false;
    }
    private void OnAllLevelsLoaded(object sender, EventArgs eventArgs)
    {
        var raycast = Physics2D.Raycast(Vector3.zero, Vector3.forward, 100, 1 << LayerMask.NameToLayer("GameObject"));
    }

    internal void Range()
    {
        throw new System.ArgumentOutOfRangeException();
    }

    internal void RegistrateTouches()
    {
        m_myTouchModule.RegisterToches();
    }
    /// <summary>
    /// Per-menu stacks of escape handlers, where the last one added handles Escape first. These two
    /// methods remove a key once its list empties, so a key they leave present has at least one
    /// handler.
    /// </summary>
    internal Dictionary<ISubMenu, List<ESCAPECALLER>> escapeStack = new Dictionary<ISubMenu, List<ESCAPECALLER>>();
    internal void AddEscaper(ISubMenu key, ESCAPECALLER value)
    {
        if (!escapeStack.ContainsKey(key))
            escapeStack.Add(key, new List<ESCAPECALLER>());
        escapeStack[key].Add(value);
    }
    internal void RemoveEscaper(ISubMenu key, ESCAPECALLER value)
    {
        if (!escapeStack.ContainsKey(key))
            return;
        escapeStack[key].Remove(value);
        if (escapeStack[key].Count == 0)
        {
            escapeStack.Remove(key);
        }
    }
    /// <summary>
    /// Runs only the newest handler for the menu and reports whether one existed.
    /// MenuManager.CloseCurrent uses this before falling back to the menu's own BackAction.
    /// </summary>
    internal bool CheckEscape(ISubMenu current)
    {
        if (escapeStack.ContainsKey(current))
        {
            escapeStack[current][escapeStack[current].Count - 1].BackAction();
            return true;
        }
        return false;
    }
    internal bool HaveEscaper(ISubMenu current)
    {
        if (!escapeStack.ContainsKey(current))
            return false;
        return true;
    }
    /// <summary>
    /// The order of steps per frame matters: Escape handling, world touch casting, predicate action
    /// steps, game updates with delta times, then touch cleanup and UpdateAction.
    /// </summary>
    void Update()
    {
        // Drops the previous Escape flag. While input is blocked, ESCAPE reads false and the flag
        // is kept.
        if (ESCAPE)
        {
            m_ESCAPE = false;
        }

        // While an error is flagged, the rest of the frame is skipped, and the app quits once
        // errorTime passes 4. At 0.02 per frame that is about 200 frames, counted in frames rather
        // than seconds.
        if (DebugManager.ERROR)
        {
            errorTime += 0.02f;
            if (errorTime > 4)
                Application.Quit();
            return;
        }
        // Blocked input disables the UI input module and raycaster and returns early. That also
        // skips game updates, predicate actions and touch cleanup for this frame.
        if (Buttons_BLOCK || BLOCK)
        {
            InputModule.enabled = false;
            if (graphicRaycaster != null)
                graphicRaycaster.enabled = false;
            return;
        }
        else
        {
            InputModule.enabled = true;
            if (graphicRaycaster != null)
                if (graphicRaycaster.enabled == false)
                {
                    graphicRaycaster.enabled = true;
                }
        }
        // Escape is ignored while an interstitial ad is showing. Otherwise the first matching case
        // handles it: native banner, open window, video, leaving a running game when the menu is
        // closed, setup buttons, the current menu's newest escape handler, and last, closing any
        // menu except the main one.
        if (Input.GetKeyUp(KeyCode.Escape) && !AdsManager.get.InterstandShowing)
        {
            if (AdsManager.get.NativeShow)
            {
                EventBraker(this, null);
                AdsManager.get.CloseNativeBanner();
            }
            else
            if (WindowsManager.get.IsOpen)
            {
                EventBraker(this, null);
                WindowsManager.get.CloseLast();
            }
            else

            if (Video.get.Open)
            {
                Video.get.Finalizate();
            }
            else
            if(!MenuManager.get.isOpen)
            {
                if (GameManager.get.AllLevelLoad && !ResultManager.get.TakeControl)
                {
                    // Adventure sessions whose mission is not in use get a dedicated exit window.
                    // Every other session gets a generic stop-game confirmation.
                    if (GameManager.get.currentGame[0].currentSession.sessionType == SessionType.Adventure && (!GameManager.get.currentGame[0].uimanager.readyMission.USE))
                    {
                        WindowsManager.get.ShowAdventureExitWin(() =>
                        {
                            // Rechecked on confirm, because the levels or result control may have
                            // changed while the window was open.
                            if (GameManager.get.AllLevelLoad && !ResultManager.get.TakeControl)
                            {
                                EventBraker(this, null);
                                SessionManager.get.EscapeCloseLevels();
                            }
                        });
                    }
                    else
                    {
                        WindowsManager.get.ShowConformWindow(
                                                             TextManager.get.DoStopGame,
                                                             null,
                                                             () =>
                                                                               {
                                                                                   if (GameManager.get.AllLevelLoad && !ResultManager.get.TakeControl)
                                                                                   {
                                                                                       EventBraker(this, null);
                                                                                       SessionManager.get.EscapeCloseLevels();
                                                                                   }
                                                                               }
                                                             );
                    }
                }
            }
            else
            if (SetupButtons.get.open)
                SetupButtons.get.Close();

            else if (escapeStack.ContainsKey(MenuManager.get.currentMenuState))
            {
                // The newest handler for the current menu runs, then all active submenus refresh
                // to reflect the change.
                escapeStack[MenuManager.get.currentMenuState][escapeStack[MenuManager.get.currentMenuState].Count - 1].BackAction();
                MenuManager.get.RefreshWindows(-1);
            }
            else
            if (!object.ReferenceEquals(MenuManager.get.currentMenuState, MenuManager.get.mainMenuWindows))
                MenuManager.get.CloseCurrent();
            // Reached for every Escape press that passes the ad check, so ESCAPE reads true until
            // a later Update clears it.
            m_ESCAPE = true;
        }
        // World raycasts run only when not paused, so a touch that begins during a pause never
        // reaches world objects.
        if (!GameManager.get.PAUSE)
        {
            WorldCasting();
        }
        // Each queued predicate action takes one step per frame.
        foreach (var eventdelegat in EventList.ForeachGet())
        {
            eventdelegat();
        }
        if (!GameManager.get.PAUSE)
        {
            for (int i = 0; i < GameManager.get.currentGame.Count; i++)
            {
                // Game delta is zero after game over while ForeverDeltaTime keeps counting. Both
                // use unscaled time, so Time.timeScale does not affect them.
                GameManager.get.currentGame[i].GameDeltaTimeSet = SessionManager.get.GameOver ? 0 : Time.unscaledDeltaTime;
                GameManager.get.currentGame[i].ForeverDeltaTime = Time.unscaledDeltaTime;
                GameManager.get.currentGame[i].GameTime = GameManager.get.currentGame[i].GameTimeCS.Get() + GameManager.get.currentGame[i].GameDeltaTime;
            }

            GameManager.get.ManualUpdate();
        }
        else
        {
            for (int i = 0; i < GameManager.get.currentGame.Count; i++)
            {
                GameManager.get.currentGame[i].GameDeltaTimeSet = 0;
                GameManager.get.currentGame[i].ForeverDeltaTime = 0;
            }
        }
        // Ended touches are dropped last, after world handlers and actions have seen their Ended
        // phase this frame.
        m_myTouchModule.CleanToches();
        UpdateAction();
    }

    /// <summary>
    /// Mirrors Update's time feed for physics steps: fixed delta normally, zero after game over or
    /// while paused.
    /// </summary>
    private void FixedUpdate()
    {
        if (!GameManager.get.PAUSE)
        {
            for (int i = 0; i < GameManager.get.currentGame.Count; i++)
            {
                GameManager.get.currentGame[i].GameFixedDeltaTimeSet = SessionManager.get.GameOver ? 0 : Time.fixedDeltaTime;
            }
            GameManager.get.ManualFixedUpdate();
        }
        else
        {
            for (int i = 0; i < GameManager.get.currentGame.Count; i++)
            {
                GameManager.get.currentGame[i].GameFixedDeltaTimeSet = 0;
            }
        }
    }

    private void LateUpdate()
    {
        // While input is blocked, EventBraker runs every late frame, so pending actions stay
        // cancelled and touches are forced to end.
        if (Buttons_BLOCK || BLOCK)
        {
            EventBraker(this, null);
            InputModule.enabled = false;
            if (graphicRaycaster != null)
                graphicRaycaster.enabled = false;
            return;
        }
        else
        {
            InputModule.enabled = true;
            if (graphicRaycaster != null)
                if (graphicRaycaster.enabled == false)
                {
                    graphicRaycaster.enabled = true;
                }
        }

        if (!GameManager.get.PAUSE)
            GameManager.get.ManualLateUpdate();
        // One-shot action: it runs once and is cleared, unlike LateUpdateAction, which runs every
        // frame.
        if (LateUpdateOneFrameAction != null)
        {
            LateUpdateOneFrameAction();
            LateUpdateOneFrameAction = null;
        }
        LateUpdateAction?.Invoke();
        // Runs last, so menu open or close requests made this frame apply after all game late
        // updates.
        MenuManager.get.LateUpdateManual();
    }
    /// <summary>
    /// Each touch aimed at the world that is unused and in its Began phase is raycast from the game
    /// camera under it into the GameObject layer. The first TouchableObject hit that no other touch
    /// holds is bound to the touch, gets OnDown, and stays marked Used until CleanToches releases
    /// it.
    /// </summary>
    private void WorldCasting()
    {
        for (int i = 0; i < m_myTouchModule.MyTouchesArray.Length; i++)
        {
            if (m_myTouchModule.MyTouchesArray[i] == null)
                continue;
            if (m_myTouchModule.MyTouchesArray[i].Used)
                continue;
            if (m_myTouchModule.MyTouchesArray[i].TouchTarget != MyTouch.MyTouchTarget.World)
                continue;
            if (m_myTouchModule.MyTouchesArray[i].phase == TouchPhase.Began)
            {
                var cam = CameraManager.get.GameCamera(m_myTouchModule.MyTouchesArray[i].position);
                // Stored so CameraAncoredPosition can express the touch relative to this camera's
                // viewport.
                m_myTouchModule.MyTouchesArray[i].gamePixelRect = CameraManager.get.GameCameraPixelRect(cam);
                var ray = cam.ScreenPointToRay(m_myTouchModule.MyTouchesArray[i].position);
                RaycastHit2D raycast = Physics2D.Raycast(ray.origin, ray.direction, 100, 1 << LayerMask.NameToLayer("GameObject"));
                if (raycast.collider == null)
                    continue;
                TouchableObject to = raycast.collider.gameObject.GetInterface<TouchableObject>();
                if (to.Used)
                    continue;
                m_myTouchModule.MyTouchesArray[i].touchableObject = to;
                to.OnDown(m_myTouchModule.MyTouchesArray[i]);
                to.Used = true;
            }
        }
    }
    /// <summary>
    /// Counts time down by delta each frame, clamped at zero, and runs ac when it reaches zero. ac
    /// is passed as the destroy action, so it also runs if EventBraker cancels the countdown.
    /// Example: time 1 with delta 0.4 steps to 0.6, 0.2, then 0, and ac runs on the third frame.
    /// </summary>
    internal void AddTimeOutAction(ActionType Type, float time, System.Action ac, Func<float> delta)
    {
        AddPredAction(
            null,
            Type,
            () => time == 0,
            () => time = Math.Max(0, time - delta.Invoke()),
            null,
            () => ac.Invoke());
    }
    /// <summary>
    /// Wraps a predicate and a body into a self-removing per-frame delegate, appends it to
    /// EventList and returns it, or returns null if the game is already lost. post_Action runs only
    /// on a normal exit. destroy_action runs on any exit, including a break from EventBraker or the
    /// game becoming lost.
    /// </summary>
    internal System.Action AddPredAction(GameAbstract game, ActionType Type, Func<bool> checkCall, System.Action action, System.Action post_Action = null, System.Action destroy_action = null, CheckType check_method = CheckType.After)
    {
        Func<bool> ExitPredicate = checkCall; CheckType checkType = check_method;
        System.Action Body = action, ReleaseAction = post_Action, PostAction = destroy_action;
        Func<bool> BreakPFunc;
        System.Action RET = null;
        //container
            ControledList<System.Action> CurrentList = EventList;

        // With no game attached, only EventBraker can break the action.
        bool haveGame = game != null;
        if (haveGame && game.LOST)
            return null;
        //delegate init
        switch (Type)
        {
            case ActionType.INPUT_EVENT:
            case ActionType.Abstract:
                BreakPFunc = () => m_EventBraker || (haveGame && game.LOST);
                break;
            // Only INPUT_EVENT and Abstract are accepted; any other type throws.
            default:
                throw new ArgumentNullException();
        }
        //initialisation
        switch (checkType)
        {
            // Before: the predicate is checked first, so the body never runs on the exit frame.
            case CheckType.Before:

                RET = () =>
                {
                    if (ExitPredicate() || BreakPFunc())
                    {
                        // RET is captured by its own closure so the delegate can remove itself
                        // from the list.
                        CurrentList.Remove(RET);
                        // The release action is skipped when the exit came from a break.
                        if (!BreakPFunc() && ReleaseAction != null) ReleaseAction();
                        if (PostAction != null) PostAction();
                    }
                    else Body();
                };
                break;
            // After: the body runs before the check unless the break flag is set, so it runs once
            // more on the frame that satisfies the predicate.
            case CheckType.After:

                RET = () =>
                {
                    if (!BreakPFunc()) Body();
                    if (ExitPredicate() || BreakPFunc())
                    {
                        CurrentList.Remove(RET);
                        if (!BreakPFunc() && ReleaseAction != null) ReleaseAction();
                        if (PostAction != null) PostAction();
                    }
                };
                break;
            // Both and DoubleCheck: checked before and after the body, so an exit the body causes
            // is caught on the same frame.
            case CheckType.DoubleCheck:
            case CheckType.Both:
                RET = () =>
                {
                    if (ExitPredicate() || BreakPFunc())
                    {
                        CurrentList.Remove(RET);
                        if (!BreakPFunc() && ReleaseAction != null) ReleaseAction();
                        if (PostAction != null) PostAction();
                        return;
                    }
                    Body();
                    if (ExitPredicate() || BreakPFunc())
                    {
                        CurrentList.Remove(RET);
                        if (!BreakPFunc() && ReleaseAction != null) ReleaseAction();
                        if (PostAction != null) PostAction();
                    }
                };
                break;
        }

        if (CurrentList.Contains(RET))
        {
            UnityEngine.Debug.LogError(Type.ToString() + " - Already exist " + Body.ToString());
        }
        CurrentList.Add(RET);
        return RET;
    }

    internal void EventBraker(object sender = null) { EventBraker(sender, null); }
    /// <summary>
    /// Cancels every pending predicate action: with the flag set, each one sees a break, removes
    /// itself and runs only its destroy action. Then every tracked touch is forced to Ended so
    /// CleanToches drops it, the flag is reset, and the UI selection is cleared.
    /// </summary>
    public void EventBraker(object sender, System.EventArgs eventArgs)
    {
        m_EventBraker = true;
        // Listeners hear about the break before the actions are flushed.
        eventBrakerEvent(this, null);
        foreach (var eventdelegat in EventList.ForeachGet())
        {
            eventdelegat();
        }
        for (int i = 0; i < m_myTouchModule.MyTouchesArray.Length; i++)
        {
            if (m_myTouchModule.MyTouchesArray[i] != null)
                m_myTouchModule.MyTouchesArray[i].overrideTouchPhase = TouchPhase.Ended;
        }
        m_EventBraker = false;
        UnityEventSystem.SetSelectedGameObject(null);
    }
    internal MyTouch GetMyTouch(int pointerId)
    {
        // First throws InvalidOperationException when no tracked touch has this finger id.
        return m_myTouchModule.MyTouchesArray.First((t) => t != null && t.fingerId == pointerId);
    }
    internal static bool wasInit = false;
    internal System.Action UpdateAction = delegate { };
    internal System.Action LateUpdateOneFrameAction;
    internal System.Action LateUpdateAction;
    private ControledList<System.Action> EventList = new ControledList<System.Action>();
    /// <summary>
    /// Starts with an empty delegate, so invoking it needs no null check.
    /// </summary>
    internal System.Action<object, System.EventArgs> eventBrakerEvent = delegate { };
    internal bool C_ACTIVATE;
}

/// <summary>
/// Tracks up to six touches in fixed slots, each storing the Input.GetTouch index it follows.
/// </summary>
class MyTouchModule
{
    internal const int MAXTOCHES = 6;
    /// <summary>
    /// Count of occupied slots; new touches are registered only while it is below MAXTOCHES.
    /// </summary>
    private int touchCount = 0;
    private Touch tTouch;
    private int m_i, m_n;
    internal MyTouch[] MyTouchesArray = new MyTouch[MAXTOCHES];
    
        
    /// <summary>
    /// For each touch beginning this frame at Input index i, stored indices at or above i shift up
    /// by one, then the new touch takes the first free slot and gets its target. Afterwards every
    /// stored touch reloads its data from its index, or is marked Ended if that index no longer
    /// exists.
    /// </summary>
    internal void RegisterToches()
    {
        if (touchCount < MAXTOCHES)
        {
            m_i = 0;
            while (m_i < Input.touchCount)
            {
                tTouch = Input.GetTouch(m_i);
                if (tTouch.phase == TouchPhase.Began)
                {
                    
                    m_n = 0;
                    while (m_n < MAXTOCHES)
                    {
                        // Example: with stored touches at indices 0 and 1, a new touch beginning
                        // at 1 moves the old 1 to 2.
                        if (MyTouchesArray[m_n] != null && MyTouchesArray[m_n].index >= m_i)
                            MyTouchesArray[m_n].index++;// впихнем в массив по порядку
                        m_n++;
                    }
                    //место в массиве
                    m_n = 0;
                    while (m_n < MAXTOCHES)
                    {
                        if (MyTouchesArray[m_n] == null)
                        {
                            MyTouchesArray[m_n] = new MyTouch(tTouch, m_i);
                            MyTouchesArray[m_n].TouchTarget = SetTarget(MyTouchesArray[m_n].BaseTouch.fingerId);
                            break;
                        }
                        m_n++;
                    }


                    touchCount++;
                }
                m_i++;
            }
        }
        m_i = 0;
        while (m_i < MAXTOCHES)
        {
            if (MyTouchesArray[m_i] != null)
            {
                // An index of -1, or one beyond the current touch count, means the finger is gone.
                if (MyTouchesArray[m_i].index == -1 || MyTouchesArray[m_i].index >= Input.touchCount)
                    MyTouchesArray[m_i].overrideTouchPhase = TouchPhase.Ended;
                else
                    MyTouchesArray[m_i].BaseTouch = Input.GetTouch(MyTouchesArray[m_i].index);
            }
            m_i++;
        }
    }

    /// <summary>
    /// A touch that starts over UI is GUI, otherwise World. If a Dropdown or InputField is selected
    /// at that moment, EventBraker runs, which also clears the selection.
    /// </summary>
    private MyTouch.MyTouchTarget SetTarget(int finID)
    {
        MyTouch.MyTouchTarget RET = MainManager.get.UnityEventSystem.IsPointerOverGameObject(finID) ? MyTouch.MyTouchTarget.GUI : MyTouch.MyTouchTarget.World;
        if (RET == MyTouch.MyTouchTarget.GUI)
        {
            if (MainManager.get.UnityEventSystem.currentSelectedGameObject != null)
            {
                if (MainManager.get.UnityEventSystem.currentSelectedGameObject.GetComponent<Dropdown>())
                {
                    MainManager.get.EventBraker(this, null);
                }
                if (MainManager.get.UnityEventSystem.currentSelectedGameObject.GetComponent<InputField>())
                {
                    MainManager.get.EventBraker(this, null);
                }
            }
        }
        return RET;
    }

    /// <summary>
    /// Each ended touch frees its touchable object, shifts down the indices of touches above it and
    /// empties its slot. Example: indices 0, 1 and 2 with 1 ended leave 0 and 1.
    /// </summary>
    internal void CleanToches()
    {
        m_i = 0;
        while (m_i < MAXTOCHES)
        {
            if (MyTouchesArray[m_i] != null && MyTouchesArray[m_i].phase == TouchPhase.Ended)
            {
                if (MyTouchesArray[m_i].touchableObject != null)
                    MyTouchesArray[m_i].touchableObject.Used = false;
                m_n = 0;
                while (m_n < MAXTOCHES)
                {
                    if (MyTouchesArray[m_n] != null && MyTouchesArray[m_n].index > MyTouchesArray[m_i].index)
                        MyTouchesArray[m_n].index--;
                    m_n++;
                }
                MyTouchesArray[m_i] = null;
                touchCount--;
            }
            m_i++;
        }
    }

    /// <summary>
    /// Wraps a Unity Touch; any override that is set wins over the underlying touch data.
    /// </summary>
    internal class MyTouch
    {
        internal enum MyTouchTarget { GUI, World }
        internal Touch BaseTouch;
        internal int index = -1;
        internal Vector2 startPosition = Vector2.zero;
        internal bool Used = false;
        internal TouchableObject touchableObject = null;
        internal TouchPhase phase { get { return overrideTouchPhase.HasValue ? overrideTouchPhase.Value : BaseTouch.phase; } }
        /// <summary>
        /// Set to Ended by EventBraker or when the finger is gone, and kept until CleanToches
        /// removes the touch.
        /// </summary>
        internal TouchPhase? overrideTouchPhase = null;
        internal Vector2 position { get { return overrideTouchPosition.HasValue ? overrideTouchPosition.Value : BaseTouch.position; } }
        internal Vector2? overrideTouchPosition = null;
        internal Rect gamePixelRect;
        /// <summary>
        /// Shared scratch vector for CameraAncoredPosition.
        /// </summary>
        static Vector2 cameraOrigin;
        /// <summary>
        /// Touch position relative to the game camera's viewport origin. For example, position
        /// (500,300) with a rect origin of (100,50) gives (400,250).
        /// </summary>
        internal Vector2 CameraAncoredPosition { get { cameraOrigin.Set(gamePixelRect.x, gamePixelRect.y); return position - cameraOrigin; } }
        internal MyTouchTarget TouchTarget;
        internal int fingerId
        {
            get { return overrideFingerid.HasValue ? overrideFingerid.Value : BaseTouch.fingerId; }
        }
        public int? overrideFingerid = null;
        internal MyTouch(Touch tch, int _index)
        {
            index = _index;
            BaseTouch = tch;
            // The start position is fixed at registration; later BaseTouch refreshes don't change
            // it.
            startPosition = tch.position;
        }
        public override string ToString()
        {
            return phase.ToString();
        }
    }
}
