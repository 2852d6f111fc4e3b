/*
 * Drives one slot of a map list. The slot shows either a plus placeholder or a map, and it
 * switches hover and selection highlight objects on and off. Each fixed step it eases its local
 * position toward targetLocalPos. Hover and Select read and write the active state of their
 * objects, so those objects hold the state.
 */
using UnityEngine;
using UnityEngine.UI;

class MapPage_Item : MonoBehaviour
{
    public GameObject[] mapGoals;
    public Image mapGoalsSprite;
    public RectTransform parentRect;
    public RectTransform thisRect;
    public Text Text_MapName;
    public Text Text_Position;
    public Text Text_Size;
    public Animator animatorOnPage;
    public Image ScreenShot;
    internal bool use;

    public GameObject HoverObject;
    internal bool Hover
    {
        get { return HoverObject.activeSelf; }
        set { HoverObject.SetActiveFix(value, true); }
    }

    public GameObject SelectGamObject;
    internal bool Select
    {
        get { return SelectGamObject.activeSelf; }
        set { SelectGamObject.SetActiveFix(value, true); }
    }

    public GameObject PlusObject;
    public GameObject MapObject;
    public GameObject NoMapObect;

    internal Map TargetMap;
    /// <summary>
    /// A slot can be dragged only when it holds a map that is not static. SetPlus(true) clears the
    /// map, so a plus slot is never draggable.
    /// </summary>
    internal bool isDraggable { get { return TargetMap != null && !TargetMap.StaticMap; } }

    internal void SetPlus(bool value)
    {
        if (value)
        {
            PlusObject.SetActiveFix(true, true);
            MapObject.SetActiveFix(false, true);
            TargetMap = null;
        }
        else
        {
            PlusObject.SetActiveFix(false, true);
            MapObject.SetActiveFix(true, true);
        }
    }

    internal Vector3 targetLocalPos;

    /// <summary>
    /// Unity does not call this method itself, so some caller must run it each fixed step. A
    /// hovered slot stays where it is.
    /// </summary>
    public void ManualFixedUpdate()
    {
        if (Hover)
            return;
        // The blend factor is Time.fixedDeltaTime * 10. For example, a 0.02 s step gives 0.2 of
        // the way per call.
        transform.localPosition = MyVector3.Lerp(transform.localPosition, targetLocalPos, Time.fixedDeltaTime * 10);
    }
}
