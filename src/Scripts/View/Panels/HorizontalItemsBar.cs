/*
 * Scrolls a row of HorizontalItems children by dragging and snaps the content to item positions.
 * Recalc spaces the items so that VisibleItems fit the drag area, and Update does nothing until
 * Recalc has run. Drag registers an input action that shifts targetAnchor by the finger's movement
 * each step. On release, nowMove resets targetAnchor to where the content actually is. Update
 * rounds targetAnchor to the nearest stop, eases ContentRect toward it and switches off items
 * outside the visible area. targetAnchor holds a positive offset, while
 * ContentRect.anchoredPosition.x holds its negative.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class HorizontalItemsBar : MonoBehaviour
{
    public bool IfOneItemThenCenter = true;
    public OnDownHandler DragButton;

    public RectTransform ContentRect;
    public float smooth = 0.15f;
    public int VisibleItems = 3;

    internal HorizontalItems[] items;
    private bool wasInit;

    private ulong dragindex;
    private Vector2 targetAnchor;
    private bool _nowMove;
    private Vector2 vel;
    private Vector2 screen;

    private float spaceX = 10;
    private Dictionary<IScrollDisabler, RectTransform> disablers = new Dictionary<IScrollDisabler, RectTransform>();

    private void AwakeManual()
    {
        // Turns off the drag surface's sound and routes its press events to Drag.
        DragButton.PlaySound = false;
        DragButton.OnDown += Drag;
    }

    internal void DragDistanceIntesect(OprtimizeButtons button)
    {
        // Lets a press on an item button turn into a scroll. Once the touch has moved more than 20
        // units from its start, in the drag area's local space, the button's touchID is
        // incremented, release is set so the watcher ends, and Drag takes over the same pointer.
        // The watcher also ends when the touch ends or touchID no longer matches the recorded
        // value.
        button.onDownHandler.intersect += (sender, args) =>
        {
            ulong oldTouch = button.touchID+1;
            var touch = MainManager.instance.GetMyTouch(args.eventData.pointerId);
            Vector2 localPos, startPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, touch.position,
                CameraManager.instance.UICamera, out startPos);
            bool release = false;
            MainManager.instance.AddPredAction(null, ActionType.INPUT_EVENT, () => touch.phase == TouchPhase.Ended || oldTouch != button.touchID || release, () =>
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, touch.position,
                    CameraManager.instance.UICamera, out localPos);
                if (MathFix.DistanceTo32_FIX(localPos, startPos) > 20)
                {
                    button.touchID++;
                    release = true;
                    Drag(null, OnDownHandlerArgs.GetArgs(args.eventData));
                }
            }, null, null, CheckType.DoubleCheck);
        };
    }

    private bool needMove = true;
    private void OnDisable()
    {
        // Set on disable so the first Update after re-enabling places the content at its target
        // directly instead of easing there.
        needMove = true;
    }

    internal void Recalc()
    {
        wasInit = true;
        Canvas.ForceUpdateCanvases();
        items = GetComponentsInChildren<HorizontalItems>();
        if (items.Length == 0) return;
        // For a 600-wide area, 150-wide items and 3 visible items, spaceX is (600 - 450) / 3 = 50.
        // Items then start at 25, 225 and 425, and the content width is 600, which leaves half a
        // gap at each end. Items too wide for the area make spaceX negative, so they overlap. The
        // first item's width is used for all of them.
        spaceX = (DragButton.thisRect.rect.width -
                  (items[0].thisRect.rect.width) * (VisibleItems)) /
                 (VisibleItems);
        var curr = spaceX / 2;
        disablers.Clear();
        for (var i = 0; i < items.Length; i++)
        {
            var r = items[i].thisRect;
            var ap = r.anchoredPosition;
            ap.x = curr;
            r.anchoredPosition = ap;
            curr += r.rect.width;
            curr += spaceX;
            disablers.Add(items[i],r);
        }

        var v = ContentRect.sizeDelta;
        v.x = curr-spaceX/2;
        ContentRect.sizeDelta = v;
    }

    private void Drag(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        // Each new drag increments dragindex, and the mismatch ends the older drag's action. Only
        // the newest drag clears nowMove when it finishes.
        var oldindex = ++dragindex;
        var touch = MainManager.instance.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
        var startTouchPos = touch.position;
        Vector2 localPos;
        nowMove = true;
        MainManager.instance.AddPredAction(null, ActionType.INPUT_EVENT, () => oldindex != dragindex || touch.phase == TouchPhase.Ended,
            () =>
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, startTouchPos,
                    CameraManager.instance.UICamera, out localPos);
                var changePos = localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(DragButton.thisRect, touch.position,
                    CameraManager.instance.UICamera, out localPos);
                // startTouchPos advances every step, so each step moves the content by one frame's
                // delta. The content follows the finger, so targetAnchor falls by that delta.
                changePos = localPos - changePos;
                startTouchPos = touch.position;
                SetMapDrag(targetAnchor - changePos);
            }, null,
            () =>
            {
                if (oldindex == dragindex)
                    nowMove = false;
            }, CheckType.Before);
    }
    private void SetMapDrag(Vector2 ancPos)
    {
        targetAnchor = ancPos;
        ClampTargetAnchor();
    }

    internal void SelectItem(RectTransform trans)
    {
        if (items.Length == 0) return;
        ClampTargetAnchor();
        var ind = ArrayUtility.IndexOf(items, i => i.thisRect == trans);
        // The offset is (content width - spaceX) * index / count, minus half the drag width, plus
        // spaceX, then clamped. With the layout above, index 2 gives 550 * 2 / 3 - 300 + 50, about
        // 116.7, which clamps to 0 because the content fits the area.
        targetAnchor.x = (ContentRect.rect.width - spaceX) * ind /
                         items.Length -
                         DragButton.thisRect.rect.width / 2 + spaceX;
        ClampTargetAnchor();

    }

    private void ClampTargetAnchor()
    {
        if (items.Length == 0) return;
        targetAnchor.y = ContentRect.anchoredPosition.y;
        // wei is how far the content can scroll. A lone item with IfOneItemThenCenter is instead
        // offset by half the area minus half a gap minus half the item's width.
        var wei = Mathf.Max(ContentRect.rect.width - DragButton.thisRect.rect.width, 0);

        if (IfOneItemThenCenter && items.Length == 1)
            targetAnchor.x = DragButton.thisRect.rect.width / 2 - spaceX / 2 - items[0].thisRect.rect.width / 2;
        else
            targetAnchor.x = Mathf.Clamp(targetAnchor.x, 0, wei);
    }

    private void OnEnable()
    {
    }

    private bool nowMove
    {
        get { return _nowMove; }
        set
        {
            _nowMove = value;
            // Releasing syncs the target to the content's current position, so the snap starts
            // from where the finger left it.
            if (!_nowMove)
            {
                targetAnchor = ContentRect.anchoredPosition;
                targetAnchor.x = -targetAnchor.x;
            }
        }
    }

    #region Update

    private void Update()
    {
        if (!wasInit) return;
        var wei = Mathf.Max(ContentRect.rect.width - DragButton.thisRect.rect.width, 0);
        var enabled = Mathf.Max(0, items.Length - VisibleItems);
        // Rounds to one of enabled + 1 evenly spaced stops. With wei 300, 5 items and 3 visible,
        // the stops are 0, 150 and 300, and a targetAnchor of 200 gives round(200 / 300 * 2) = 1,
        // that is 150.
        screen.x = wei == 0 || enabled == 0 ? 0 : Mathf.RoundToInt(targetAnchor.x / wei * enabled) / (float)enabled * wei;
        if (IfOneItemThenCenter && items.Length == 1)
            screen.x = -targetAnchor.x;

        screen.x = -screen.x;
        screen.y = ContentRect.anchoredPosition.y;
        if (needMove)
        {
            needMove = false;
            ContentRect.anchoredPosition = screen;
        }

        // The maximum speed of 60000 leaves the smooth time as the real limit on the motion.
        ContentRect.anchoredPosition = Vector2.SmoothDamp(ContentRect.anchoredPosition, screen, ref vel, smooth, 60000,
            Time.deltaTime);
        // cury is the visible left edge in content space. Items ending before it or starting past
        // the right edge of the area are disabled.
        var cury = -ContentRect.anchoredPosition.x;
        foreach (var value in disablers)
        {
            var xval = value.Value.anchoredPosition.x;
            var wval = value.Value.rect.width;
            if (xval+wval<cury || xval > cury + DragButton.thisRect.rect.width)
                value.Key.Disable();
            else
                value.Key.Enable();
        }
    }

    #endregion
}
