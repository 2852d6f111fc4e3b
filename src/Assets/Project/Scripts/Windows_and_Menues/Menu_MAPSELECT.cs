/*
 * Runs the paged map picker, a 4×4 grid of pooled tiles over MapDataManager's shared loadedMaps
 * list, where slot 0 of every page is a "no map" tile and a plus tile follows the last map. Map
 * positions in the list and "full" grid indices convert through ADD_EMTY_ITEMS and
 * REMOVE_EMTY_ITEMS. UpdatePage redraws the tiles for a page, SelectItem turns a full index into a
 * selection, page and saved ID, and OnSelectDown handles taps, drag reordering, page flips,
 * duplicate and delete. The open and edit methods link the picker to the caller's submenu, the map
 * editor and password prompts. Update slides the panel in or out.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using static MyTouchModule;

using static ScriptExtensions;
using System.Text.RegularExpressions;
using System.IO;

internal class Menu_MAPSELECT : StaticField<Menu_MAPSELECT>, ESCAPECALLER
{
    /// <summary>
    /// Template tile that AwakeManual clones once per slot; the clones share its parent and scale,
    /// and the template itself is hidden.
    /// </summary>
    public GameObject MapItem_prefab;
    public GameObject MapInfoObect;

    public ButtonOverride MapNames_button;
    public MapSelector mapFiller;

    public RectTransform ItemParent;

    public Sprite NO_SCREENSHOT;

    /// <summary>
    /// A press on the grid area is routed to OnSelectDown.
    /// </summary>
    public OnDownHandler SelectRectOnDown;


    /// <summary>
    /// Drop targets that become interactable only while a draggable tile is dragged; their hover
    /// flags on release decide between duplicating and deleting.
    /// </summary>
    public OnDownHandler DublicateOnDown;
    public OnDownHandler DeleteOnDown;
    /// <summary>
    /// Page buttons; tapping flips a page on release, and holding a dragged tile over one flips
    /// pages too.
    /// </summary>
    public OnUpDownEvent PageRight;
    public OnUpDownEvent PageLeft;

    /// <summary>
    /// Map chosen in the picker, or null when the "no map" slot is chosen; BackAction hands it to
    /// OnSelect and the edit window opens it.
    /// </summary>
    internal Map currentSelected;

    /// <summary>
    /// Exactly GridSize*GridSize tiles reused on every page; array order is slot order on the
    /// current page, and MoveItem reorders it during drags.
    /// </summary>
    MapPage_Item[] items;
    bool _HideText;

    /// <summary>
    /// Setting this shows param[0] of the names button when names are hidden, toggles every tile's
    /// name label the other way, and saves the flag in the session, so items must already exist.
    /// </summary>
    private bool HideText
    {
        get
        {
            return _HideText;
        }
        set
        {
            _HideText = value;
            MapNames_button.param[0].SetActiveFix(value);
            for (int a = 0; a < items.Length; a++)
            {
                items[a].Text_MapName.gameObject.SetActiveFix(!_HideText);
            }
            StaticField<SessionManager>.get.SetData("HideText", value, Compress.none);
        }
    }
    /// <summary>
    /// Four columns by four rows gives 16 slots per page, and slot 0 of each page holds no map, so
    /// a page shows at most 15 maps.
    /// </summary>
    internal const int GridSize = 4;
    private int PAGEOFFSET { get { return currentPage * GridSize * GridSize; } }
    /// <summary>
    /// Converts a loadedMaps index into a full grid index by adding one empty slot per 15 maps,
    /// e.g. 0 → 1, 14 → 15, 15 → 17 (16 is page 1's empty slot). An input of -1 gives -1.
    /// </summary>
    private int ADD_EMTY_ITEMS(int itemI)
    {
        return itemI + Mathf.CeilToInt((itemI + 1f) / ((GridSize * GridSize) - 1f));
    }
    /// <summary>
    /// Converts a full grid index back to a loadedMaps index by dropping one slot per 16, e.g. 1 →
    /// 0, 15 → 14, 17 → 15. Slot 0 of a page gives the last map of the page before, and 0 gives -1.
    /// </summary>
    private int REMOVE_EMTY_ITEMS(int itemI)
    {
        return itemI - Mathf.CeilToInt((itemI + 1f) / ((GridSize * GridSize) + 0f));
    }
    /// <summary>
    /// Number of full indices in use, empty slots included. With 3 maps this is ADD_EMTY_ITEMS(2)+1
    /// = 4 (indices 0–3); with 15 maps it is 16, and with none it is 1.
    /// </summary>
    private int ITEMS_COUNT
    {
        get
        {
            return (loadedMaps.Count == 0) ? 1 : ADD_EMTY_ITEMS(loadedMaps.Count - 1) + 1;
        }
    }
    /// <summary>
    /// With 15 maps ITEMS_COUNT is 16, so this is 1: a second page holding only its empty slot and
    /// the plus tile.
    /// </summary>
    private int LASTPAGESINDEX { get { return ITEMS_COUNT / GridSize / GridSize; } }
    /// <summary>
    /// Shared list whose order is the display order; reordering, inserting or removing here changes
    /// what every page shows.
    /// </summary>
    private List<Map> loadedMaps { get { return StaticField<MapDataManager>.get.loadedMaps; } }

    /// <summary>
    /// Tiles must be built before HideText is assigned, because its setter walks items. The panel
    /// starts inactive and Update shows it later.
    /// </summary>
    private void AwakeManual()
    {
        base.Awake();
        gameObject.SetActive(false);

        items = new MapPage_Item[GridSize * GridSize];
        for (int a = 0; a < items.Length; a++)
        {
            items[a] = Instantiate(MapItem_prefab).GetComponent<MapPage_Item>();
            items[a].transform.SetParent(MapItem_prefab.transform.parent, false);
            items[a].transform.localScale = MapItem_prefab.transform.localScale;
            items[a].transform.localPosition = items[a].targetLocalPos = GetPosByIndex(a);
            items[a].gameObject.SetActiveFix(false);
        }


        MapItem_prefab.gameObject.SetActiveFix(false);

        // Restores the saved name visibility and last selection; names default to hidden when
        // nothing is saved.
        var hideObj = StaticField<SessionManager>.get.GetData("HideText", Compress.none);
        if (hideObj != null)
        {
            HideText = (bool)hideObj;
        }
        else
        {
            HideText = true;
        }

        var lastSel = StaticField<SessionManager>.get.GetData("lastSelectID", Compress.none);
        if (lastSel != null)
        {
            lastSelectID = (string)lastSel;
        }


        // Hooks grid presses, editor open and close events, and release on the page buttons.
        SelectRectOnDown.OnDown += OnSelectDown;
        StaticField<EventsManager>.get.OtherEvents.OnEditorOpen += OnEditorOpen;
        StaticField<EventsManager>.get.OtherEvents.OnEditorClose += OnEditorClose;
        PageRight.OnUp += PageRight_OnUp;
        PageLeft.OnUp += PageLeft_OnUp;

    }


    /// <summary>
    /// Game shown behind the editor; set by OnEditorOpen and cleared by OnEditorClose, which
    /// expects OnEditorOpen to have run first.
    /// </summary>
    GameAbstract targetGame;
    /// <summary>
    /// Hides every game and its UI, then shows the first DotsBox game; First throws if none exists.
    /// </summary>
    private void OnEditorOpen(object sender, EventArgs eventArgs)
    {
        foreach (var a in StaticField<GameManager>.get.GetAllGames)
        {
            a.gameObject.SetActiveFix(false);
            a.uimanager.gameObject.SetActiveFix(false);
        }

        targetGame = StaticField<GameManager>.get.GetAllGames.First(g => g.GetGameType == GameType.DotsBox);
        targetGame.gameObject.SetActiveFix(true);
    }

    private void OnEditorClose(object sender, EventArgs eventArgs)
    {
        targetGame.gameObject.SetActiveFix(false);
        targetGame = null;
    }

    /// <summary>
    /// Only sets target positions from the current array order; the tiles' own fixed update moves
    /// them there.
    /// </summary>
    void UpdateItemPoses()
    {
        for (int a = 0; a < items.Length; a++)
        {
            items[a].targetLocalPos = GetPosByIndex(a);
        }
    }
    /// <summary>
    /// Starts at -1 so the first UpdatePage always counts as a page change.
    /// </summary>
    private int currentPage = -1;
    /// <summary>
    /// Empty string means the "no map" slot is selected; otherwise it holds the selected map's
    /// UniqueID and is saved in the session.
    /// </summary>
    private string lastSelectID = string.Empty;
    /// <summary>
    /// Redraws all tiles for a page. On a page change it replays the tile animation, carries any
    /// dragged tile over to the new page, then fills each slot as the empty slot, the plus tile, a
    /// map tile, or hides it.
    /// </summary>
    private void UpdatePage(int page)
    {
        // Negative means moving forward (right), positive means moving back.
        int pageDif = currentPage - page;
        bool wasOffsetChant = pageDif != 0;
        currentPage = page;

        if (wasOffsetChant)
        {
            // Only idle, visible tiles replay ANIM1 from the start; a dragged tile keeps its
            // state.
            for (int a = 0; a < items.Length; a++)
            {
                if (items[a].use || !items[a].gameObject.activeInHierarchy)
                {
                    continue;
                }
                items[a].animatorOnPage.Play("ANIM1", 0, 0);
            }


            int addInd = 0;
            // Iterates a copy because MoveItem rebuilds the items array.
            foreach (var a in items.ToArray())
            {
                if (pageDif < 0)
                {
                    // Slots on the new page that still hold maps after slot 0, e.g. ITEMS_COUNT 20
                    // on page 1 gives 20-16-1 = 3. A dragged tile goes to slot 1; if the page has
                    // no map slot, the drag is dropped.
                    int max_val = ITEMS_COUNT - currentPage * GridSize * GridSize-1;
                    if (a.use)
                    {
                        if (addInd < max_val)
                        {
                            MoveItem(a, addInd++ + 1);
                        }
                        else
                        {
                            a.Hover = false;
                            a.use = false;
                        }
                    }
                }
                else if (pageDif > 0)
                {
                    if (a.use)
                    {
                        // Going back, the dragged tile lands in the last slot (15) of the earlier
                        // page.
                        MoveItem(a, GridSize * GridSize - addInd++ - 1);
                    }
                }
            }

            // Sibling data is refreshed because MoveItem has changed loadedMaps order.
            StaticField<MapDataManager>.get.UpdateSibbilding();
        }
        // Left is disabled on page 0 and right on the last page.
        PageLeft.interactable = currentPage != 0;
        PageRight.interactable = currentPage != LASTPAGESINDEX;

        UpdateItemPoses();

        bool wasCreateButton = false;
        for (int a = 0; a < items.Length; a++)
        {
            items[a].gameObject.SetActiveFix(true);
            items[a].Text_MapName.gameObject.SetActiveFix(!HideText);
            // Shows a 1-based number counted after the forever maps, e.g. full index 5 is map 4,
            // so with 3 forever maps it reads 4+1-3 = 2.
            items[a].Text_Position.text = (REMOVE_EMTY_ITEMS(a + GridSize * GridSize * currentPage) + 1 - StaticField<MapDataManager>.get.foreverMaps.Count).ToString();

            // After a page change, idle tiles jump straight to their slot; otherwise they animate
            // toward it.
            if (wasOffsetChant && !items[a].use)
            {
                items[a].transform.localPosition = items[a].targetLocalPos = GetPosByIndex(a);
            }
            else
            {
                items[a].targetLocalPos = GetPosByIndex(a);
            }

            items[a].TargetMap = null;

            bool skipSetState = false;
            // Slot 0 is the "no map" tile and is selected when lastSelectID is empty.
            if (a == 0)
            {
                items[a].NoMapObect.SetActiveFix(true);
                items[a].MapObject.SetActiveFix(false);
                items[a].PlusObject.SetActiveFix(false);
                items[a].Select = lastSelectID == string.Empty;
                skipSetState = true;
            }
            else if (a + currentPage * GridSize * GridSize >= ITEMS_COUNT && !wasCreateButton)
            {
                items[a].NoMapObect.SetActiveFix(false);
                items[a].MapObject.SetActiveFix(false);
                items[a].PlusObject.SetActiveFix(true);
                items[a].Select = false;
                skipSetState = true;
                wasCreateButton = true;
            }

            if (!skipSetState)
            {
                // Remaining slots map back to loadedMaps; an index past the end leaves TargetMap
                // null and the tile is hidden below.
                int targetIndex = REMOVE_EMTY_ITEMS(a + currentPage * GridSize * GridSize);
                items[a].TargetMap = (targetIndex < loadedMaps.Count) ? loadedMaps[targetIndex] : null;
                if (items[a].TargetMap != null)
                {
                    items[a].NoMapObect.SetActiveFix(false);
                    items[a].MapObject.SetActiveFix(true);
                    items[a].PlusObject.SetActiveFix(false);

                    // Names are cut to at most 20 characters.
                    items[a].Text_MapName.text = items[a].TargetMap.DysplayName.Substring(0, Math.Min(items[a].TargetMap.DysplayName.Length, 20));
                    items[a].Text_Size.text = items[a].TargetMap.CellsWidth + "x" + items[a].TargetMap.CellsHeight;

                    items[a].ScreenShot.sprite = items[a].TargetMap.ScreenShotSprite;
                    items[a].Select = string.Compare(items[a].TargetMap.UniqueID, lastSelectID, StringComparison.Ordinal) == 0;

                    // The first goal entry picks both the goal sprite and which goal marker to
                    // show.
                    int goalInd = (int)items[a].TargetMap.MapParamsStruct.goal[0];
                    items[a].mapGoalsSprite.sprite = StaticField<GoalManager>.get.GoalSprites[goalInd];
                    for (int b = 0; b < items[a].mapGoals.Length; b++)
                    {
                        items[a].mapGoals[b].SetActive(b == goalInd && !items[a].TargetMap.StaticMap);
                    }
                    // Static maps hide their goal marker, size label and position label.
                    items[a].Text_Size.transform.parent.gameObject.SetActive(!items[a].TargetMap.StaticMap);
                    items[a].Text_Position.transform.parent.gameObject.SetActive(!items[a].TargetMap.StaticMap);

                    skipSetState = true;
                }
            }

            // Slots that are neither special nor backed by a map are hidden.
            if (!skipSetState)
            {
                items[a].gameObject.SetActiveFix(false);
            }
        }
    }
    /// <summary>
    /// Takes a full grid index. Slot 0 of a page clears the selection; any other index is clamped
    /// to the last item and resolved to a map. Either way it records lastPage, redraws the page,
    /// tells mapFiller and saves lastSelectID.
    /// </summary>
    private void SelectItem(int ind)
    {
        if (ind == -1)
        {
            Debug.LogError("ERROR SELECT MAP -1");
            return;
        }

        // Page of the requested index, e.g. 17 gives page 1; reused when reopening and after
        // deletes.
        lastPage = ind / GridSize / GridSize;
        // Choosing slot 0 also hides the info panel and the filler's config object.
        if (ind % (GridSize * GridSize) == 0)
        {
            currentSelected = null;
            lastSelectID = string.Empty;
            MapInfoObect.SetActiveFix(false);
            UpdatePage(ind / GridSize / GridSize);
            mapFiller.OnMapChangedLocal(null);
            mapFiller.targetConfig.gameObject.SetActive(false);
            StaticField<SessionManager>.get.SetData("lastSelectID", lastSelectID, Compress.none);
            return;
        }

        int selectI = ind;
        // Indices past the end are pulled back to the last full index.
        if (selectI > (ITEMS_COUNT - 1))
        {
            selectI = ITEMS_COUNT - 1;
        }
        MapInfoObect.SetActiveFix(true);

        var map = loadedMaps[REMOVE_EMTY_ITEMS(selectI)];
        lastSelectID = map.UniqueID;
        currentSelected = map;
        // The page is recomputed from the map's list position, e.g. map 15 → full 17 → page 1.
        UpdatePage(ADD_EMTY_ITEMS(loadedMaps.IndexOf(map)) / GridSize / GridSize);
        mapFiller.OnMapChangedLocal(map);
        StaticField<SessionManager>.get.SetData("lastSelectID", lastSelectID, Compress.none);
    }

    // ФУНКЦИЯ ПОЛУЧЕНИЯ НЕЖНЫХ КООРДИНАТ ПО ТВЕРДЫМ КООРДИНАТАМ!
    private Vector3 result_v;
    /// <summary>
    /// Maps a slot to the centre of its cell, counting from the parent origin to the right and
    /// downward. With a 400×400 parent, cells are 100×100 and slot 5 (column 1, row 1) gives (150,
    /// -150, 0).
    /// </summary>
    public Vector3 GetPosByIndex(int i)
    {
        float width = ItemParent.rect.size.x / GridSize;
        float height = ItemParent.rect.size.y / GridSize;

        float width_h = width / 2;
        float height_h = height / 2;

        result_v.Set(i % GridSize * width + width_h, i / GridSize * height + height_h, 0);
        result_v.y = -result_v.y;

        return result_v;
    }
    int lastPage;
    /// <summary>
    /// Turns a screen point into a full grid index on the current page. A point outside the grid
    /// counts as the page's last slot, limited to ITEMS_COUNT-1.
    /// </summary>
    private int GetFullIndexFromCoord(Vector2 screePos)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ItemParent, screePos, StaticField<CameraManager>.get.UICamera, out localPoint);
        // For example, on page 0 with ITEMS_COUNT 10 an outside point gives min(9, 15) = 9.
        if (!ItemParent.rect.Contains(localPoint))
        {
            return Math.Min(ITEMS_COUNT - 1, (currentPage + 1) * GridSize * GridSize - 1);
        }

        // Makes x count from the left edge and y from the top edge, so row 0 is the top row like
        // in GetPosByIndex.
        localPoint.x -= ItemParent.rect.x;
        localPoint.y = ItemParent.rect.size.y - (localPoint.y - ItemParent.rect.y);

        float width = ItemParent.rect.size.x / GridSize;
        float height = ItemParent.rect.size.y / GridSize;

        int x = MathFix.Clamp(Mathf.FloorToInt(localPoint.x / width), 0, GridSize - 1);
        int y = MathFix.Clamp(Mathf.FloorToInt(localPoint.y / height), 0, GridSize - 1);

        // With a centred 400×400 rect, local point (-150, 150) becomes (50, 50): column 0, row 0,
        // slot 0 of the current page.
        return x + y * GridSize + currentPage * GridSize * GridSize;
    }
    /// <summary>
    /// Drop index for a dragged tile: kept inside the used range, never on a page's empty slot, and
    /// on page 0 never before the forever maps.
    /// </summary>
    private int GetClampIndexFromCoord(Vector2 screePos)
    {

        int ind = MathFix.Clamp(GetFullIndexFromCoord(screePos), 0, ITEMS_COUNT - 1);

        // Slot 0 is bumped to slot 1 of the same page.
        if (ind % (GridSize * GridSize) == 0)
        {
            ind++;
        }

        // With 3 forever maps, page 0 drops are clamped to index 4 or later, so fixed maps keep
        // their places.
        if (ind < GridSize * GridSize)
        {
            ind = MathFix.Clamp(ind, StaticField<MapDataManager>.get.foreverMaps.Count + 1, ITEMS_COUNT - 1);
        }

        return ind;
    }

    // ФУНКЦИЯ ОБНОВЛЕНИЯ ПОЗИЦИИ STARTPOS ДЛЯ ПРИЛИПАНИЯ К КУРСОРУ (СО СДВИГОМ), ЕСЛИ КОМПОНЕНТ ВЫТАЩЕН ИЗ КОЛОДЫ
    public void OnSelectDown(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        // Starts a press on a tile: records the start slot, then registers a tracker with
        // MainManager that follows the touch and acts on release.
        Vector2 localPoint;
        MyTouch touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
        int oldIndex = GetFullIndexFromCoord(touch.position);
        int startIndex = oldIndex;
        // The full index is turned into a slot on the current page to find the tile.
        MapPage_Item item = items[oldIndex - currentPage * GridSize * GridSize];

        // A tile already marked use is ignored; the flag stops a second press on the same tile.
        if (item.use) return;
        item.use = true;
        if (!item.gameObject.activeInHierarchy) return;

        item.Hover = true;
        // Moves the tile to the last sibling so it is drawn above the others while dragged.
        item.transform.SetSiblingIndex(item.transform.parent.childCount - 1);
        Vector3 startPos = item.transform.localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ItemParent, touch.position, StaticField<CameraManager>.get.UICamera, out localPoint);
        Vector2 oldLocalPoint = localPoint;

        bool moved = false;
        // Tiles that are not draggable start with wasFinal false; a release inside the grid then
        // sets it.
        bool wasFinal = item.isDraggable;

        float pageRight_time = 0;
        float pageLeft_time = 0;
        bool backAction = false;

        int startPage = currentPage;
        bool error = false;
        // The delegates are an end test (touch ended or error set), a per-move step, a release
        // handler and a final reset that redraws the page.
        StaticField<MainManager>.get.AddPredAction
        (
        null,

        ActionType.INPUT_EVENT,
        delegate { return touch.phase == TouchPhase.Ended || error; }

        ,
        delegate
        {
            // Any page change or leaving the grid counts as movement, so release will not be
            // treated as a tap.
            if (currentPage != startPage)
            {
                moved = true;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ItemParent, touch.position, StaticField<CameraManager>.get.UICamera, out localPoint);
            if (!ItemParent.rect.Contains(localPoint))
            {
                moved = true;
            }

            // Only draggable tiles follow the finger and can be reordered, duplicated or deleted.
            if (item.isDraggable)
            {
                DublicateOnDown.interactable = DeleteOnDown.interactable = true;



                // The tile moves by the touch's change since the previous step, so it keeps its
                // offset from the finger.
                startPos += (Vector3)localPoint - (Vector3)oldLocalPoint;
                item.transform.localPosition = startPos;
                oldLocalPoint = localPoint;

                // When the finger crosses into another valid slot, the map is moved there in
                // loadedMaps and the tiles reflow.
                int newIndex = GetClampIndexFromCoord(touch.position);
                if (oldIndex != newIndex)
                {
                    moved = true;
                    MoveItem(item, newIndex - currentPage * GridSize * GridSize);
                    oldIndex = newIndex;

                }
                DublicateOnDown.hover = DublicateOnDown.Contains(touch.position);
                DeleteOnDown.hover = DeleteOnDown.Contains(touch.position);
                if (!PageLeft.use)
                {
                    PageLeft.hover = PageLeft.Contains(touch.position);
                }
                // Each page button's dwell timer resets when the finger leaves it and grows while
                // it hovers without being pressed.
                if (!PageLeft.hover)
                {
                    pageLeft_time = 0;
                }
                if (!PageLeft.use && PageLeft.hover)
                {
                    pageLeft_time += Time.deltaTime;
                }
                if (!PageRight.use)
                {
                    PageRight.hover = PageRight.Contains(touch.position);
                }
                if (!PageRight.hover)
                {
                    pageRight_time = 0;
                }
                if (!PageRight.use && PageRight.hover)
                {
                    pageRight_time += Time.deltaTime;
                }
                // Holding over a page button for more than half a second flips the page and
                // restarts the timer.
                if (pageLeft_time > 0.5f)
                {
                    pageLeft_time = 0;

                    PageLeft_DO();
                }
                if (pageRight_time > 0.5f)
                {
                    pageRight_time = 0;


                    // For example, ITEMS_COUNT 17 on page 0 gives 17-16 = 1: the next page would
                    // hold only its empty slot and plus tile, so the drag is cancelled before
                    // flipping.
                    if (ITEMS_COUNT - (currentPage + 1) * GridSize * GridSize <= 1)
                    {
                        error = true;
                        item.Hover = false;
                        item.use = false;
                    }

                    PageRight_DO();
                }
            }
            else
            {
                // Non-draggable tiles stay highlighted only while the finger is over their start
                // slot.
                var ind = GetFullIndexFromCoord(touch.position);
                item.Hover = oldIndex == ind;
            }
        }
        ,
        delegate
        {
            // A cancelled drag does nothing on release.
            if (error) return;
            if (item.TargetMap != null)
            {
                item.Hover = false;
                item.use = false;
                // Dropping on Duplicate or Delete takes priority over reordering.
                if (DublicateOnDown.hover || DeleteOnDown.hover)
                {
                    wasFinal = true;
                    if (DublicateOnDown.hover)
                    {
                        // A duplicated tile is put back in its start slot when the page did not
                        // change.
                        if (startPage == currentPage)
                        {
                            MoveItem(item, startIndex - currentPage * GridSize * GridSize);
                        }
                        // The copy goes right after the original's list position, e.g. start index
                        // 5 (map 4) inserts at 5.
                        Dublicate(item.TargetMap, REMOVE_EMTY_ITEMS(startIndex) + 1);
                    }
                    else
                    {
                        Delete(item.TargetMap);
                    }
                }
                else if (!moved)
                {
                    // A tap without movement selects the map only if released over its start slot.
                    if (GetFullIndexFromCoord(touch.position) == startIndex)
                    {
                        SelectItem(ADD_EMTY_ITEMS(loadedMaps.IndexOf(item.TargetMap)));
                    }
                }
                else if (!wasFinal)
                {
                    // A non-draggable map tile released inside the grid only sets wasFinal.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(ItemParent, touch.position, StaticField<CameraManager>.get.UICamera, out localPoint);
                    if (ItemParent.rect.Contains(localPoint))
                    {
                        wasFinal = true;
                    }
                }
            }
            else if (startPage == currentPage)
            {
                // The empty slot and plus tile act only on release on the page where they were
                // pressed.
                item.use = false;
                if (item.Hover)
                {
                    // The plus tile creates a map; the empty slot selects "no map" and closes the
                    // picker after the final reset.
                    if (item.PlusObject.activeInHierarchy)
                    {
                        CreateMap();
                    }
                    else
                    {
                        SelectItem(currentPage * GridSize * GridSize);
                        backAction = true;
                    }
                }
                item.Hover = false;
            }
            
        }
        ,
        delegate
        {
            // Clears drag state, disables the drop targets and redraws the page before any close.
            item.Hover = false;
            item.use = false;
            DublicateOnDown.interactable = DeleteOnDown.interactable = DublicateOnDown.hover = DeleteOnDown.hover = false;
            UpdatePage(currentPage);
            if (backAction)
            {
                BackAction();
            }
        }
        ,
        CheckType.After
        );
    }


    /// <summary>
    /// Moves the dragged tile's map in loadedMaps to the position of the map shown at targetPos (a
    /// slot on the current page), then moves the tile to that slot in items.
    /// </summary>
    void MoveItem(MapPage_Item item, int targetPos)
    {
        int moveItemInLoadedInd = StaticField<MapDataManager>.get.IdToSiblidingIndex[item.TargetMap.UniqueID];
        // targetPos plus the page offset must resolve to an existing map, because loadedMaps is
        // indexed directly here.
        int pos = StaticField<MapDataManager>.get.IdToSiblidingIndex[loadedMaps[REMOVE_EMTY_ITEMS(targetPos + currentPage * GridSize * GridSize)].UniqueID];
        ArrayUtility.MoveTo(loadedMaps, moveItemInLoadedInd, pos);

        // The tile is removed and reinserted, so items keeps its length and order matches slots.
        int findItemInd = ArrayUtility.IndexOf(items, item);
        ArrayUtility.RemoveAt(ref items, findItemInd);
        if (targetPos < items.Length)
        {
            ArrayUtility.Insert(ref items, targetPos, item);
        }
        else
        {
            ArrayUtility.Add(ref items, item);
        }
        UpdateItemPoses();
        StaticField<MapDataManager>.get.UpdateSibbilding();
    }

    private void PageRight_OnUp(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        PageRight_DO();
    }

    private void PageLeft_OnUp(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        PageLeft_DO();
    }

    /// <summary>
    /// Does nothing on page 0; PageRight_DO does nothing on the last page.
    /// </summary>
    public void PageLeft_DO()
    {
        if (currentPage == 0) return;
        UpdatePage(currentPage - 1);
    }
    public void PageRight_DO()
    {
        if (currentPage == LASTPAGESINDEX) return;
        UpdatePage(currentPage + 1);
    }
    /// <summary>
    /// Adds a new map at the end of the list and selects it, then opens the editor on it with the
    /// parameter window first.
    /// </summary>
    private void CreateMap()
    {
        Map createMap = StaticField<MapDataManager>.get.EditorNewMap();
        AddItem(createMap);

        // OpenMapEditWindow reads currentSelected, so it must be set before the call.
        currentSelected = createMap;

        OpenMapEditWindow();

        StaticField<Menu_MAPEDIT>.get.fadeTime = -1;


        StaticField<Menu_MAPEDIT>.get.m_reference_map = StaticField<Menu_MAPEDIT>.get.m_map = currentSelected;
        StaticField<Menu_MAPPARAMS>.get.SETAPPLY = true;
        StaticField<Menu_MAPEDIT>.get.OpenMapParamWindow_DO();
    }

    /// <summary>
    /// Static maps are never duplicated. sib is the list position where the copy is inserted.
    /// </summary>
    private void Dublicate(Map map, int sib)
    {
        if (map.StaticMap)
        {
            return;
        }
        Action release = () =>
        {
            Map createMap = StaticField<MapDataManager>.get.DublicateMap(map);
            AddItem(createMap, sib);
        };
        // A locked map asks for the password and compares it with the decoded Lock value; a wrong
        // entry shows an error and makes no copy.
        if (!string.IsNullOrEmpty(map.Lock))
        {
            StaticField<WindowsManager>.get.EnterPassword((s) =>
            {
                if ((string)ScriptExtensions.DESERIALIZE_SINGLE(map.Lock, Compress.CoderAndCompress) == s)
                {
                    release();
                }
                else
                {
                    StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextManager>.get.PasswordInvalid);
                }
            });
        }
        else
        {
            release();
        }
    }

    /// <summary>
    /// Treats the last entry of loadedMaps as the map just added and, when sib is given, moves it
    /// to that position (or keeps it last if sib is past the end). Then it selects the map's full
    /// index.
    /// </summary>
    private void AddItem(Map newMap, int sib = -1)
    {
        StaticField<MainManager>.get.EventBraker(this);

        // i use sibliding not index
        int index = sib == -1 ? loadedMaps.Count - 1 : sib;
        // if i need set index not End-1

        if (sib != -1)
        {
            // The map taken from the end is reinserted at sib, shifting later maps one place.
            Map putted = loadedMaps[loadedMaps.Count - 1];
            loadedMaps.RemoveAt(loadedMaps.Count - 1);
            if (sib >= loadedMaps.Count)
            {
                loadedMaps.Add(putted);
            }
            else
            {
                loadedMaps.Insert(sib, putted);
            }
        }
        // index now sibl converted to index
        StaticField<MapDataManager>.get.UpdateSibbilding();
        // For example, sib 4 selects full index ADD_EMTY_ITEMS(4) = 5.
        SelectItem(ADD_EMTY_ITEMS(index));

    }

    /// <summary>
    /// Static maps cannot be deleted. The selection at the time of the call is captured before the
    /// confirmation window opens.
    /// </summary>
    private void Delete(Map map)
    {
        if (map.StaticMap)
        {
            return;
        }
        // if current == delete. need move to next

        string selectedID = lastSelectID;

        StaticField<MainManager>.get.EventBraker(this);
        // The first action is empty, so cancelling leaves everything unchanged; the second runs
        // the deletion.
        StaticField<WindowsManager>.get.ShowConformWindow(StaticField<TextManager>.get.YouWantToDeleteMap.Replace("{0}", map.DysplayName), () => { }, () =>
        {
            // The index to select afterwards is worked out before removal: slot 0 of lastPage when
            // nothing valid was selected, otherwise the full index of the selected map's list
            // position.
            int tmpInd = -1;
            if (selectedID == string.Empty || loadedMaps.Count == 0 || !StaticField<MapDataManager>.get.IdToSiblidingIndex.ContainsKey(selectedID))
            {
                tmpInd = lastPage * GridSize * GridSize;
            }
            else
            {
                // Selected at position 5 gives ADD_EMTY_ITEMS(5) = 6; if that map is the one
                // deleted, the map that moves into position 5 is selected.
                tmpInd = ADD_EMTY_ITEMS(Math.Min(StaticField<MapDataManager>.get.IdToSiblidingIndex[selectedID], loadedMaps.Count - 1));
            }

            loadedMaps.Remove(map);
            StaticField<MapDataManager>.get.UnloadAndDeletePersonalMap(map);

            StaticField<MapDataManager>.get.UpdateSibbilding();


            SelectItem(tmpInd);
        });
    }
    /// <summary>
    /// Flips name visibility; the setter updates the tiles and saves the choice.
    /// </summary>
    public void ShowHideText()
    {
        HideText = !HideText;
    }




    #region OPENWINDOW

    /// <summary>
    /// True while the picker should be shown; Update slides the panel toward open or closed from
    /// it.
    /// </summary>
    internal bool nowOpen;

    /// <summary>
    /// Slide progress from 0 (closed) to 1 (open).
    /// </summary>
    float openTime;

    /// <summary>
    /// Preselects the given map, or the "no map" slot for null, then opens.
    /// </summary>
    internal void OpenMapWindow(Map map, ISubMenu callBackSubMenu, Action<Map> OnSelect, MapSelector targetFiller)
    {
        lastSelectID = map == null ? string.Empty : map.UniqueID;
        OpenMapWindow(callBackSubMenu, OnSelect, targetFiller);
    }

    private Action<Map> OnSelect;
    /// <summary>
    /// Stores the caller's submenu, callback and filler, checks the saved selection, snaps the
    /// tiles into place and selects the saved map or the last page's empty slot.
    /// </summary>
    internal void OpenMapWindow(ISubMenu callBackSubMenu, Action<Map> OnSelect, MapSelector targetFiller)
    {
        this.callBackSubMenu = callBackSubMenu;
        // OnEditorOpen is invoked directly here, so the game set up for editing is shown before
        // the picker opens.
        StaticField<EventsManager>.get.OtherEvents.OnEditorOpen(this, null);
        StaticField<MainManager>.get.EventBraker(null);
        this.OnSelect = OnSelect;
        mapFiller = targetFiller;

        StaticField<MainManager>.get.EventBraker();

        // A saved ID for a map that no longer exists falls back to "no map".
        if (!StaticField<MapDataManager>.get.UniqueIDToMap.ContainsKey(lastSelectID))
        {
            lastSelectID = string.Empty;
        }

        // Tiles jump to their slots so they do not animate in from old positions.
        for (int a = 0; a < items.Length; a++)
        {
            items[a].transform.localPosition = items[a].targetLocalPos = GetPosByIndex(a);
        }

        // An ID known to MapDataManager but absent from loadedMaps gives FindIndex -1 and
        // ADD_EMTY_ITEMS(-1) = -1, which SelectItem rejects.
        var targetInd = string.IsNullOrEmpty(lastSelectID) ? lastPage * GridSize * GridSize : ADD_EMTY_ITEMS(loadedMaps.FindIndex(m => m.UniqueID.Equals(lastSelectID)));
        SelectItem(targetInd);


        StaticField<MainManager>.get.AddEscaper(callBackSubMenu, this);
        nowOpen = true;
        // The panel is inactive after closing and Unity does not run Update on inactive objects,
        // so this direct call is what reactivates it.
        Update();
        StaticField<SoundManager>.get.MenuMover();
    }

    private ISubMenu callBackSubMenu;
    /// <summary>
    /// Opens the editor for currentSelected with the stored submenu, callback and filler.
    /// </summary>
    public void OpenMapEditWindow()
    {
        OpenMapEditWindow_Sub(callBackSubMenu, OnSelect, mapFiller);
    }
    /// <summary>
    /// The editor's callback replaces the edited map in loadedMaps at the same position, with a new
    /// screenshot, file name and cell grid, then registers it. Locked maps need the password;
    /// unlocked maps must pass size and skin checks first.
    /// </summary>
    public void OpenMapEditWindow_Sub(ISubMenu subMenu, Action<Map> OnSelect, MapSelector targetFiller)
    {
        mapFiller = targetFiller;
        this.OnSelect = OnSelect;
        StaticField<EventsManager>.get.OtherEvents.OnEditorOpen(null, null);
        // The callback reads currentSelected when the editor returns, not when it opened.
        Action release = () => StaticField<Menu_MAPEDIT>.get.OPEN(currentSelected, subMenu, (modifyMap, openSelect) =>
         {
             // MODIFY MOD=INDEX!
             mapFiller.wasInit = true;
             // A null result leaves the list unchanged.
             if (modifyMap == null) return;

             // Maps without a sibling entry are put at the end.
             int modInd = StaticField<MapDataManager>.get.IdToSiblidingIndex.ContainsKey(modifyMap.UniqueID) ? StaticField<MapDataManager>.get.IdToSiblidingIndex[modifyMap.UniqueID] : loadedMaps.Count;
             // The old version is removed and unloaded before the edited map is reinserted.
             if (currentSelected != null)
             {
                 loadedMaps.Remove(currentSelected);
                 StaticField<MapDataManager>.get.UnloadAndDeletePersonalMap(currentSelected);
             }
             else
             {
                 int findInd = loadedMaps.FindIndex(m => m.UniqueID.Equals(modifyMap.UniqueID));
                 if (findInd != -1) loadedMaps.RemoveAt(findInd);
                 StaticField<MapDataManager>.get.UnloadAndDeletePersonalMap(modifyMap);
             }

             // The screenshot covers the screen rectangle between the editor's border markers and
             // is scaled to a JpgSize square.
             modifyMap.MapWinData = new MapWinStruct(true);
             var cam = StaticField<Menu_MAPEDIT>.get.mapWorldGenerator.TargetGame.gameCamera;
             var screenMin = cam.WorldToScreenPoint(StaticField<Menu_MAPEDIT>.get.mapWorldGenerator.BorderMin.transform.position);
             var screenMax = cam.WorldToScreenPoint(StaticField<Menu_MAPEDIT>.get.mapWorldGenerator.BorderMax.transform.position);
             var takedS = StaticField<MapDataManager>.get.TakeScreenCurrently(StaticField<Menu_MAPEDIT>.get.mapWorldGenerator.TargetGame.gameCamera, BuildRect(screenMin, screenMax));

             modifyMap.SetScreenShot(takedS.ResizeFix(StaticField<MapDataManager>.get.JpgSize, StaticField<MapDataManager>.get.JpgSize));




             // The file name is the display name with invalid file and path characters removed and
             // spaces trimmed; "New Map" is used when nothing is left.
             string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
             Regex invalid = new Regex($"[{Regex.Escape(invalidChars)}]");
             modifyMap.loadFileUniqueName = invalid.Replace(modifyMap.DysplayName, string.Empty).Trim(' ');
             if (string.IsNullOrEmpty(modifyMap.loadFileUniqueName))
             {
                 modifyMap.loadFileUniqueName = "New Map";
             }

             // When the size changed, overlapping cells are copied and new ones are blank, e.g.
             // 5×5 to 7×6 keeps x<5, y<5.
             if (modifyMap.Cells.GetLength(0) != modifyMap.CellsWidth || modifyMap.Cells.GetLength(1) != modifyMap.CellsHeight)
             {
                 var backup_cells = modifyMap.Cells;
                 modifyMap.Cells = new MapCell[modifyMap.CellsWidth, modifyMap.CellsHeight];

                 for (int y = 0; y < modifyMap.CellsHeight; y++)
                 {
                     for (int x = 0; x < modifyMap.CellsWidth; x++)
                     {
                         modifyMap.Cells[x, y] = x < backup_cells.GetLength(0) && y < backup_cells.GetLength(1) ? backup_cells[x, y] : new MapCell();
                     }
                 }
             }

             // load or loadmodified last in collection.. replace
             if (modInd >= loadedMaps.Count)
             {
                 // A position past the end becomes an append, and modInd is pulled back so the
                 // later selection points at the right map.
                 modInd = loadedMaps.Count;
                 loadedMaps.Add(modifyMap);
             }
             else
             {
                 loadedMaps.Insert(modInd, modifyMap);
             }
             StaticField<MapDataManager>.get.RegistratePersonalMap(modifyMap, true);
             StaticField<MapDataManager>.get.UpdateSibbilding();

             // openSelect decides whether the edited map becomes the selection.
             if (openSelect)
             {
                 SelectItem(ADD_EMTY_ITEMS(modInd));
             }
         }
        );
        // Locked maps only go through the password check, not the size and skin checks below.
        if (!string.IsNullOrEmpty(currentSelected.Lock))
        {
            StaticField<WindowsManager>.get.EnterPassword((s) =>
            {
                if ((string)ScriptExtensions.DESERIALIZE_SINGLE(currentSelected.Lock, Compress.CoderAndCompress) == s)
                {
                    release();
                }
                else
                {
                    StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextManager>.get.PasswordInvalid);
                }
            });
        }
        else
        {
            // Width 0 is treated as 5 for the size limit check.
            int size = mapFiller.mapSelected.CellsWidth;
            if (size == 0) size = 5;
            int ind = StaticField<Menu_MAPPARAMS>.get.GetLockIndex();


            // A lock index other than -1 looks up the limit at mapSize[ind - 1]; wider maps are
            // refused with a message.
            if (ind != -1 && size > StaticField<Menu_MAPPARAMS>.get.mapSize[ind - 1])
            {
                StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextManager>.get.MapSizeNotAwaliable);
            }
            else if (!StaticField<MapDataManager>.get.SkinAwaliable(mapFiller.mapSelected.Skin))
            {
                StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextManager>.get.SkinNotAwaliable);
            }
            else
            {
                release();
            }
        }
    }
    /// <summary>
    /// Closes the picker: unregisters the escape handler and reports currentSelected, which may be
    /// null, to the caller. Update then slides the panel out.
    /// </summary>
    public void BackAction()
    {
        StaticField<MainManager>.get.EventBraker();
        StaticField<MainManager>.get.RemoveEscaper(callBackSubMenu, this);
        OnSelect(currentSelected);
        nowOpen = false;
        StaticField<SoundManager>.get.MenuMover();
    }

    /// <summary>
    /// Does nothing until the picker has been opened once. Otherwise it moves openTime toward the
    /// open state over a quarter second and places both this panel and the caller's submenu from
    /// it.
    /// </summary>
    private void Update()
    {
        if (callBackSubMenu == null)
        {
            return;
        }

        if (!nowOpen)
        {
            // At 0 the panel is deactivated, so Update stops until OpenMapWindow calls it again.
            openTime = Math.Max(openTime - Time.deltaTime * 4, 0);
            if (openTime == 0 && gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            openTime = Math.Min(openTime + Time.deltaTime * 4, 1);
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }
        }
        // Distance the panel slides down to when open and the amount the caller's submenu is
        // pushed down.
        int rectColapseY = 250;

        var t = GetComponent<RectTransform>();
        float endY = StaticField<MainManager>.get.canvasRect.rect.height / 2;
        // Closed, the panel sits at half the canvas height; open, at 250, eased with SmoothStep.
        t.anchoredPosition = t.anchoredPosition.WithY(Mathf.Lerp(endY, rectColapseY, Mathf.SmoothStep(0, 1, openTime)));

        var r = callBackSubMenu.gameObject.GetComponent<RectTransform>();

        Vector2 offset = r.offsetMin;
        // Both submenu offsets move by the same amount, so it shifts down by up to 250 without
        // changing height.
        offset.y = -Mathf.LerpUnclamped(0, rectColapseY, Mathf.SmoothStep(0, 1, openTime));
        r.offsetMin = offset;

        offset = r.offsetMax;
        offset.y = -Mathf.LerpUnclamped(0, rectColapseY, Mathf.SmoothStep(0, 1, openTime));
        r.offsetMax = offset;
    }

    #endregion

    /// <summary>
    /// Tiles are stepped here only while no other window is open, so their movement pauses behind
    /// dialogs.
    /// </summary>
    private void FixedUpdate()
    {
        if (StaticField<WindowsManager>.get.IsOpen) return;
        foreach (var a in items)
        {
            a.ManualFixedUpdate();
        }
    }
}
