/*
 * Extends OnDownHandler into a press-and-release button that follows a single pointer and raises
 * OnUp only when that pointer is released over the element.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Re-declaring IPointerDownHandler makes the event system call the new OnPointerDown below rather
/// than the base one.
/// </summary>
class OnUpDownEvent : OnDownHandler, IPointerDownHandler
{
    internal System.EventHandler<OnDownHandlerArgs> OnUp;
    internal bool use { get { return currentIDuse != -2 || !interactable; } }
    /// <summary>
    /// -2 means no pointer is held; other presses are ignored until it is reset.
    /// </summary>
    int currentIDuse = -2;
    public new void OnPointerDown(PointerEventData eventData)
    {
        if (!interactable || currentIDuse != -2)
            return;
        currentIDuse = eventData.pointerId;
        if (OnUp != null)
        {
            StaticField<SoundManager>.get.ButtonDownSound();
        }
        MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(currentIDuse);
        // The delegates check for touch end or lost interactability, track hover, raise OnUp on
        // release over the element, then reset hover and the pointer id.
        StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT, delegate
        {
            return touch.phase == TouchPhase.Ended || !interactable;
        }, delegate
        {
            hover = Contains(touch.position);
        },
        delegate
        {
            if (!interactable)
                return;
            if (hover)
                OnPointerUp(eventData);
        },
        delegate
        {
            hover = false;
            currentIDuse = -2;
        }
        , CheckType.After);
    }
    void OnPointerUp(PointerEventData eventData)
    {
        if (!interactable)
            return;
        if (OnUp != null)
        {
            OnUp(this, OnDownHandlerArgs.GetArgs(eventData));
        }
    }
}
