/*
 * Base for menu panels that slide horizontally across the canvas. Pos sets the target side.
 * Setting it to Center plays a move sound unless disabled, makes the panel MenuManager's current
 * menu and refreshes it. _Update moves fadeTime toward -1, 0 or 1 at 6 units per second, so a full
 * slide from 1 to 0 takes about a sixth of a second. It shifts the rect by that eased fraction of
 * the canvas width and deactivates the panel once it is almost fully off-screen. Start records the
 * width and registers the panel.
 */
using System;
using UnityEngine;

internal abstract class SubMenu<T> : StaticField<T>, ISubMenu
    where T : MonoBehaviour
{
    public RectTransform thisRect;
    /// <summary>
    /// A panel starts fully off-screen to the right.
    /// </summary>
    private float _fadeTime = 1f;
    public object SendData { get; set; }

    public float fadeTime
    {
        get { return _fadeTime; }
        set { _fadeTime = value; }
    }

    internal bool CenterPos
    {
        get { return Pos == SubMenuPos.Center; }
    }

    internal bool isOpen
    {
        // Open means centred and within 0.05 of fully settled.
        get { return Pos == SubMenuPos.Center && Math.Abs(fadeTime) < 0.05f; }
    }

    private float offset;

    private SubMenuPos _Pos = SubMenuPos.Right;
    protected bool enableSound = true;
    public Type CallBackType { get; set; }

    public SubMenuPos Pos
    {
        get { return _Pos; }
        set
        {
            _Pos = value;
            // The side effects run on every assignment of Center, even when the panel is already
            // centred.
            if (Pos == SubMenuPos.Center)
            {
                if (enableSound)
                    SoundManager.get.MenuMover();
                MainManager.get.EventBraker(this, null);
                MenuManager.get.currentMenuState = this;
                ((ISubMenu)this).RefrasheStates();
            }
        }
    }

    public virtual void OpenWindow(ISubMenu callBack, ISubMenu callForward, object addParams = null)
    {
    }

    public void BackAction()
    {
        _BackAction();
    }

    protected abstract void _BackAction();
    protected abstract void RefrasheStates();

    bool ISubMenu.isOpenSet
    {
        get { return isOpen; }
    }

    public new GameObject gameObject
    {
        get { return base.gameObject; }
    }

    public override void Awake()
    {
        // The Right target is not Center, so resetting it here plays no sound and runs no refresh.
        Pos = SubMenuPos.Right;
        base.Awake();
    }

    public void Start()
    {
        // The width is measured once, so later changes to the canvas size are not followed.
        offset = MainManager.get.canvasRect.rect.width;
        MenuManager.get.SubMenus.Add(this);
    }

    void ISubMenu.RefrasheStates()
    {
        RefrasheStates();
    }

    void ISubMenu._Update()
    {
        switch (Pos)
        {
            case SubMenuPos.Left:
                fadeTime = Mathf.MoveTowards(fadeTime, -1, Time.deltaTime * 6f);
                break;
            case SubMenuPos.Center:
                fadeTime = Mathf.MoveTowards(fadeTime, 0, Time.deltaTime * 6f);
                break;
            case SubMenuPos.Right:
                fadeTime = Mathf.MoveTowards(fadeTime, 1, Time.deltaTime * 6f);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        Vector2 min = thisRect.offsetMin;
        // SmoothStep eases the slide. With fadeTime 0.25, t becomes 0.25² × (3 − 2 × 0.25) =
        // 0.156, so the rect sits at 0.156 × offset. Negative values move it left.
        min.x = Mathf.LerpUnclamped(0, offset, Mathf.SmoothStep(0, Math.Sign(fadeTime), Math.Abs(fadeTime)));
        thisRect.offsetMin = min;

        Vector2 max = thisRect.offsetMax;
        // Both edges shift by the same amount, so the panel moves without changing width.
        max.x = Mathf.LerpUnclamped(0, offset, Mathf.SmoothStep(0, Math.Sign(fadeTime), Math.Abs(fadeTime)));
        thisRect.offsetMax = max;


        // A panel resting off-screen is deactivated, and it becomes active again once its fadeTime
        // drops to 0.98 or below.
        if (Math.Abs(fadeTime) > 0.98f)
        {
            if (gameObject.activeInHierarchy)
                gameObject.SetActiveFix(false,true);
        }
        else
        {
            if (!gameObject.activeInHierarchy)
                gameObject.SetActiveFix(true,true);
        }
    }
}
