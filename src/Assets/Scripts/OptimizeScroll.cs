/*
 * Scrolls a vertical list. Recalc stacks the active children of ContentRect from the top with
 * spaceY gaps and sets the content height; Update does nothing until it has run. Drag registers a
 * per-frame action that moves targetAnchor by the touch's movement, and Update eases ContentRect
 * toward it with SmoothDamp; after release, leftover velocity decays by elastic. Each frame,
 * children implementing IScrollDisabler are enabled or disabled by whether they overlap the
 * viewport (DragButton's rect). DragDistanceIntesect turns a button press into a scroll once the
 * touch moves more than 20 units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
internal class OptimizeScroll : MonoBehaviour
{
    public OnDownHandler DragButton;
    public RectTransform ContentRect;
    public float spaceY = 10;
    public float elastic = 0.02f;
    public float smooth = 0.15f;
    /// <summary>
    /// Filled by Recalc with the children that implement IScrollDisabler and their rects, for the
    /// visibility check in Update.
    /// </summary>
    Dictionary<IScrollDisabler, RectTransform> disablers = new Dictionary<IScrollDisabler, RectTransform>();
    bool wasInit = false;
    /// <summary>
    /// 다른 드래그 컴포넌트와의 충돌을 방지하기 위해 옛날 드래그 정보 지우기 위함.
    /// </summary>
    ulong dragindex = 0;
    /// <summary>
    /// Wanted content position; ClampTargetAnchor keeps y between 0 and content height minus
    /// viewport height.
    /// </summary>
    Vector2 targetAnchor;
    private void AwakeManual()
    {
        // The drag surface plays no press sound; only Drag is attached.
        DragButton.PlaySound = false;
        DragButton.OnDown += Drag;
    }
    /// <summary>
    /// 항목 드래그가 일정거리 넘어가면 그 항목은 드래그 되도록 하는 함수
    /// </summary>
    /// <param name="button"></param>
    internal void DragDistanceIntesect(OprtimizeButtons button)
    {
        button.onDownHandler.intersect += (object sender, OnDownHandlerArgs args) =>
        {
            // The ID the button's press is expected to hold; this watcher stops once the button's
            // touchID differs from it.
            ulong oldTouch = button.touchID + 1;
            MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(args.eventData.pointerId);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out Vector2 startPos);
            bool release = false;
            StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT, () => touch.phase == TouchPhase.Ended || oldTouch != button.touchID || release,
                () =>
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out Vector2 localPos);

                    // Past 20 local units, raising button.touchID ends the button's own pending
                    // action so no click fires, release ends this watcher, and the same pointer
                    // starts a scroll drag.
                    if (MathFix.DistanceTo32_FIX(localPos, startPos) > 20)
                    {
                        button.touchID++;
                        release = true;
                        Drag(null, OnDownHandlerArgs.GetArgs(args.eventData));
                    }
                }, null, null, CheckType.DoubleCheck);
        };

    }
    /// <summary>
    /// 항목 추가/삭제 등으로 높이가 바뀌면 호출하기
    /// </summary>
    internal void Recalc()
    {
        wasInit = true;
        Transform t = ContentRect.transform;
        // With spaceY 10 and children 50 and 30 high, they sit at y -10 and -70 and the content
        // height is 110.
        float nowY = spaceY;
        disablers.Clear();
        for (int i = 0; i < t.childCount; i++)
        {
            // Inactive children are skipped and take no space.
            if (!t.GetChild(i).gameObject.activeSelf || t.GetChild(i).gameObject == null)
                continue;
            RectTransform child = t.GetChild(i).GetComponent<RectTransform>();

            Vector2 p = child.anchoredPosition;
            p.y = -nowY;
            child.anchoredPosition = p;
            nowY += child.rect.height;
            nowY += spaceY;
            IScrollDisabler disabler = child.GetInterface<IScrollDisabler>();
            if (disabler != null)
                disablers.Add(disabler, child);
        }
        Vector2 p2 = ContentRect.sizeDelta;
        p2.y = nowY;
        ContentRect.sizeDelta = p2;
    }
    void Drag(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        // The new index makes any earlier drag's end test true, so only one drag moves the list.
        ulong oldindex = ++dragindex;
        MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
        Vector2 startTouchPos = touch.position;
        nowMove = true;
        StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT,
            () => oldindex != dragindex || touch.phase == TouchPhase.Ended,
            () =>
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, startTouchPos, StaticField<CameraManager>.get.UICamera, out Vector2 localPos);
                Vector2 dir = localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out localPos);
                // The per-frame touch movement in viewport-local units; resetting startTouchPos
                // makes each step add only new movement to targetAnchor.
                dir = localPos - dir;
                startTouchPos = touch.position;
                SetMapDrag(targetAnchor + dir);
            }, null,
            () => { if (oldindex == dragindex) nowMove = false; }, CheckType.Before);
    }
    void SetMapDrag(Vector2 ancPos)
    {
        targetAnchor = ancPos;
        ClampTargetAnchor();
    }
    /// <summary>
    /// 항목 클릭시 유동적으로 화면 변경
    /// </summary>
    /// <param name="trans"></param>
    internal void SelectItem(RectTransform trans)
    {
        ClampTargetAnchor();
        float item_Y = -trans.anchoredPosition.y;
        float item_height = trans.rect.height;
        if (item_Y < targetAnchor.y)
            targetAnchor.y = item_Y;
        // Viewport 300, item top 400, height 50, target 0: 450 > 300, so target becomes 150 and
        // the item's bottom meets the viewport's bottom.
        if (item_Y + item_height > targetAnchor.y + DragButton.thisRect.rect.height)
            targetAnchor.y = item_Y - DragButton.thisRect.rect.height + item_height;
        ClampTargetAnchor();
    }
    bool _nowMove;
    bool nowMove
    {
        get
        {
            return _nowMove;
        }
        set
        {
            _nowMove = value;
            if (!_nowMove)
            {
                targetAnchor = ContentRect.anchoredPosition;
            }
        }
    }
    /// <summary>
    /// ContentRect.anchoredPosition 쓰지 말고 이거 사용하기
    /// </summary>
    void ClampTargetAnchor()
    {
        targetAnchor.x = ContentRect.anchoredPosition.x;
        // The upper bound is 0 when the content is shorter than the viewport, so it cannot scroll;
        // x always follows the content.
        targetAnchor.y = Mathf.Clamp(targetAnchor.y, 0, Math.Max(ContentRect.rect.height - DragButton.thisRect.rect.height, 0));
    }
    Vector2 vel;
    private void OnEnable()
    {
    }
    void Update()
    {
        if (!wasInit)
            return;
        if (nowMove)
        {
            ContentRect.anchoredPosition = Vector2.SmoothDamp(ContentRect.anchoredPosition, targetAnchor, ref vel, smooth, 60000, Time.deltaTime);
            // Speeds under 1 on both axes are zeroed so the motion settles.
            if (Mathf.Abs(vel.x) < 1 && Mathf.Abs(vel.y) < 1)
            {
                vel = Vector2.zero;
            }
        }
        else
        {
            if (targetAnchor == ContentRect.anchoredPosition)
            {
                // With elastic 0.02, half a second of unscaled time multiplies vel by about 0.14;
                // the position then moves by vel and is clamped, and target and position are set
                // equal so this branch repeats next frame.
                vel *= Mathf.Pow(elastic, Time.unscaledDeltaTime);

                if (Mathf.Abs(vel.x) < 1 && Mathf.Abs(vel.y) < 1)
                {
                    vel = Vector2.zero;
                }
                targetAnchor = ContentRect.anchoredPosition += vel * Time.unscaledDeltaTime;
                ClampTargetAnchor();
                ContentRect.anchoredPosition = targetAnchor;
            }
            else
            {
                // Target and position differ after SelectItem or a clamp, so the content eases
                // toward the target.
                ContentRect.anchoredPosition = Vector2.SmoothDamp(ContentRect.anchoredPosition, targetAnchor, ref vel, smooth, 60000, Time.deltaTime);
            }
        }
        Vector2 pos = ContentRect.anchoredPosition;
        float pos_Y = pos.y;
        foreach (var a in disablers)
        {
            float child_Y = -a.Value.anchoredPosition.y;
            float child_height = a.Value.rect.height;

            // pos_Y is the scrolled distance; an item whose bottom is above the viewport's top or
            // whose top is below its bottom is disabled.
            if (child_Y + child_height < pos_Y || child_Y > pos_Y + DragButton.thisRect.rect.height)
            {
                a.Key.Disable();
            }
            else
            {
                a.Key.Enable();
            }
        }
    }
}
