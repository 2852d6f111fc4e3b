/*
 * Reports pointer presses on a UI element through two events and fades a "Disabled" animator state
 * in and out as interactability changes. It can also test whether a screen point falls inside its
 * rectangle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

class OnDownHandler : MonoBehaviour, IPointerDownHandler
{
    public Animator animator;
    public GameObject HoverObject;
    public bool EnableEvent;

    public bool interactable = true, PlaySound = true;
    float interactableTime;
    public RectTransform thisRect;
    internal System.EventHandler<OnDownHandlerArgs> intersect, OnDown;

    internal void Awake()
    {
        hover = false;
    }
    internal bool hover
    {
        get
        {
            return HoverObject.activeSelf;
        }
        set
        {
            if (HoverObject)
            {
                HoverObject.SetActiveFix(value);
            }
        }
    }
    public void Update()
    {
        if (!animator)
            return;

        if (!interactable)
        {
            // interactableTime moves by 3 per second, so a full fade takes about a third of a
            // second. It serves as the normalized time of the "Disabled" state, so the animation
            // is scrubbed rather than played.
            interactableTime = Mathf.Min(1, interactableTime + Time.deltaTime * 3);
            if (HoverObject != null && HoverObject.activeInHierarchy)
            {
                HoverObject.SetActive(false);
            }
        }
        else
        {
            interactableTime = Mathf.Max(0, interactableTime - Time.deltaTime * 3);
        }
        if (animator.gameObject.activeInHierarchy)
            animator.Play("Disabled", 0, interactableTime);
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        // intersect fires on every press, even when the element is not interactable; OnDown and
        // the sound happen only for interactable presses that have subscribers.
        intersect?.Invoke(this, OnDownHandlerArgs.GetArgs(eventData));
        if (!interactable)
            return;
        if (OnDown != null)
        {
            if (PlaySound) StaticField<SoundManager>.get.ButtonDownSound();
            OnDown(this, OnDownHandlerArgs.GetArgs(eventData));
        }
    }

    internal bool Contains(Vector2 screePos)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            thisRect,
                                                screePos,
                                                StaticField<CameraManager>.get.UICamera,
                                                out Vector2 localPoint);//Проверям есть ли внутри квадрата меню кнопки
        return thisRect.rect.Contains(localPoint);
    }
}
// Evensts Args
class OnDownHandlerArgs : System.EventArgs
{
    internal PointerEventData eventData;
    /// <summary>
    /// One shared instance serves every event, so a handler must not keep it: the next GetArgs call
    /// overwrites eventData.
    /// </summary>
    static OnDownHandlerArgs args = new OnDownHandlerArgs();
    internal static OnDownHandlerArgs GetArgs(PointerEventData data)
    {
        args.eventData = data;
        return args;
    }
}
