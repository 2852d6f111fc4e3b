/*
 * Runs the per-player "ready" overlay before a session starts. The static counters clickCount,
 * startCount and levelLoads are shared by all instances, so every panel's click, level creation
 * and animation end add to common totals. When clicks and loads both equal playerCount,
 * OnAllLevelsReady makes each panel play its start animation, or skip it when fastStart is set.
 * When all starts are counted, OnAllLevelsStartPlay hides the button and later the panel.
 * InitializeStartButton must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class ReadyDisplay : MonoBehaviour , ISnapShotData
{
    public Text playerName;
    public Button BlockButton;
    public GameObject[] states;
    public GameObject scaler;
    public MapFiller mapFiller;
    /// <summary>
    /// Starts true, so StartClick does nothing until initialized. A session close sets it back to
    /// true.
    /// </summary>
    bool WasClick = true;
    static Vector3 scale;
    bool wasAssingTOOther;
    int playerCount;
    static int clickCount = 0 , startCount = 0 , levelLoads = 0;
    UIDotsBox ui;
    bool fastStart;
    static Action qf;
    internal bool USE => BlockButton.gameObject.activeInHierarchy;

    /// <summary>
    /// Shrinks the scaler to 0.75 on press, then registers a MainManager action tied to this
    /// pointer's touch ending. That action carries StartClick and a reset of the scale to one. It
    /// relies on ui, which InitializeStartButton sets.
    /// </summary>
    void OnDown (object sender , OnDownHandlerArgs onDownHandlerArgs)
    {
        scale.Set (.75f , .75f , 1f);
        scaler.transform.localScale = scale;
        var touch = StaticField<MainManager>.get.GetMyTouch (onDownHandlerArgs.eventData.pointerId);
        StaticField<MainManager>.get.AddPredAction (ui.TargetGame , ActionType.INPUT_EVENT , () => touch.phase == TouchPhase.Ended , () => { } , () => StartClick () , () => scaler.transform.localScale = MyVector3.one , CheckType.After);
    }

    void OnSessionClose (object sender , EventArgs eventArgs)
    {
        WasClick = true;
    }

    void OnDestroy ()
    {
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsReady -= OnAllLevelsReady;
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsStartPlay -= OnAllLevelsStartPlay;
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
    }

    internal void InitializeStartButton (string playerName , int playerCOunt , bool fastStart , bool enableSound , UIDotsBox ui , Map map)
    {
        // Multi-player panels show the map's first goal and lock the goal dropdown.
        if (playerCOunt != 1) {
            mapFiller.Fill (map);
            mapFiller.UpdateGoalValues (map.MapParamsStruct.goal [0] , null);
            mapFiller.DropDownGoalValue.interactable = false;
        }
        this.fastStart = fastStart;
        // The shared events are subscribed once per instance, and OnDestroy removes them.
        if (!wasAssingTOOther) {
            wasAssingTOOther = true;
            StaticField<EventsManager>.get.OtherEvents.OnAllLevelsReady += OnAllLevelsReady;
            StaticField<EventsManager>.get.OtherEvents.OnAllLevelsStartPlay += OnAllLevelsStartPlay;
            StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;
        }
        BlockButton.GetComponent<OnDownHandler>().OnDown = OnDown;
        gameObject.SetActive (true);
        WasClick = false;
        playerCount = playerCOunt;
        // Each panel's initialization resets the shared counters, so all panels must be
        // initialized before any click or level load is counted.
        clickCount = startCount = levelLoads = 0;
        this.playerName.gameObject.SetActive (true);
        this.playerName.text = playerName;
        BlockButton.gameObject.SetActive (true);
        foreach (var f in states) {
            f.SetActive (false);
        }
        // A single player counts as already clicked. With playerCount 1 and clickCount 1, the
        // first level created fires OnAllLevelsReady.
        if (playerCOunt == 1) {
            WasClick = true;
            clickCount = 1;
            states [1].SetActiveFix (true);
        }
        else states [0].SetActiveFix (true);

        // Start-animation audio plays only if enableSound is set and the "SET_sound" pref equals
        // 1.
        foreach (var f in states [2].GetComponentsInChildren<AudioSource>(true)) {
            f.enabled = enableSound && PlayerPrefs.GetInt("SET_sound") == 1;
        }
        // Every created level adds to the shared levelLoads and rechecks the start condition.
        ui.TargetGame.EVENTS.GameEvents.OnLevelCreated += (object sender , EventTargetGame game) => { ++levelLoads;CheckStartAnimation (); };
        this.ui = ui;
    }

    public void StartClick ()
    {
        if (WasClick)
            return;
        WasClick = true;
        ++clickCount;
        foreach (var f in states) {
            f.SetActiveFix (false);
        }
        states [1].SetActiveFix (true);
        CheckStartAnimation ();
    }

    void CheckStartAnimation ()
    {
        // Equality is used, not >=. With playerCount 2, the event fires only when clickCount and
        // levelLoads each reach exactly 2.
        if (levelLoads == playerCount)
            StaticField<GameManager>.get.AllLevelLoad = true;
        if (clickCount == playerCount && levelLoads == playerCount)
            StaticField<EventsManager>.get.OtherEvents.OnAllLevelsReady.Invoke (null , null);
    }

    void OnAllLevelsReady (object sender , EventArgs eventArgs)
    {
        playerName.gameObject.SetActiveFix (false);
        foreach (var f in states) {
            f.SetActiveFix (false);
        }
        // With fastStart the animation is skipped and this panel's start is counted at once.
        // Otherwise it is counted later through AnimationComplete.
        if (fastStart)
            AnimationComplete ();
        else {
            states [2].SetActiveFix (true);
            states [2].GetComponent<Animator>().Play ("ANIM1" , 0 , 0);
        }
    }

    public void AnimationComplete ()
    {

        ++startCount;
        if (startCount == playerCount)
            StaticField<EventsManager>.get.OtherEvents.OnAllLevelsStartPlay.Invoke (null , null);
    }

    void OnAllLevelsStartPlay (object sender , EventArgs eventArgs)
    {
        BlockButton.gameObject.SetActiveFix (false);
        // Hides the panel after a timeout of 2, timed with the target game's GameDeltaTime.
        StaticField<MainManager>.get.AddTimeOutAction (ActionType.INPUT_EVENT , 2 , () => gameObject.SetActiveFix (false) , () => ui.TargetGame.GameDeltaTime);
    }

    /// <summary>
    /// Contributes no snapshot state: Save returns null, and Load and Refresh do nothing.
    /// </summary>
    public List<object> Save ()
    {
        return null;
    }

    public void Load (List<object> loadLine)
    {
    }

    public void Refresh ()
    {
    }

}
