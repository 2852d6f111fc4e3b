/*
 * Turns an OnDownHandler press into a button click with an animated highlight. OnDown registers a
 * per-frame action with MainManager that follows hover and invokes methods only when the touch
 * ends inside the handler's area, and Update fades TouchEnable images and scales SizeScaler rects
 * from touchTime. Awake caches the original alphas that the interactable setter, OnSessionClose
 * and Update read, so it must run (after MainManager.wasInit) before they are used. touchID rises
 * with each press so that an older press's action stops.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
internal class OprtimizeButtons : MonoBehaviour
{
    /// <summary>
    /// Scratch values shared by every instance; each Update overwrites them before use.
    /// </summary>
    private static Color touchColor;
    private static Vector2 tv2;
    private static Vector3 touchScale;

    public UIDotsBox uimanager;
    public OnDownHandler onDownHandler;

    [Header("NotInteractable Alpha Down")]
    public Image[] DisableFade;
    public Text[] DisableFadeText;
    [Header("NotInteractable Disable Object")]
    public GameObject DisableOb;
    public GameObject[] DisableOb2;
    [Header("Touch Alpha Additive")]
    public Image[] TouchEnable;
    /// <summary>
    /// Original alphas captured in Awake, indexed like DisableFade and TouchEnable; they are the
    /// full-strength values restored or lerped toward.
    /// </summary>
    float[] DisableFadeAlpha;
    float[] TouchEnableAlpha;
    [Header("Touch Size Up")]
    //필요한 것만 넣어라. 안넣으면 레이아웃에서 계산하는 문제 발생함.
    public RectTransform[] SizeScaler;
    [Header("Touch Enable Object")]
    public GameObject TouchOb;
    public UnityEngine.Events.UnityEvent methods;
    bool wasInit = false;
    float touchTime = 0;
    /// <summary>
    /// 동시 터치 처리방지, 터치 중일 때 다시 터치하면 중복발동해서 버그남.
    /// 이전 터치의 버그가 남는 일 방지하기 위해 ID추가
    /// </summary>
    int touchNow = 0;
    bool hover = false;
    /// <summary>
    /// Raised on every press and reset to 0 on disable; any change ends the pending action of the
    /// press before it.
    /// </summary>
    internal ulong touchID = 0;
    bool m_interactable = true;
    internal bool interactable
    {
        get
        {
            return m_interactable;
        }
        set
        {
            m_interactable = value;
            if (DisableOb != null)
                DisableOb.SetActive(value);
            if (DisableOb2.Length != 0)
            {
                foreach (var ob in DisableOb2)
                    ob.SetActive(value);
            }
            for (int i = 0; i < DisableFade.Length; i++)
            {
                Color color = DisableFade[i].color;
                // Needs Awake to have filled DisableFadeAlpha: when interactable, the cached alpha
                // comes back, otherwise it is forced to 0.3.
                color.a = value ? DisableFadeAlpha[i] : 0.3f;
                DisableFade[i].color = color;
            }
            foreach (var text in DisableFadeText)
            {
                Color color = text.color;
                color.a = value ? 1 : 0.3f;
                text.color = color;
            }
        }
    }
    internal void Awake()
    {
        // Does nothing until MainManager is ready, which AwakeManual lets callers retry later;
        // wasInit stops alphas from being cached again mid-fade.
        if (wasInit || !MainManager.wasInit)
        {
            return;
        }
        if (uimanager != null)
        {
            // Removing before adding leaves one subscription even when Awake runs again after
            // OnSessionClose clears wasInit.
            StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
            StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;
        }
        wasInit = true;

        onDownHandler.OnDown -= this.OnDown;
        onDownHandler.OnDown += this.OnDown;

        TouchEnableAlpha = new float[TouchEnable.Length];
        DisableFadeAlpha = new float[DisableFade.Length];
        for (int i = 0; i < TouchEnable.Length; i++)
        {
            TouchEnableAlpha[i] = TouchEnable[i].color.a;
        }
        for (int i = 0; i < DisableFade.Length; i++)
        {
            DisableFadeAlpha[i] = DisableFade[i].color.a;
        }
    }
    internal void AwakeManual()
    {
        Awake();
    }
    void OnDestroy()
    {
        if (uimanager != null)
        {
            StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
        }
    }
    void OnSessionClose(object sender, EventArgs eventArgs)
    {
        // Clearing wasInit lets the next Awake cache alphas and subscribe again; the loops below
        // put every cached alpha back.
        wasInit = false;
        for (int i = 0; i < DisableFade.Length; i++)
        {
            Color color = DisableFade[i].color;
            color.a = DisableFadeAlpha[i];
            DisableFade[i].color = color;
        }
        for (int i = 0; i < TouchEnable.Length; i++)
        {
            Color color = TouchEnable[i].color;
            color.a = TouchEnableAlpha[i];
            TouchEnable[i].color = color;
        }
        foreach (var a in DisableFadeText)
        {
            Color color = a.color;
            color.a = 1;
            a.color = color;
        }
    }
    void OnDisable()
    {
        // Pending actions stored an ID of 1 or more, so resetting to 0 makes them all end.
        touchID = 0;
    }
    void OnDown(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        StaticField<SoundManager>.get.ButtonDownSound();
        // A later press or OnDisable changes touchID, and this press's end condition then sees
        // oldTouch differ.
        ulong oldTouch = ++touchID;
        touchNow++;
        TouchOb.gameObject.SetActive(true);

        MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
        // The delegates are an end test (superseded, lifted, no longer interactable or inactive),
        // a hover update from the touch position, a release check that invokes methods only when
        // the touch ended inside the area, and cleanup that clears hover and decrements touchNow.
        StaticField<MainManager>.get.AddPredAction(uimanager != null ? uimanager.TargetGame : StaticField<MainManager>.get.MainUI.TargetGame, ActionType.INPUT_EVENT,
            () => oldTouch != touchID || touch.phase == TouchPhase.Ended || !interactable || !gameObject.activeInHierarchy,
            () => hover = onDownHandler.Contains(touch.position),
            () => { if (touch.phase == TouchPhase.Ended && onDownHandler.Contains(touch.position)) methods.Invoke(); },
            () => { hover = false; touchNow--; }, CheckType.Before);
    }
    void Update()
    {
        // Rises at 7 per second and is capped at 1, so the full highlight takes about 0.14 s; it
        // falls at the same rate once hover ends.
        if (hover)
            touchTime = Math.Min(1, touchTime + Time.deltaTime * 7);
        if (touchTime != 0)
        {
            if (!TouchOb.activeInHierarchy)
                TouchOb.gameObject.SetActive(true);
            if (!hover)
                touchTime = Math.Max(0, touchTime - Time.deltaTime * 7);

            for (int i = 0; i < TouchEnable.Length; i++)
            {
                touchColor = TouchEnable[i].color;
                // With a cached alpha of 0.8 and touchTime 0.5 the image shows alpha 0.4.
                touchColor.a = Mathf.Lerp(0, TouchEnableAlpha[i], touchTime);
                TouchEnable[i].color = touchColor;
            }
            for (int i = 0; i < SizeScaler.Length; i++)
            {
                // Scale grows from 1.00 to 1.05; touchTime 0.5 gives 1.025 on all axes.
                touchScale.x = touchScale.y = touchScale.z = Mathf.Lerp(1.00f, 1.05f, touchTime);
                SizeScaler[i].transform.localScale = touchScale;
            }
        }
        // TouchOb is hidden only after the fade has fully returned to 0.
        if (touchTime == 0 && TouchOb.activeInHierarchy)
        {
            TouchOb.gameObject.SetActive(false);
        }
    }
}
