/*
 * Lets players arrange themselves in a split-screen layout: each player is a view over the
 * session's global name, skin and slot arrays, each gets a draggable card on the layout picked by
 * player count, and edits are written back to the session state. Split_Position moves a dragged
 * card to another slot, swapping with any occupant, then asks the menus to refresh, which runs
 * RefrasheStates to save names, skins, slot indices and slot rotations. OpenWindow expects
 * SendData to already hold an ActivePlayersSortData, such as one from GetPlayerArray. Continue
 * passes the players on to the next menu in slot order.
 */
using System;
using System.Linq;
using Assets.Online;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// View of one player: PTRtoGlobal indexes the session's per-player arrays, and the override
/// fields, when set, are returned on read instead of the stored name and skin.
/// </summary>
[Serializable]struct ActivePlayers
{
    public string overrideName;
    public int? overrideSkin;

    [SerializeField]
    internal byte PTRtoGlobal;

    internal string name
    {
        get
        {
            return overrideName??StaticField<SessionManager>.get.MenuStates.PLAYER_Names[PTRtoGlobal];
        }

        set
        {
            // MenuStates is read, changed and assigned back so the write goes through its setter;
            // while overrideName is set, the getter keeps returning the override instead of this
            // stored value.
            var states = StaticField<SessionManager>.get.MenuStates;
            states.PLAYER_Names[PTRtoGlobal] = value;
            StaticField<SessionManager>.get.MenuStates = states;
        }
    }

    internal int dotSkin
    {
        get
        {
            return (overrideSkin != null) ? (int)overrideSkin : StaticField<SessionManager>.get.MenuStates.PLAYER_DotsSkin[PTRtoGlobal];
        }

        set
        {
            var states = StaticField<SessionManager>.get.MenuStates;
            states.PLAYER_DotsSkin[PTRtoGlobal] = value;
            StaticField<SessionManager>.get.MenuStates = states;
        }
    }

    /// <summary>
    /// Reads the slot index saved for this player in the layout for the given player-count index;
    /// PTRtoGlobal picks the player's entry, and that entry's own PTRtoGlobal field holds the slot.
    /// </summary>
    internal int SibildPos(int playerCount)
    {
        return StaticField<SessionManager>.get.MenuStates.activePlayers[playerCount].PlayersList[PTRtoGlobal].PTRtoGlobal;
    }

    /// <summary>
    /// Stores the slot index into that same entry, truncated to a byte.
    /// </summary>
    internal void SibildPos(int PlayerCountIndex, int value)
    {
        var states = StaticField<SessionManager>.get.MenuStates;
        states.activePlayers[PlayerCountIndex].PlayersList[PTRtoGlobal].PTRtoGlobal = (byte)value;
        StaticField<SessionManager>.get.MenuStates = states;
    }
}

[Serializable]
class ActivePlayersSortData
{
    [SerializeField]
    internal ActivePlayers[] PlayersList;
}

class Menu_2PLAYERS_SpleetScreen : SubMenu<Menu_2PLAYERS_SpleetScreen>
{
    internal Split_Item[] items = new Split_Item[0];
    public Split_PositionsParent[] PLAYERS_Scr;
    public Split_Item ItemPrefab;


    internal Split_PositionsParent workParent;
    internal ActivePlayersSortData activePlayers;
    private ISubMenu callBackSubMenu;
    private ISubMenu callForwardSubMenu;

    /// <summary>
    /// Copies the saved list for the default player count, renumbers each copy's PTRtoGlobal to its
    /// list index, then sorts by saved slot so the result is in seat order.
    /// </summary>
    internal ActivePlayersSortData GetPlayerArray()
    {
        var states = StaticField<SessionManager>.get.MenuStates;
        var array = states.activePlayers[states.DEF_PlayerCountIndex].PlayersList.ToArray();
        for (byte i = 0; i < array.Length; i++)
        {
            array[i].PTRtoGlobal = i;
        }
        // The comparer reads slots from layout index Length - 1, so 3 players use
        // activePlayers[2]. Renumbering must come first, because SibildPos finds the entry through
        // PTRtoGlobal.
        System.Array.Sort(array, (l, b) => l.SibildPos(array.Length - 1) - b.SibildPos(array.Length - 1));
        return new ActivePlayersSortData { PlayersList = array };
    }

    void AwakeManual()
    {
        ItemPrefab.gameObject.SetActiveFix(false);
    }

    /// <summary>
    /// Pushes the current card state back to the session; items[i] belongs to
    /// activePlayers.PlayersList[i] because OpenWindow creates the cards in that order.
    /// </summary>
    protected override void RefrasheStates()
    {
        // Split_Item.OnDisable clears wasInit, so a card that was hidden and shown again has its
        // skin selector reset from the stored skin before that value is read back below.
        for (int b = 0; b < items.Length; b++)
        {
            if (!items[b].wasInit)
            {
                items[b].skinSelector.SetValue(activePlayers.PlayersList[b].dotSkin);
                items[b].wasInit = true;
            }
        }

        var states = StaticField<SessionManager>.get.MenuStates;

        for (int i = 0; i < items.Length; i++)
        {
            // An edited name is checked by CheckPlayerName, then made distinct from the other
            // players' names, and the card's field is updated to the accepted result.
            if (items[i].nameInput.input.text != activePlayers.PlayersList[i].name)
            {
                activePlayers.PlayersList[i].name = StaticField<SessionManager>.get.MenuStates.CheckPlayerName(items[i].nameInput.input.text, i);
                activePlayers.PlayersList[i].name =ScriptExtensions.GetUniqueStringMoreThanOne(activePlayers.PlayersList[i].name, activePlayers.PlayersList.Select(p => p.name).ToArray());
                items[i].nameInput.SetText(activePlayers.PlayersList[i].name);
            }

            activePlayers.PlayersList[i].dotSkin = (byte)items[i].skinSelector.Value;

            // Saves which slot now holds this player's card, in the layout for this player count.
            activePlayers.PlayersList[i].SibildPos(activePlayers.PlayersList.Length - 1, Array.FindIndex(workParent.positions, p => p.currentItem == items[i]));
        }

        // Rotations are stored per slot, not per player, under row PlayersList.Length - 1.
        for (int i = 0; i < workParent.positions.Length; i++)
        {
            states.PLAYERRotate[activePlayers.PlayersList.Length - 1][i] = (byte)workParent.positions[i].currentRotation;
        }

        StaticField<SessionManager>.get.MenuStates = states;
    }

    /// <summary>
    /// _EnableItems must be a bool: true builds an editable card for each player, false only shows
    /// the slot markers.
    /// </summary>
    public override void OpenWindow(ISubMenu callBackSubMenu, ISubMenu callForwardSubMenu, object _EnableItems)
    {
        var EnableItems = (bool)_EnableItems;
        this.callBackSubMenu = callBackSubMenu;
        this.callForwardSubMenu = callForwardSubMenu;

        this.activePlayers = (ActivePlayersSortData)SendData;


        foreach (var thisParent in PLAYERS_Scr)
        {
            thisParent.gameObject.SetActiveFix(false);
        }

        // Layouts are indexed from two players, so 2 players use PLAYERS_Scr[0] and 4 players use
        // PLAYERS_Scr[2].
        workParent = PLAYERS_Scr[activePlayers.PlayersList.Length - 2];

        workParent.gameObject.SetActiveFix(true);

        // The layout's last child is shown only when cards are in use; cards are later placed just
        // before it.
        workParent.transform.GetChild(workParent.transform.childCount - 1).gameObject.SetActive(EnableItems);



        for (int i = 0; i < workParent.positions.Length; i++)
        {
            var thisPos = workParent.positions[i];

            thisPos.positionMarket.gameObject.SetActiveFix(!EnableItems);
            // Every slot gets the layout's slot array, so a drag started on one slot can find and
            // drop into any other.
            thisPos.positions = workParent.positions;
        }




        // Cards from an earlier opening are destroyed before new ones are built.
        for (int i = 0; i < items.Length; i++)
        {
            UnityEngine.Object.Destroy(items[i].gameObject);
        }

        this.items = new Split_Item[EnableItems ? activePlayers.PlayersList.Length : 0];

        if (EnableItems)
        {
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = UnityEngine.Object.Instantiate(ItemPrefab).GetComponent<Split_Item>();
                items[i].gameObject.SetActive(true);
                items[i].wasInit = true;
                items[i].transform.SetParent(workParent.positions[i].transform.parent, false);
                // Sibling index childCount - 2 keeps the card below the parent's last child; a
                // drag moves it to the very end so it draws on top.
                items[i].transform.SetSiblingIndex(items[i].transform.parent.childCount - 2);
                items[i].transform.localScale = ItemPrefab.transform.localScale;




                items[i].nameInput.SetText(activePlayers.PlayersList[i].name);
                // The selector is set up once from the skin list; a skin is disabled when its data
                // flags it and the store's paid check for its name is not 1.
                if (!items[i].skinSelector.wasInit)
                {
                    items[i].skinSelector.Initialize(StaticField<DotsSkinManager>.get.skinData.Select(s => s.sprite).ToArray(), null, StaticField<DotsSkinManager>.get.skinData.Select(s => s.DisableSprite && StaticField<Store>.get.GetPaid(s.SkinName) != 1).ToArray(), StaticField<DotsSkinManager>.get.skinData.Select(s => s.scale).ToArray());
                }

                items[i].skinSelector.SetValue(activePlayers.PlayersList[i].dotSkin);

                items[i].transform.position = workParent.positions[i].CenterPosition;
                items[i].lastPosition = workParent.positions[i];
                items[i].Highlight.SetActiveFix(false);
                // The label shows the player's 1-based number, taken from PTRtoGlobal rather than
                // from the slot.
                items[i].nameInput.PlayerIndex.text = "P" + (this.activePlayers.PlayersList[i].PTRtoGlobal + 1);
                workParent.positions[i].currentItem = items[i];
            }


        }

        for (int i = 0; i < workParent.positions.Length; i++)
        {
            // Uses the rotation row PlayersList.Length - 1, the same row RefrasheStates writes.
            workParent.positions[i].SetRotation(StaticField<SessionManager>.get.MenuStates.PLAYERRotate[activePlayers.PlayersList.Length - 1][i]);
        }


        callBackSubMenu.Pos = SubMenuPos.Left;
        this.fadeTime = 1;
        this.Pos = SubMenuPos.Center;
    }


    /// <summary>
    /// Builds the list in slot order: for slot i it finds the card placed there and takes the
    /// player at that card's index, since cards and players share indices. Without cards the list
    /// is copied as given. The result goes to the forward menu.
    /// </summary>
    public void Continue()
    {

        StaticField<MainManager>.get.EventBraker(this, null);
        var result = new ActivePlayersSortData();
        result.PlayersList = new ActivePlayers[activePlayers.PlayersList.Length];

        if (items.Length > 0)
        {
            for (int i = 0; i < activePlayers.PlayersList.Length; i++)
            {
                result.PlayersList[i] = activePlayers.PlayersList[Array.IndexOf(this.items, this.workParent.positions[i].currentItem)];
            }
        }
        else
        {
            result.PlayersList = activePlayers.PlayersList.ToArray();
        }


        callForwardSubMenu.SendData = result;
        callForwardSubMenu.OpenWindow(this, null, null);

    }

    /// <summary>
    /// Slides this menu off to the right and brings the previous menu back to the center.
    /// </summary>
    protected override void _BackAction()
    {
        this.Pos = SubMenuPos.Right;
        this.callBackSubMenu.Pos = SubMenuPos.Center;
    }
}


/// <summary>
/// A player's card; wasInit tells RefrasheStates whether the skin selector still shows the stored
/// skin, and lastPosition is the slot a drag started from.
/// </summary>
class Split_Item : MonoBehaviour
{
    public RectTransform thisRect;
    internal Split_Position lastPosition;
    public SkinSelection skinSelector;
    public InpuFieldOverride nameInput;
    public GameObject Highlight;

    internal bool wasInit;

    void OnDisable()
    {
        this.wasInit = false;
    }
}

/// <summary>
/// One drop slot in a layout. It holds at most one card through currentItem, moves that card toward
/// its centre each frame, and lights its highlight in frames when a dragged card hovers over it.
/// </summary>
class Split_Position : MonoBehaviour
{
    public RectTransform thisRect;
    public OnDownHandler onDown;
    public GameObject HighlihgtObject;
    internal Split_Item currentItem;
    private bool hover;
    internal Split_Position[] positions;
    public GameObject positionMarket;
    public ButtonOverride[] DirectionsButtons;

    /// <summary>
    /// Uses the assigned list if any, otherwise the split-screen menu's current players and cards;
    /// a label is found by taking the card's index in ItemsInUse into PlayersInUse.
    /// </summary>
    private ActivePlayersSortData PlayersInUse { get { return ActivePlayers ?? Menu_2PLAYERS_SpleetScreen.get.activePlayers; } }
    internal ActivePlayersSortData ActivePlayers;

    private Split_Item[] ItemsInUse { get { return Items ?? Menu_2PLAYERS_SpleetScreen.get.items; } }
    internal Split_Item[] Items;
    internal int currentRotation = -1;



    void Awake()
    {
        onDown.OnDown += OnDown;
    }

    /// <summary>
    /// Ignores presses on an empty slot or while the layout is inactive. Otherwise the card is
    /// detached, so no slot owns it until it lands, and the rest of the drag runs in actions
    /// registered with MainManager for the same touch.
    /// </summary>
    void OnDown(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        if (this.currentItem == null || !this.positions[0].gameObject.activeInHierarchy)
        {
            return;
        }


        var dragItem = this.currentItem;
        this.currentItem = null;
        dragItem.lastPosition = this;
        dragItem.Highlight.SetActiveFix(true);
        dragItem.transform.SetSiblingIndex(dragItem.transform.parent.childCount - 1);

        Vector2 localPoint;







        bool wasFinish = false;
        var touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
        var ItemParent = dragItem.transform.parent.GetComponent<RectTransform>();
        // startPos is moved by each pointer delta in the parent's local space, so the card keeps
        // its offset from the finger.
        var startPos = dragItem.transform.localPosition;
        var oldLocalPoint = startPos;






        RectTransformUtility.ScreenPointToLocalPointInRectangle(ItemParent, touch.position, StaticField<CameraManager>.get.UICamera, out localPoint);
        var startLocalPoint = localPoint;

        var wasDragged = false;

        StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT,
            () => touch.phase == TouchPhase.Ended,
            () =>
            {

                RectTransformUtility.ScreenPointToLocalPointInRectangle(ItemParent, touch.position, StaticField<CameraManager>.get.UICamera, out localPoint);
                startPos += (Vector3)localPoint - oldLocalPoint;
                oldLocalPoint = localPoint;
                // Movement under 15 local units from the press point still counts as a tap; once
                // that is passed, wasDragged stays true and the card follows every frame.
                if (!wasDragged && MathFix.DistanceTo32_FIX(startLocalPoint, localPoint) < 15)
                {
                    return;
                }

                wasDragged = true;
                dragItem.transform.localPosition = startPos;


                foreach (var pos in this.positions)
                {
                    // Flags slots under the finger; LateUpdate shows the highlight and clears the
                    // flag each frame.
                    if (pos.onDown.Contains(touch.position))
                    {
                        pos.hover = true;
                    }
                }
            },
            () =>
            {


                // A tap without dragging focuses the card's name field instead of moving it.
                if (!wasDragged)
                {
                    dragItem.nameInput.input.Select();
                }
                else
                {

                    foreach (var position in this.positions)
                    {
                        if (position.onDown.Contains(touch.position))
                        {
                            if (position.currentItem != null)
                            {

                                // An occupied target hands its card to the slot the drag began on,
                                // or to the first other empty slot if that one is filled; dropping
                                // P1's card on P2's slot sends P2's card to P1's old slot.
                                var lp = dragItem.lastPosition;
                                if (lp == null || lp.currentItem != null)
                                {
                                    lp = this.positions.First(p => p != position && p.currentItem == null);
                                }
                                lp.currentItem = position.currentItem;
                                position.currentItem = null;
                                lp.currentItem.nameInput.PlayerIndex.text = "P" + (this.PlayersInUse.PlayersList[Array.IndexOf(ItemsInUse, lp.currentItem)].PTRtoGlobal + 1);

                            }




                            position.currentItem = dragItem;
                            dragItem.nameInput.PlayerIndex.text = "P" + (this.PlayersInUse.PlayersList[Array.IndexOf(ItemsInUse, dragItem)].PTRtoGlobal + 1);



                            MenuManager.get.RefreshWindows();
                            wasFinish = true;
                            break;
                        }
                    }
                }
            },
            () =>
            {
                // If no slot took the card, it returns to its starting slot or the first empty
                // one; windows refresh only when the touch actually ended.
                if (!wasFinish)
                {
                    var lp = dragItem.lastPosition;
                    if (lp == null || lp.currentItem != null)
                    {
                        lp = this.positions.First(p => p.currentItem == null);
                    }
                    lp.currentItem = dragItem;
                    if (touch.phase == TouchPhase.Ended)
                    {
                        MenuManager.get.RefreshWindows();
                    }

                }

                dragItem.Highlight.SetActiveFix(false);
                dragItem.transform.SetSiblingIndex(dragItem.transform.parent.childCount - 2);
            }, CheckType.After);




    }

    void LateUpdate()
    {

        this.HighlihgtObject.SetActiveFix(this.hover);
        this.hover = false;

        // Cards glide to the slot centre at 630 units per second instead of jumping.
        if (this.currentItem != null)
        {
            this.currentItem.transform.position = MyVector3.MoveTowards(this.currentItem.transform.position, CenterPosition, Time.deltaTime * 630f);
        }
    }




    /// <summary>
    /// With direction buttons, the sum of their positions is divided by 4, which is their mean when
    /// there are four; without them, the slot's own position is used.
    /// </summary>
    internal Vector3 CenterPosition
    {
        get
        {
            return DirectionsButtons.Length == 0 ? this.transform.position :
                       DirectionsButtons.Select(b => b.transform.position).SumConverter() / 4f;
        }
    }

    /// <summary>
    /// Stores the direction and shows the indicator of only the button at that index; -1, the
    /// initial value, shows none.
    /// </summary>
    public void SetRotation(int direction)
    {
        this.currentRotation = direction;

        for (int i = 0; i < DirectionsButtons.Length; i++)
        {
            DirectionsButtons[i].param[0].gameObject.SetActiveFix(direction == i);
        }
    }

}

class Split_PositionsParent : MonoBehaviour
{
    public Split_Position[] positions;
}
