/*
 * Runs a touch-driven tile map editor. OPEN clones the given map into m_map. OnDown then registers
 * a gesture with MainManager that paints, erases, sets goal data or drags spawn points on the cell
 * under the finger until the touch ends, the mode changes or touchID is bumped. Edits call
 * RecordUndo once per gesture, before the first change, and keep whole-map clones that Undo and
 * Redo walk through with m_undoPos. After a change, RebuildMap regenerates the world, normalises
 * spawn flags and refreshes the selector through RefrasheStates. ResultBack hands the edited map,
 * or null if it is unchanged, to OnSelect and returns control to the calling submenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Editor submenu state. m_map is the working copy, SelectItem holds one chosen selector item per
/// mode, spawnMarkers holds one visual per spawn point, and the undo list with m_undoPos records
/// history.
/// </summary>
internal class Menu_MAPEDIT : SubMenu<Menu_MAPEDIT>
{
    /// <summary>
    /// Each member is a single bit. SelectItem is indexed by FlagToInt of a mode and is sized to
    /// the six members, so each mode remembers its own selected item.
    /// </summary>
    [Flags]
    internal enum EditMode
    {
        Erase = 0x01,
        Paint = 0x02,
        Bg = 0x04,
        Dynamic = 0x08,
        Goal = 0x10,
        Spawn = 0x20
    }

    // ======================================    VARIABLES    ====================================================================

    private EditMode __mode;

    /// <summary>
    /// Set true at the end of ResultBack, once the editor has handed its result back.
    /// </summary>
    internal bool WasOpen;


    //BUTTONS
    public ButtonSelector buttSelector;


    /// <summary>
    /// Made interactable in RefrasheStates from HaveUndo and HaveRedo.
    /// </summary>
    public ButtonOverride ButtonUndo;
    public ButtonOverride ButtonRedo;

    //INFO
    public Image FakeBgBlockingMap;

    /// <summary>
    /// The GameObjects in its m_otherDic are destroyed and the dictionary is cleared on every
    /// RebuildMap and again on close.
    /// </summary>
    public MapCacheRegistrate mapCacheRegistrate;
    public MapWorldGenerator mapWorldGenerator;
    public InpuFieldOverride inputMapName;

    /// <summary>
    /// Highlight that follows the finger during a gesture. It is shown in OnDown, hidden by the
    /// gesture's final step, and rescaled to cellScale in RebuildMap.
    /// </summary>
    public SpriteRenderer SelectCell;
    /// <summary>
    /// Template for spawn markers. It is kept inactive, and RebuildSpawns instantiates copies under
    /// the same parent.
    /// </summary>
    public SpawnMarker     SpawnInstance;
    public OnDownHandler onDownHandler;

    /// <summary>
    /// Item strip for the current mode. RefrasheStates refills it and OnItemClicked stores the
    /// clicked index in SelectItem.
    /// </summary>
    public AdditionalScrollSelection addSelector;

    /// <summary>
    /// Deactivated while this component is enabled and reactivated when it is disabled.
    /// </summary>
    public GameObject DisableTHenEdit;

    /// <summary>
    /// Number of history snapshots behind the current state. 0 means nothing to undo; a value equal
    /// to m_undoRedoList.Count means nothing to redo.
    /// </summary>
    int m_undoPos;

    /// <summary>
    /// Releasing this control calls OnUp, which leaves Erase for the previous mode.
    /// </summary>
    public OnUpDownEvent EraseBack;
    /// <summary>
    /// Map snapshots taken by RecordUndo just before a change. They are stored as object and cast
    /// back to Map when restored.
    /// </summary>
    private readonly List<object> m_undoRedoList = new List<object>();
    /// <summary>
    /// Clone of the live map, taken by the first Undo after an edit, so that a Redo reaching the
    /// end of the list can restore the unsaved newest state. RecordUndo resets it to null.
    /// </summary>
    private object lastChanges = null;
    /// <summary>
    /// History cap. When a 31st snapshot is added, the oldest is removed so the list stays at 30.
    /// </summary>
    private int UNDO = 30;


    /// <summary>
    /// Selected item index per mode. OPEN allocates one slot per EditMode member, all starting at
    /// 0.
    /// </summary>
    private int[] SelectItem;
    /// <summary>
    /// Gesture generation counter. OnDown captures it after incrementing, and the gesture ends as
    /// soon as the value differs. A mode switch, opening the params window or closing the editor
    /// therefore cancels a running drag.
    /// </summary>
    private int touchID = -1;

    /// <summary>
    /// One marker per spawn point, keyed by cell and rotation. It is rebuilt wholesale by
    /// RebuildSpawns and rekeyed in place while a marker is dragged.
    /// </summary>
    private readonly Dictionary<Coordinates, SpawnMarker> spawnMarkers = new Dictionary<Coordinates, SpawnMarker>();
    /// <summary>
    /// Scratch out-parameter for WorldPointToCoord, shared by every GetCellCoords call.
    /// </summary>
    private static VectorI cellCoord;
    /// <summary>
    /// True while a gesture is running. It blocks new OnDown gestures and Undo/Redo until the
    /// gesture's final step clears it.
    /// </summary>
    private bool use = false;

    internal Map m_map;
    /// <summary>
    /// Mode, as an int, that the selector was last filled for. -1 forces RefrasheStates to refill
    /// it.
    /// </summary>
    internal int oldMode = -1;
    /// <summary>
    /// Map passed to OPEN. ResultBack compares it with m_map to decide whether anything changed.
    /// </summary>
    internal Map m_reference_map;
    private Action<Map, bool> OnSelect;


    /// <summary>
    /// Mode that was active before the last mode change, starting as Paint. Erase uses it to go
    /// back on release and to decide which layer to erase first.
    /// </summary>
    private EditMode __prevmode = EditMode.Paint;

    private ISubMenu callBackSubMenu;

    /// <summary>
    /// The setter records the old value in __prevmode only when the value actually changes.
    /// RefrasheStates reassigns the same mode on every call, and that keeps the previous mode
    /// intact.
    /// </summary>
    internal EditMode mode
    {
        get { return __mode; }
        set
        {
            if (__mode != value)
                __prevmode = __mode;
            __mode = value;
        }
    }

    /// <summary>
    /// An undo is possible while at least one snapshot lies behind the current position.
    /// </summary>
    private bool HaveUndo => !(m_undoPos == 0);

    /// <summary>
    /// A redo is possible until the position reaches the end of the list.
    /// </summary>
    private bool HaveRedo => !(m_undoPos == m_undoRedoList.Count);

    // Input

    private void AwakeManual()
    {
        // Wires input: a press on the map starts a gesture, and selector clicks switch mode.
        onDownHandler.OnDown += OnDown;
        // A mode button switches mode only if it differs from the current one. It then rebuilds
        // the map and bumps touchID so a running gesture stops.
        buttSelector.onClick += (int butId) =>
        {
            if (butId != mode.FlagToInt())
            {
                mode = ((EditMode) butId.IntToFlag());
                RebuildMap();
                touchID++;
            }
        };

        addSelector.OnItemClicked += OnItemClicked;
        addSelector.OnBeforeInteractableOnDown += OnBeforeInteractableOnDown;
        // Keeps the marker template hidden; only its clones are shown.
        SpawnInstance.gameObject.SetActiveFix(false, true);
        EraseBack.OnUp += OnUp;
    }

    /// <summary>
    /// Treats an interaction with the item strip as a release, so Erase reverts to the previous
    /// mode first.
    /// </summary>
    private void OnBeforeInteractableOnDown()
    {
        OnUp(null, null);
    }

    /// <summary>
    /// Erase acts as a hold mode: on release it clicks the button of the previous mode. That goes
    /// through the selector's onClick handler, which changes the mode and rebuilds the map.
    /// </summary>
    private void OnUp(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        if (mode == EditMode.Erase)
        {
            // выбираем режим \\
            if (__prevmode != EditMode.Erase)
            {
                buttSelector.OnClicked(__prevmode.FlagToInt());
            }
        }
    }

    /// <summary>
    /// In Spawn mode the chosen item decides which marker orientation is visible, because
    /// RebuildSpawns compares rotate % 2 with this index, so the markers are rebuilt.
    /// </summary>
    private void OnItemClicked(int i)
    {
        SelectItem[mode.FlagToInt()] = i;
        if (mode == EditMode.Spawn)
        {
            RebuildSpawns();
        }
    }

    /// <summary>
    /// Converts a screen position through the game camera to world space and then to grid
    /// coordinates. Callers treat x == -1 as a point outside the grid.
    /// </summary>
    private void GetCellCoords(Vector2 position, out int x, out int y)
    {
        mapWorldGenerator.WorldPointToCoord(mapWorldGenerator.TargetGame.gameCamera.ScreenToWorldPoint(position),
            out cellCoord);
        x = cellCoord.x;
        y = cellCoord.y;
    }

    private int GetSelectectIndex(EditMode inmode)
    {
        return SelectItem[inmode.FlagToInt()];
    }

    /// <summary>
    /// Looks up a sprite from the selector index. If the offset runs past the layer's list, it
    /// continues into the next list and sets overflow to 1. Example: Bg uses list 1; with 5 entries
    /// there, an offset of 7 becomes list 2, item 2, overflow 1. This matches the Bg selector,
    /// which shows list 1 followed by list 2.
    /// </summary>
    private MapSkinGlobalSprite GetSelectedSprite(EditMode inmode, out int overflow)
    {
        int listId = InstrumentToLayer(inmode);
        int itemId = addSelector.IntToOffset(SelectItem[inmode.FlagToInt()]);

        overflow = 0;
        if (mapWorldGenerator.skin.GetList(listId).Count <= itemId)
        {
            overflow = 1;
            itemId -= mapWorldGenerator.skin.GetList(listId).Count;
            listId++;
        }

        return mapWorldGenerator.skin.GetList(listId)[itemId];
    }

    /// <summary>
    /// Starts one editing gesture. It captures the start cell, the mode and the touchID generation,
    /// then registers a repeating step with MainManager that edits cells as the finger moves.
    /// </summary>
    private void OnDown(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        // Only one gesture at a time.
        if (use)
            return;

        MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);


        int x, y;
        GetCellCoords(touch.position, out x, out y);

        // A press outside the grid starts no gesture.
        if (x == -1)
            return;

        this.use = true;

        // The gesture's end condition compares against this captured generation.
        int oldTouch = ++touchID;
        SelectCell.gameObject.SetActiveFix(true, true);

        EditMode oldMode = mode;
        int startX = x;
        int startY = y;
        // Ensures one RecordUndo per gesture, so a whole stroke is undone in one step.
        bool wasUndo = false;


        Coordinates c;
        // Cells already handled in this stroke, so a drag edits each cell once even if the finger
        // lingers there.
        List<Coordinates> was = new List<Coordinates>();

        int i;

        // ==========   Spawn Special   =============

        c = new Coordinates();
        // Key of the spawn marker being dragged, or null when the press did not land on a visible
        // marker.
        object sel = null;

        // True when the press in Spawn mode missed every visible marker. It stays true only while
        // the finger stays on the start cell, and a release there then switches the visible
        // orientation.
        bool HideSpawnTook = false;
        // Null until a sideways drag turns into painting the disabled flag. After that it holds
        // the value being painted onto every spawner the finger crosses.
        bool? SpawnDisable = null;
        // Set once the marker has been moved, so that the same gesture cannot start a disable drag
        // afterwards.
        bool wasMoving = false;
        if (mode == EditMode.Spawn)
        {
            // Picks the first visible marker on the pressed cell, in any rotation, as the one to
            // drag.
            if (spawnMarkers.Any(s => !s.Value.IsHide && s.Key.x == x && s.Key.y == y) &&
                x == startX && y == startY)
            {
                sel = spawnMarkers.First(s => !s.Value.IsHide && s.Key.x == x && s.Key.y == y).Key;
            }
            else
            {
                HideSpawnTook = true;
            }
        }

        // endSpawn


        StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT,
            () => touch.phase == TouchPhase.Ended || (oldTouch != touchID) || (oldMode != mode),
            () =>
        {
            // Step run for the gesture. AddPredAction receives an end condition (touch ended,
            // touchID changed or mode changed), this step, a completion step that acts only if the
            // gesture was not superseded, and a final step that clears use. Each run re-reads the
            // cell under the finger.
            GetCellCoords(touch.position, out x, out y);

            c.x = x;
            c.y = y;
            if (c.x == -1)
                return;

            // Moves the highlight onto the current cell.
            SelectCell.transform.localPosition = mapWorldGenerator.GetGridLocalPosByType(x, y);

            #region SpawnSpecial

            if (mode == EditMode.Spawn)
            {
                // Spawn orientation chosen in the selector. The Spawn selector offers two items,
                // SPAWN_H and SPAWN_V.
                i = SelectItem[mode.FlagToInt()];
                // Leaving the start cell turns a pending tap on an empty spot into a plain drag.
                if (x != startX || y != startY)
                    HideSpawnTook = false;
                if (HideSpawnTook)
                {
                    return;
                }
                if (sel == null)
                {
                    // Without a grabbed marker the drag does nothing.
                    return; // если не совпал индек, никаких срабатываний
                }

                var selC = (Coordinates) sel;
                // ROT_X and ROT_Y express coordinates along and across the orientation. For even i
                // they are x and y; for odd i they are swapped. Example: i = 0, marker at (2,5),
                // finger at (3,5): ROT_X differs and ROT_Y matches, so this branch begins painting
                // the disabled flag.
                if (selC.ROT_X(i) != c.ROT_X(i) && selC.ROT_Y(i) == c.ROT_Y(i) && wasMoving == false &&
                    SpawnDisable == null) // rotate
                {
                    // Acts only if the cell in the finger's column and the marker's row has a
                    // spawner in that rotation. The start cell's disabled flag is inverted, and
                    // that inverted value becomes the value painted from then on.
                    if (m_map.Cells[c.x, selC.y].GenerateIncludeDisable(selC.rotate))
                    {
                        SpawnDisable = !m_map.Cells[startX, startY].DisableGenerate(selC.rotate);
                        if (wasUndo == false)
                        {
                            RecordUndo();
                            wasUndo = true;
                        }

                        m_map.Cells[startX, startY].DisableGenerate(selC.rotate, SpawnDisable.Value);
                        RebuildMap();
                    }
                }

                // While painting, each crossed cell with a spawner in the marker's rotation gets
                // the same disabled value. The map is rebuilt only when a value really changes.
                if (SpawnDisable != null)
                {
                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    if (m_map.Cells[c.x, c.y].GenerateIncludeDisable(selC.rotate) &&
                        m_map.Cells[c.x, c.y].DisableGenerate(selC.rotate) != SpawnDisable.Value)
                    {
                        m_map.Cells[c.x, c.y].DisableGenerate(selC.rotate, SpawnDisable.Value);
                        RebuildMap();
                    }
                }


                // A change of ROT_Y moves the marker. Example: i = 0, marker (2,5), finger (2,4):
                // the new key is (2,4) with the same rotation.
                if (SpawnDisable == null && selC.ROT_Y(i) != c.ROT_Y(i)) // Move
                {
                    wasMoving = true;
                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    // Remembers whether the old spawner was disabled, then removes it.
                    bool wasDisable = m_map.Cells[selC.x, selC.y].DisableGenerate(selC.rotate);
                    m_map.Cells[selC.x, selC.y].Generate(selC.rotate, false);

                    // True when the old cell keeps no spawner in this rotation or in the opposite
                    // one, (rotate + 2) % 4. Only then is the disabled state carried over to the
                    // new cell.
                    bool spawnerRelocate = !m_map.Cells[selC.x, selC.y].GenerateIncludeDisable(selC.rotate) &&
                                           !m_map.Cells[selC.x, selC.y].GenerateIncludeDisable((selC.rotate + 2) % 4);
                    SpawnMarker marker = spawnMarkers[selC];
                    spawnMarkers.Remove(selC);
                    // Even orientations move along y and odd ones along x; the other coordinate
                    // and the rotation are kept.
                    Coordinates newKeys = new Coordinates(selC.x, selC.y, selC.rotate);
                    if (i % 2 == 0)
                        newKeys.y = y;
                    else
                        newKeys.x = x;
                    sel = newKeys;
                    selC = (Coordinates) sel;
                    spawnMarkers.Add(selC, marker);
                    m_map.Cells[newKeys.x, newKeys.y].Generate(selC.rotate, true);
                    if (spawnerRelocate && wasDisable)
                    {
                        m_map.Cells[newKeys.x, newKeys.y].DisableGenerate(selC.rotate, true);
                    }

                    // RebuildSpawns recreates every marker from the cell flags. The new key must
                    // exist again afterwards for the arrow updates below.
                    RebuildSpawns();
                }

                // Drag arrows show only while moving, not while painting. The plus arrow is hidden
                // when ROT_Y is 0, and the minus arrow when ROT_Y is CellsHeight - 1.
                spawnMarkers[selC].PlusArrow = !SpawnDisable.HasValue && selC.ROT_Y(i) != 0;
                spawnMarkers[selC].MinusArrow = !SpawnDisable.HasValue && selC.ROT_Y(i) != m_map.CellsHeight - 1;

                // Spawn mode never reaches the cell edits below.
                return; // дальше не обработаем.
            }

            #endregion

            // Coordinates compares by all fields and rotate stays 0 here, so this detects a repeat
            // visit to the same cell.
            if (was.Contains(c))
                return;
            was.Add(c);

            // Lets Erase remove at most one layer per cell visit.
            bool wasChanged = false;

            // Erase first targets the layer of the mode it was entered from: align 2 after Bg,
            // align 3 after Dynamic.
            if (mode == EditMode.Erase)
            {
                if (!wasChanged && __prevmode == EditMode.Bg && m_map.Cells[x, y].SP.Any(s => s.SpriteAllign == 2))
                {
                    wasChanged = true;

                    StaticField<SoundManager>.get.EDITOR_erase();

                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 2);

                    RebuildMap();
                }

                if (!wasChanged && __prevmode == EditMode.Dynamic && m_map.Cells[x, y].SP.Any(s => s.SpriteAllign == 3))
                {
                    wasChanged = true;

                    StaticField<SoundManager>.get.EDITOR_erase();

                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 3);

                    RebuildMap();
                }
            }

            // Painting onto a cell with mission data and no align-0 sprite first clears all of
            // that mission data.
            if (mode == EditMode.Paint)
            {
                if (m_map.Cells[x, y].HaveMission)
                    if (m_map.Cells[x, y].SP.All(s => s.SpriteAllign != 0))
                    {
                        if (wasUndo == false)
                        {
                            RecordUndo();
                            wasUndo = true;
                        }

                        m_map.Cells[x, y].MissionDestroyCount = 0;
                        m_map.Cells[x, y].MissionaCleaningCount = 0;
                        m_map.Cells[x, y].MissionTransferPullHave = false;
                        m_map.Cells[x, y].MissionTransferObjectHave = false;
                    }
            }

            // Dynamic keeps only the mission field that belongs to the first goal: transfer flags
            // for Supply, the destroy count for Destroy, the cleaning count for Cleaning. Score
            // and Time clear all of them. Goal values without a case leave the cell unchanged.
            if (mode == EditMode.Dynamic)
            {
                if (m_map.Cells[x, y].HaveMission && wasUndo == false)
                {
                    RecordUndo();
                    wasUndo = true;
                }

                switch (m_map.MapParamsStruct.goal[0])
                {
                    case GoalType.Score:
                    case GoalType.Time:
                        m_map.Cells[x, y].MissionDestroyCount = 0;
                        m_map.Cells[x, y].MissionaCleaningCount = 0;
                        m_map.Cells[x, y].MissionTransferPullHave = false;
                        m_map.Cells[x, y].MissionTransferObjectHave = false;
                        break;
                    case GoalType.Supply:
                        m_map.Cells[x, y].MissionDestroyCount = 0;
                        m_map.Cells[x, y].MissionaCleaningCount = 0;
                        break;
                    case GoalType.Destroy:
                        m_map.Cells[x, y].MissionaCleaningCount = 0;
                        m_map.Cells[x, y].MissionTransferPullHave = false;
                        m_map.Cells[x, y].MissionTransferObjectHave = false;
                        break;
                    case GoalType.Cleaning:
                        m_map.Cells[x, y].MissionDestroyCount = 0;
                        m_map.Cells[x, y].MissionTransferPullHave = false;
                        m_map.Cells[x, y].MissionTransferObjectHave = false;
                        break;
                }
            }

            // Erase fallback order: mission data, then the align-3 sprite, then the align-2
            // sprite, then everything except align 1. Only the first match is removed on each
            // visit.
            if (mode == EditMode.Erase)
            {
                if (!wasChanged && m_map.Cells[x, y].HaveMission)
                {
                    wasChanged = true;

                    StaticField<SoundManager>.get.EDITOR_erase();

                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].MissionDestroyCount = 0;
                    m_map.Cells[x, y].MissionaCleaningCount = 0;
                    m_map.Cells[x, y].MissionTransferPullHave = false;
                    m_map.Cells[x, y].MissionTransferObjectHave = false;

                    RebuildMap();
                }

                if (!wasChanged && m_map.Cells[x, y].SP.Any(s => s.SpriteAllign == 3))
                {
                    wasChanged = true;

                    StaticField<SoundManager>.get.EDITOR_erase();

                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 3);

                    RebuildMap();
                }

                if (!wasChanged && m_map.Cells[x, y].SP.Any(s => s.SpriteAllign == 2))
                {
                    wasChanged = true;

                    StaticField<SoundManager>.get.EDITOR_erase();

                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 2);

                    RebuildMap();
                }

                // Removes aligns 0, 2 and 3. If the cell is left with no sprites, the selected Bg
                // sprite is put back at align 1 so the cell keeps a floor. Dots are allowed again
                // either way.
                if (!wasChanged && m_map.Cells[x, y].SP.Any(s => s.SpriteAllign != 1)) // есть что-то кроме дна.
                {
                    wasChanged = true;

                    StaticField<SoundManager>.get.EDITOR_erase();

                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 0);
                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 2);
                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, 3);

                    if (m_map.Cells[x, y].SP.Length == 0)
                    {
                        MapSkinGlobalSprite sprite = GetSelectedSprite(EditMode.Bg, out i);
                        m_map.Cells[x, y].AddSprite(m_map, x, y, 1, sprite.ApplroxyName, false, sprite.color);
                    }
                    
                    m_map.Cells[x, y].AllowDots = true;

                    RebuildMap();
                }
            }
            else if (mode == EditMode.Paint)
            {
                // Paints a wall at align 0 only on cells with no cleaning, destroy or
                // transfer-object data, no align-3 sprite, and no align-0 sprite of the same name.
                // Walls turn dots off for the cell.
                MapSkinGlobalSprite select = GetSelectedSprite(EditMode.Paint, out i);
                if (m_map.Cells[x, y].MissionaCleaningCount == 0 && m_map.Cells[x, y].MissionDestroyCount == 0 &&
                    !m_map.Cells[x, y].MissionTransferObjectHave &&
                    m_map.Cells[x, y].SP.All(s =>
                        s.SpriteAllign != 0 || (s.SpriteAllign == 0 && s.ApproxyIDToName(m_map) != select.ApplroxyName)))
                {
                    if (m_map.Cells[x, y].SP.All(s => s.SpriteAllign != 3))
                    {

                        StaticField<SoundManager>.get.EDITOR_wall();
                        if (wasUndo == false)
                        {
                            RecordUndo();
                            wasUndo = true;
                        }

                        m_map.Cells[x, y].DeleteSprite(m_map, x, y, 0);
                        m_map.Cells[x, y].AddSprite(m_map, x, y, 0, select.ApplroxyName, false, select.color);
                        m_map.Cells[x, y].AllowDots = false;

                        RebuildMap();
                    }
                }
            }
            else if (mode == EditMode.Bg)
            {
                // The overflow from GetSelectedSprite picks the layer: selections from list 1 go
                // to align 1 and those from list 2 to align 2.
                MapSkinGlobalSprite select = GetSelectedSprite(EditMode.Bg, out i);
                int ALIGN = 1 + i;
                if (m_map.Cells[x, y].SP.All(s =>
                    s.SpriteAllign != ALIGN || (s.SpriteAllign == ALIGN && s.ApproxyIDToName(m_map) != select.ApplroxyName)))
                {
                    StaticField<SoundManager>.get.EDITOR_wall();
                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    m_map.Cells[x, y].DeleteSprite(m_map, x, y, ALIGN);
                    // Replaces whatever sprite sat on that layer.
                    m_map.Cells[x, y].AddSprite(m_map, x, y, ALIGN, select.ApplroxyName, false, select.color);

                    RebuildMap();
                }
                // fixRotate
                else if (m_map.Cells[x, y].SP.Any(s => s.SpriteAllign == ALIGN && s.ApproxyIDToName(m_map) == select.ApplroxyName))
                {
                    StaticField<SoundManager>.get.EDITOR_wall();
                    if (wasUndo == false)
                    {
                        RecordUndo();
                        wasUndo = true;
                    }

                    // Tapping the same sprite again rotates it, but only for names starting with
                    // WATER. Direction steps 0, 1, 2, 3, 0; for example 3 becomes (3 + 1) % 4 = 0.
                    var target = m_map.Cells[x, y].SP.First(s => s.SpriteAllign == ALIGN && s.ApproxyIDToName(m_map) == select.ApplroxyName);
                    if (target.ApproxyIDToName(m_map).StartsWith("WATER"))
                        target.Direction = (target.Direction + 1) % 4;

                    RebuildMap();
                }
            } // endBG
            else if (mode == EditMode.Dynamic)
            {
                // Dynamic sprites go only on cells without mission data, or on any cell when the
                // first goal is Cleaning. The sprite name must contain MOVE, the cell must allow
                // dots, and the same sprite must not already be there.
                MapSkinGlobalSprite select = GetSelectedSprite(EditMode.Dynamic, out i);
                if (!m_map.Cells[x, y].HaveMission || m_map.MapParamsStruct.goal[0] == GoalType.Cleaning)
                {
                    if ((m_map.Cells[x, y].SP.All(s =>
                        s.SpriteAllign != 3 ||
                        (s.SpriteAllign == 3 && s.ApproxyIDToName(m_map) != select.ApplroxyName))) &&
                        select.ApplroxyName.Contains("MOVE")
                        && m_map.Cells[x, y].AllowDots
                    )
                    {
                        StaticField<SoundManager>.get.EDITOR_wall();
                        if (wasUndo == false)
                        {
                            RecordUndo();
                            wasUndo = true;
                        }

                        // Keeps the cleaning count, so Cleaning missions survive under a moving
                        // object.
                        m_map.Cells[x, y].MissionDestroyCount = 0;
                        m_map.Cells[x, y].MissionTransferPullHave = false;
                        m_map.Cells[x, y].MissionTransferObjectHave = false;

                        m_map.Cells[x, y].DeleteSprite(m_map, x, y, 3);
                        m_map.Cells[x, y].AddSprite(m_map, x, y, 3, select.ApplroxyName, false, select.color);

                        RebuildMap();
                    }
                }
            }
            else if (mode == EditMode.Goal)
            {
                // Goal edits record undo unconditionally at the first visited cell.
                if (wasUndo == false)
                {
                    RecordUndo();
                    wasUndo = true;
                }

                int index = GetSelectectIndex(EditMode.Goal);
                // A dot is visible when the cell allows dots and has no align-3 sprite. Destroy,
                // Cleaning and Supply objects need such a cell.
                bool dotVisible = m_map.Cells[x, y].AllowDots && m_map.Cells[x, y].SP.All(s => s.SpriteAllign != 3);
                switch (m_map.MapParamsStruct.goal[0])
                {
                    case GoalType.Supply:
                        // Supply item 0 places the transfer object on a dot cell. Items 1 to 4
                        // place a pull on a cell without dots, with direction index - 1, which
                        // matches the overlay {0, 1, 2, 3} the selector draws on them. For
                        // example, item 3 gives direction 2.
                        if (index == 0)
                        {
                            if (dotVisible)
                            {
                                StaticField<SoundManager>.get.EDITOR_place();
                                m_map.Cells[x, y].MissionTransferObjectHave = true;
                            }
                        }
                        else if (!m_map.Cells[x, y].AllowDots)
                        {
                            // if object in sprite
                            if (m_map.Cells[x, y].SP.All(s => s.SpriteAllign != 3))
                            {
                                StaticField<SoundManager>.get.EDITOR_place();
                                m_map.Cells[x, y].MissionTransferPullHave = true;
                                m_map.Cells[x, y].MissionTransferPullDirection = index - 1;
                            }
                        }

                        break;

                    case GoalType.Destroy:
                        if (dotVisible)
                        {
                            StaticField<SoundManager>.get.EDITOR_place();
                            // Item 0 maps to type 15 and item n to type n - 1. The count cycles 1,
                            // 2, 3, 1, ...: (count + 1) % 4 turns 3 into 0, which is then raised
                            // to 1.
                            int val = index == 0 ? 15 : index - 1;
                            m_map.Cells[x, y].MissionDestroyCount = (m_map.Cells[x, y].MissionDestroyCount + 1)%4;
                            if (m_map.Cells[x, y].MissionDestroyCount == 0)
                                m_map.Cells[x, y].MissionDestroyCount = 1;
                            m_map.Cells[x, y].MissionDestroyType = val;
                        }

                        break;

                    case GoalType.Cleaning:
                        if (dotVisible)
                        {
                            StaticField<SoundManager>.get.EDITOR_place();
                            // The count comes from the last character of the selected sprite name;
                            // the selector names are CLEAN1 and CLEAN2.
                            m_map.Cells[x, y].MissionaCleaningCount = addSelector.CurrentSpriteName[addSelector.CurrentSpriteName.Length-1].ToNumberic();
                        }

                        break;

                    default:
                        // RefrasheStates keeps Goal mode unavailable for None and Time.
                        throw new ArgumentOutOfRangeException();
                }

                RebuildMap();
            }
        }, () =>
        {
            // Acts on release only if neither touchID nor mode changed during the gesture.
            if (oldTouch == touchID && oldMode == mode)
            {
                if (mode == EditMode.Spawn)
                {
                    // A grabbed marker has its drag arrows hidden. If nothing was edited and the
                    // finger was released on the start cell, the gesture was a tap, and the tap
                    // toggles that spawner's disabled flag.
                    if (sel != null)
                    {
                        StaticField<SoundManager>.get.EDITOR_place();
                        var selC = (Coordinates) sel;
                        if (spawnMarkers.ContainsKey(selC))
                        {
                            spawnMarkers[selC].DragArrowsDown.SetActiveFix(false, true);
                            spawnMarkers[selC].DragArrowsUp.SetActiveFix(false, true);
                        }

                        if (wasUndo == false)
                        {
                            GetCellCoords(touch.position, out x, out y);
                            if (x == startX && y == startY)
                            {
                                RecordUndo();
                                m_map.Cells[selC.x, selC.y].DisableGenerate(selC.rotate, !m_map.Cells[selC.x, selC.y].DisableGenerate(selC.rotate));
                                RebuildSpawns();
                            }
                        }
                    }
                    else
                    {
                        // A tap on a cell with only hidden markers switches the selector to the
                        // orientation of the first rotation found there (j % 2), making that
                        // marker visible.
                        if (HideSpawnTook && startX == x && startY == y)
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                if (m_map.Cells[x, y].GenerateIncludeDisable(j))
                                {
                                    StaticField<SoundManager>.get.EDITOR_place();
                                    addSelector.SetItemIndex(j % 2);
                                    RefrasheStates();
                                    break;
                                }
                            }
                        }
                    }

                    RefrasheStates();
                }
            }
        }, () =>
        {
            // Lets the next press start a new gesture.
            use = false;

            SelectCell.gameObject.SetActiveFix(false, true);
        }, CheckType.DoubleCheck);
    }

    /// <summary>
    /// Maps a mode to the skin list that supplies its sprites. Erase and Spawn have no list and
    /// return -1.
    /// </summary>
    private int InstrumentToLayer(EditMode mode)
    {
        switch (mode)
        {
            case EditMode.Paint:
                return 0;
            case EditMode.Bg:
                return 1;
            case EditMode.Goal:
                return 4;
            case EditMode.Dynamic:
                return MapSkinList.MOVE;
        }

        return -1;
    }
    #region States
    /// <summary>
    /// Syncs the UI with the state. The selector drives the mode once it is initialised. Goal mode
    /// is refused when the first goal is None or Time. The map name is synced. The item strip is
    /// refilled only when the mode differs from the one it was last filled for.
    /// </summary>
    protected override void RefrasheStates()
    {
        ButtonUndo.interactable = HaveUndo;
        ButtonRedo.interactable = HaveRedo;
        if (buttSelector.wasInit == false) {
            buttSelector.SetValue(mode.FlagToInt());
        }
        // Reassigning an unchanged mode keeps __prevmode, because the setter records only real
        // changes.
        mode = ((EditMode) buttSelector.Value.IntToFlag());

        if (mode == EditMode.Goal && (m_map.MapParamsStruct.goal[0] == GoalType.None ||
            m_map.MapParamsStruct.goal[0] == GoalType.Time))
        {
            // Falls back to Paint so the editor never stays in Goal mode without a goal it can
            // edit.
            mode = EditMode.Paint;
            buttSelector.SetValue(EditMode.Paint.FlagToInt());
        }

        buttSelector.SetInteractable(EditMode.Goal.FlagToInt(),
           !(m_map.MapParamsStruct.goal[0] == GoalType.None || m_map.MapParamsStruct.goal[0] == GoalType.Time));
        
        
        // MapName AutoSageName.
        if (inputMapName.wasInit == false)
        {
            inputMapName.SetText(m_map.DysplayName);
        }
        // Only a non-blank name is copied into the map; clearing the field keeps the old name.
        if (string.IsNullOrEmpty(inputMapName.input.text) == false
                && inputMapName.input.text.Trim().Length > 0)
        {
            m_map.DysplayName = inputMapName.input.text;
            inputMapName.SetText(m_map.DysplayName);
        }


        // Refilling is tied to a mode change, so selections in SelectItem are restored rather than
        // reset.
        if (oldMode != (int) mode)
        {
            oldMode = (int) mode;
            if (mode == EditMode.Erase)
            {
                addSelector.Disable();
            }
            else if (mode == EditMode.Spawn)
            {
                // Item 0 (horizontal) and item 1 (vertical) match the rotate % 2 parity that
                // RebuildSpawns uses to hide markers.
                MapSkinGlobalSprite[] mini = new[]
                {
                    mapWorldGenerator.skin[4, "SPAWN_H"],
                    mapWorldGenerator.skin[4, "SPAWN_V"]
                };
                addSelector.SetSprites(mini.Select(a => a.sprite).ToArray(), mini.Select(a => a.ApplroxyName).ToArray(),
                    SelectItem[mode.FlagToInt()]);
            }
            else if (mode == EditMode.Goal)
            {
                // Goal items may carry an overlay index, tint colors and alpha per item. Arrays
                // left null are passed as null.
                MapSkinGlobalSprite[] mini = null;
                int[] overlay = null;
                float[] Alphas = null;
                Color[] Colors = null;
                switch (m_map.MapParamsStruct.goal[0])
                {
                    case GoalType.Supply:
                        // One transfer object followed by four pull items. The overlay values 0 to
                        // 3 become pull directions in the gesture code.
                        mini = new[]
                        {
                            mapWorldGenerator.skin[4, "TRANS1"],

                            mapWorldGenerator.skin[4, "TRANS-P"],
                            mapWorldGenerator.skin[4, "TRANS-P"],
                            mapWorldGenerator.skin[4, "TRANS-P"],
                            mapWorldGenerator.skin[4, "TRANS-P"]
                        };
                        overlay = new[] {0, 0, 1, 2, 3};
                        break;

                    case GoalType.Destroy:
                        // The first item is the generic destroy target, followed by one DEST-C
                        // item per dot type with a nonzero DotChance in the current difficulty.
                        mini = new[]
                        {
                            mapWorldGenerator.skin[4, "DEST-R"]
                        };
                        var selectedDots = ArrayUtility.IndexOfAll(m_map.MapParamsStruct.CurrentDifficult.DotChance, c => c != 0).Select(
                            i =>
                            {
                                var param = m_map.MapParamsStruct;
                                return param.CurrentDifficult.DotInfoList[i].Name;
                            }).ToArray();
                        ArrayUtility.AddRange(ref mini, Enumerable.Repeat(mapWorldGenerator.skin[4, "DEST-C"], selectedDots.Length).ToArray());
                        // Starts with one color per dot type from GameManager and removes those
                        // whose name is not among the chosen dots. The loop walks backwards so
                        // each RemoveAt leaves the unvisited indices unchanged.
                        Colors = StaticField<GameManager>.get.DotInfo.Select(d => d.Prefab[0].Prefab.Sr.color).ToArray();
                       
                        for (int j = Colors.Length - 1; j >= 0; j--)
                        {
                            if (!selectedDots.Contains(StaticField<GameManager>.get.DotInfo[j].Name))
                                ArrayUtility.RemoveAt(ref Colors, j);
                        }
                        
                        // White is added for the generic item so colors line up with items. For
                        // example, with three chosen dots there are 4 items, 4 colors and alphas
                        // of 0.9 then 0.8, 0.8, 0.8.
                        ArrayUtility.Insert(ref Colors, 0, Color.white);
                        Alphas = Enumerable.Repeat(0.8f, Colors.Length).ToArray();
                        Alphas[0] = 0.9f;
                        break;

                    case GoalType.Cleaning:
                        mini = new[]
                        {
                            mapWorldGenerator.skin[4, "CLEAN1"],
                            mapWorldGenerator.skin[4, "CLEAN2"]
                        };
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                addSelector.SetSprites(mini.Select(a => a.sprite).ToArray(), mini.Select(a => a.ApplroxyName).ToArray(),
                    SelectItem[mode.FlagToInt()], overlay, Colors, Alphas);
            }
            else
            {
                if (mode == EditMode.Bg)
                {
                    // The Bg strip shows skin list 1 followed by list 2, and list-2 items are
                    // marked with ▲. GetSelectedSprite's overflow turns a list-2 pick into align
                    // 2.
                    Sprite[] srites = (mapWorldGenerator.skin.GetList(1)).Select(s => s.sprite).ToArray();
                    string[] names = mapWorldGenerator.skin.GetList(1).Select(s => s.ApplroxyName).ToArray();
                    Color[] colors = mapWorldGenerator.skin.GetList(1).Select(s => s.color).ToArray();
                    string[] symbols = new string[names.Length];
                    
                    ArrayUtility.AddRange(ref srites, mapWorldGenerator.skin.GetList(2).Select(s => s.sprite).ToArray());
                    ArrayUtility.AddRange(ref names, mapWorldGenerator.skin.GetList(2).Select(s => s.ApplroxyName).ToArray());
                    ArrayUtility.AddRange(ref colors, mapWorldGenerator.skin.GetList(2).Select(s => s.color).ToArray());
                    ArrayUtility.AddRange(ref symbols, Enumerable.Repeat("▲", mapWorldGenerator.skin.GetList(2).Count).ToArray());
                    addSelector.SetSprites(
                        srites, names, SelectItem[mode.FlagToInt()], null, colors:colors, symbols:symbols);
                }
                else
                {
                    // Other modes show the single list that InstrumentToLayer gives.
                    addSelector.SetSprites(
                        mapWorldGenerator.skin.GetList(InstrumentToLayer(mode)).Select(s => s.sprite).ToArray(),
                        mapWorldGenerator.skin.GetList(InstrumentToLayer(mode)).Select(s => s.ApplroxyName).ToArray(),
                        SelectItem[mode.FlagToInt()],colors:mapWorldGenerator.skin.GetList(InstrumentToLayer(mode)).Select(s => s.color).ToArray());
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Rebuilds everything visible from m_map. Cached objects are destroyed, the world is
    /// regenerated, spawn flags are normalised, markers are rebuilt or removed, and the UI is
    /// refreshed. Callers use it after any change to m_map.
    /// </summary>
    internal void RebuildMap()
    {
        foreach (KeyValuePair<GameObject, Action> cacheObj in mapCacheRegistrate.m_otherDic)
        {
            if (cacheObj.Key)
            {
                cacheObj.Key.SetActive(false);
                Destroy(cacheObj.Key);
            }
        }

        mapCacheRegistrate.m_otherDic.Clear();

        mapWorldGenerator.DestructWorld();
        mapWorldGenerator.GenerateWorld(m_map, false, mapCacheRegistrate, null);

        // Keeps the highlight the same size as a generated cell.
        SelectCell.transform.localScale = MyVector3.one * mapWorldGenerator.TargetGame.cellScale;

        // Records, for each rotation k, which lines already have a spawner: columns (index j) for
        // even k, rows (index i) for odd k. The second dimension is CellsHeight for both.
        bool[,] was = new bool[4, m_map.CellsHeight];

        for (int i = 0; i < m_map.CellsHeight; i++)
        {
            for (int j = 0; j < m_map.CellsWidth; j++)
            {
                for (int k = 0; k < 4; k++)
                    if (m_map.Cells[j, i].GenerateIncludeDisable(k))
                    {
                        // Keeps only the first spawner met in scan order on each line. Example:
                        // rotation 0 spawners at (2,1) and (2,4) both occupy column 2; (2,1) is
                        // seen first and the spawner at (2,4) is removed.
                        if (was[k, k%2 == 0 ? j : i])
                            m_map.Cells[j, i].Generate(k, false);
                        was[k, k%2 == 0 ? j : i] = true;
                    }
            }
        }

        // Lines without a spawner get an enabled one at the grid edge. Rotation 0 goes on the last
        // row, 2 on row 0, 1 on column CellsHeight - 1, and 3 on column 0. Example: an empty
        // column 3 for rotation 0 gets a spawner at (3, CellsHeight - 1).
        for (int k = 0; k < 4; k++)
        {
            for (int i = 0; i < m_map.CellsHeight; i++)
            {
                if (!was[k, i])
                {
                    int x = 0;
                    int y = 0;
                    if (k%2 == 0)
                    {
                        x = i;
                        y = k != 0 ? 0 : m_map.CellsHeight - 1;
                    }
                    else
                    {
                        y = i;
                        x = k != 1 ? 0 : m_map.CellsHeight - 1;
                    }
                    m_map.Cells[x, y].Generate(k, true);
                    m_map.Cells[x, y].DisableGenerate(k, false);
                }
            }
        }
        
        // Markers exist only in Spawn mode; in other modes any left over are destroyed.
        if (mode == EditMode.Spawn)
        {
            RebuildSpawns();
        }
        else if (spawnMarkers.Count != 0)
        {
            foreach (SpawnMarker marker in spawnMarkers.Values.ToList())
            {
                marker.gameObject.SetActive(false);
                Destroy(marker.gameObject);
            }
            spawnMarkers.Clear();
        }

        RefrasheStates();
    }

    #region Spawns

    /// <summary>
    /// Destroys all markers and creates one for each cell and rotation that has a spawner, whether
    /// disabled or not. Each marker is placed on the cell, turned by -90 degrees per rotation step,
    /// and marked allowed or not for the first goal.
    /// </summary>
    internal void RebuildSpawns()
    {
        foreach (SpawnMarker marker in spawnMarkers.Values.ToList())
        {
            marker.gameObject.SetActive(false);
            Destroy(marker.gameObject);
        }
        spawnMarkers.Clear();

        var selectGoalType = m_map.MapParamsStruct.goal[0];
        for (int i = 0; i < m_map.CellsHeight; i++)
        {
            for (int j = 0; j < m_map.CellsWidth; j++)
            {
                for (int k = 0; k < 4; k++)
                    if (m_map.Cells[j,i].GenerateIncludeDisable(k))
                    {
                        var marker = Instantiate(SpawnInstance).GetComponent<SpawnMarker>();
                        marker.transform.SetParent(SpawnInstance.transform.parent);
                        marker.transform.localScale = MyVector3.one*mapWorldGenerator.TargetGame.cellScale;
                        
                        marker.transform.localPosition = mapWorldGenerator.GetGridLocalPosByType(j, i, 2);
                        marker.gameObject.SetActiveFix(true, true);
                        marker.transform.localRotation = Quaternion.Euler(0, 0, -k*90);
                        marker.IsAllow = m_map.Cells[j, i].Generate(k, selectGoalType);
                        marker.DragArrowsDown.SetActiveFix(false,true);
                        marker.DragArrowsUp.SetActiveFix(false, true);
                        marker.rotate = k;

                        var c = new Coordinates(j, i, k);

                        spawnMarkers.Add(c, marker);
                    }
            }
        }



        foreach (var s in spawnMarkers)
        {
            // Markers whose rotation parity differs from the selected orientation are hidden,
            // which is how the H/V selector filters them. Example: item 0 shows rotations 0 and 2
            // and hides 1 and 3.
            var overflow = (s.Key.rotate%2 != SelectItem[EditMode.Spawn.FlagToInt()]);
            if (overflow)
            {
                var mpos = s.Value.transform.localPosition;
                // Hidden markers sit at z -3 and visible ones at -3.1, keeping the two groups at
                // different depths.
                mpos.z = -3f;
                s.Value.transform.localPosition = mpos;
                s.Value.IsHide = true;
                // A hidden marker whose cell reports disabled for index rotate % 2 or its
                // complement, or that is not allowed for the goal, has its Hide objects turned off
                // but keeps its renderer on.
                if (m_map.Cells[s.Key.x,s.Key.y].DisableGenerate(s.Key.rotate % 2) ||
                    (m_map.Cells[s.Key.x,s.Key.y].DisableGenerate(1 - s.Key.rotate % 2)) ||
                    !m_map.Cells[s.Key.x, s.Key.y].Generate(s.Key.rotate, selectGoalType))
                {
                    foreach (GameObject go in s.Value.Hide)
                    {
                        go.gameObject.SetActive(false);
                    }
                    // fix
                    s.Value.render.gameObject.SetActive(true);
                }
            }
            else
            {
                var mpos = s.Value.transform.localPosition;
                mpos.z = -3.1f;
                s.Value.transform.localPosition = mpos;

                // Visible markers show the disabled state; otherwise they show whether generation
                // is allowed for the first goal.
                bool SpawnDisable = m_map.Cells[s.Key.x, s.Key.y].DisableGenerate(s.Key.rotate);
                if (SpawnDisable)
                {
                    s.Value.IsDisable = true;
                }
                else
                {
                    s.Value.IsAllow = m_map.Cells[s.Key.x, s.Key.y].Generate(s.Key.rotate, selectGoalType);
                }
            }
        }
    }
    #endregion

    #region Undo Redo
    /// <summary>
    /// Steps back one snapshot. Example: edits A to B to C leave the list [A, B], position 2 and C
    /// live. The first Undo stores C in lastChanges and loads B; a second Undo loads A.
    /// </summary>
    public void Undo()
    {
        // Refused while a gesture is running, so the map is not swapped under the step.
        if (!HaveUndo || use)
            return;

        if (lastChanges == null)
            lastChanges = m_map.CloneWithSameID();
        m_undoPos--;
        // Loads a clone so the stored snapshot is never edited in place.
        m_map = ((Map) m_undoRedoList[m_undoPos]).CloneWithSameID();
        RebuildMap();
    }

    /// <summary>
    /// Steps forward. Continuing the Undo example from position 0: Redo goes to position 1 and
    /// loads B. The next Redo reaches position 2, which equals Count, so it loads the saved C from
    /// lastChanges.
    /// </summary>
    public void Redo()
    {
        if (!HaveRedo || use)
            return;
        m_undoPos++;

        if (HaveRedo)
        {
            m_map = ((Map) m_undoRedoList[m_undoPos]).CloneWithSameID();
        }
        else
        {
            m_map = ((Map) lastChanges).CloneWithSameID();
        }

        RebuildMap();
    }

    /// <summary>
    /// Call before changing m_map. Snapshots that lie ahead of the position are dropped. Example: 3
    /// entries at position 1 lose entries 1 and 2, then the new snapshot makes 2 entries at
    /// position 2.
    /// </summary>
    internal void RecordUndo()
    {
        while (m_undoPos < m_undoRedoList.Count)
            m_undoRedoList.RemoveAt(m_undoPos);

        m_undoRedoList.Add(m_map.CloneWithSameID());
        if (m_undoRedoList.Count > UNDO)
            m_undoRedoList.RemoveAt(0);
        m_undoPos = m_undoRedoList.Count;
        // A new edit makes the saved live state obsolete.
        lastChanges = null;
    }
    #endregion

    #region Input

    /// <summary>
    /// Prepares the editor for a map. The map height is stored in session preferences, the game
    /// view is shown, and the view is fitted above the banner. A clone is then edited, with
    /// selections, history and mode reset, and the menus slide to show the editor.
    /// </summary>
    internal void OPEN(Map map, ISubMenu callBackSubMenu, Action<Map, bool> OnSelect)
    {
        // Read, change, write back, so the updated preferences are stored.
        var pref = StaticField<SessionManager>.get.MenuStates;
        pref.ED_lastSize = map.CellsHeight;
        StaticField<SessionManager>.get.MenuStates = pref;
        mapCacheRegistrate.CreateTransformPoolParent();
        mapWorldGenerator.TargetGame.gameObject.SetActiveFix(true, true);
        mapWorldGenerator.TargetGame.uimanager.gameObject.SetActiveFix(false, true);
        var fullSize = new Vector2(StaticField<MainManager>.get.canvasRect.rect.width,
            StaticField<MainManager>.get.canvasRect.rect.height);
        float inBannerSize = StaticField<CameraManager>.get.GetBannerSize(); // Теперь в метрах

        float width = 1;
        // The view rectangle runs from banner/height up to the top. For example, a canvas 1920
        // high with a 160 banner gives y 0.083 and height 0.917.
        float height = (fullSize.y - inBannerSize)/fullSize.y;

        float yPos = (inBannerSize)/fullSize.y;

        mapWorldGenerator.TargetGame.uimanager.uiscaler.SetRectScreen(new Rect(0, yPos, width, height));


        m_reference_map = map;
        // All edits happen on this clone; the caller's map stays untouched until ResultBack.
        m_map = map.CloneWithSameID();
        SelectItem = new int[Enum.GetValues(typeof(EditMode)).Length];
        m_undoRedoList.Clear();
        m_undoPos = 0;
        lastChanges = null;
        mode = EditMode.Paint;
        // Forces RefrasheStates to fill the strip for Paint.
        oldMode = -1;
        this.callBackSubMenu = callBackSubMenu;
        this.OnSelect = OnSelect;

        RebuildMap();

        callBackSubMenu.Pos = SubMenuPos.Left;
        Pos = SubMenuPos.Center;
    }

    /// <summary>
    /// While the editor is centred, the blocking image stays on until fadeTime reaches zero.
    /// </summary>
    private void Update()
    {
        if (Pos == SubMenuPos.Center)
        {
            FakeBgBlockingMap.enabled = !MathFix.FixCompareTo(fadeTime, 0f);
        }
    }

    private void OnEnable()
    {
        DisableTHenEdit.SetActive(false);
    }

    private void OnDisable()
    {
        DisableTHenEdit.SetActive(true);
    }
    
    /// <summary>
    /// Clears SETAPPLY on the params menu and then opens it.
    /// </summary>
    public void OpenMapParamWindow()
    {
        StaticField<Menu_MAPPARAMS>.get.SETAPPLY = false;
        OpenMapParamWindow_DO();
    }

    /// <summary>
    /// Opens the map parameters window on m_map. Its callback gets the edited map and, if it
    /// differs, resizes cells, moves spawners, and regenerates standard goal layouts before
    /// replacing m_map.
    /// </summary>
    public void OpenMapParamWindow_DO()
    {
        // Cancels any running gesture before the window takes over.
        ++touchID;
        
        FakeBgBlockingMap.enabled = true;
        StaticField<Menu_MAPPARAMS>.get.OPEN(m_map, this, (paramMap) =>
        {
            bool isSame = paramMap.Equals(m_map);

            if (isSame)
                return;

            // Saves the pre-change map so the whole parameter change is one undo step.
            RecordUndo();
            
            // Detects goal layouts that match the standard layout for the old size. Those are
            // cleared now and regenerated for the new size after resizing.
            bool standartCleaning = StaticField<MapDataManager>.get.mapGenerator.EDIT_ISSTANDART_Cleaning(paramMap, m_map.CellsWidth,m_map.CellsHeight);
            bool standartDestroy = StaticField<MapDataManager>.get.mapGenerator.EDIT_ISSTANDART_Destroy(paramMap, m_map.CellsWidth, m_map.CellsHeight);
            bool standartSupply = StaticField<MapDataManager>.get.mapGenerator.EDIT_ISSTANDART_BasketBall(paramMap, m_map.CellsWidth, m_map.CellsHeight);

            if (standartCleaning)
            {
                StaticField<MapDataManager>.get.mapGenerator.ClearCleaning(paramMap);
            }
            if (standartDestroy)
            {
                StaticField<MapDataManager>.get.mapGenerator.ClearDestroy(paramMap);
            }
            if (standartSupply)
            {
                StaticField<MapDataManager>.get.mapGenerator.ClearTransfer(paramMap);
            }

            if (paramMap.CellsWidth != m_map.CellsWidth ||
                paramMap.CellsHeight != m_map.CellsHeight)
            {
                // Old dimensions, taken from the cell array rather than the map fields.
                int lastW = m_map.Cells.GetLength(0);
                int lastH = m_map.Cells.GetLength(1);


                // Growing: the old cells are copied into a larger array, and new inner columns and
                // rows are filled by duplicating the line next to the border, with their spawners
                // removed. The old border line moves out to the new edge.
                if (paramMap.CellsWidth > lastW||
                    paramMap.CellsHeight > lastH)
                {
                   
                    var push = paramMap.Cells;
                    paramMap.Cells = new MapCell[paramMap.CellsWidth, paramMap.CellsHeight];
                    for (int y = 0; y < lastH; y++)
                    {
                        for (int x = 0; x < lastW; x++)
                        {
                            paramMap.Cells[x, y] = (MapCell) push[x, y].Clone();
                        }
                    }

                    // Example: width 5 growing to 7. Columns 4 and 5 become copies of column 3
                    // without spawners, and column 6 is a copy of old column 4.
                    for (int y = 0; y < lastH; y++)
                    {
                        for (int x = lastW - 1; x < paramMap.CellsWidth; x++)
                        {
                            if (x == paramMap.CellsWidth - 1)
                            {
                                paramMap.Cells[x, y] = (MapCell) push[lastW - 1, y].Clone();
                            }
                            else
                            {
                                paramMap.Cells[x, y] = (MapCell) paramMap.Cells[lastW - 2, y].Clone();
                                for (int j = 0; j < 4; j++)
                                {
                                    paramMap.Cells[x, y].Generate(j, false);
                                    paramMap.Cells[x, y].DisableGenerate(j, false);
                                }
                            }
                        }
                    }

                    // Copies the old last row to the new last row, then fills the rows in between
                    // from row lastH - 2, without spawners.
                    for (int x = 0; x < paramMap.CellsWidth; x++)
                    {
                        paramMap.Cells[x, paramMap.CellsHeight - 1] = (MapCell) paramMap.Cells[x, lastH - 1].Clone();
                    }

                    for (int y = lastH - 1; y < paramMap.CellsHeight; y++)
                    {
                        for (int x = 0; x < paramMap.CellsWidth; x++)
                        {
                            if (y != paramMap.CellsHeight - 1)
                            {
                                paramMap.Cells[x, y] = (MapCell) paramMap.Cells[x, lastH - 2].Clone();
                                for (int j = 0; j < 4; j++)
                                {
                                    paramMap.Cells[x, y].Generate(j, false);
                                    paramMap.Cells[x, y].DisableGenerate(j, false);
                                }
                            }
                        }
                    }

                    // Removes every spawner and recomputes direction data for sprites below align
                    // 3, on their own layer and on layer 1, so the joins match the new neighbours.
                    for (int y = 0; y < paramMap.CellsHeight; y++)
                    {
                        for (int x = 0; x < paramMap.CellsWidth; x++)
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                paramMap.Cells[x, y].Generate(j, false);
                                paramMap.Cells[x, y].DisableGenerate(j, false);


                                foreach (var sprites in paramMap.Cells[x, y].SP)
                                {
                                    if (sprites.SpriteAllign < 3)
                                    {
                                        paramMap.Cells[x, y]
                                            .ClearDirs(paramMap, x, y, sprites.ApproxyIDToName(paramMap),
                                                sprites.SpriteAllign);
                                        paramMap.Cells[x, y]
                                            .RecalcDirs(paramMap, x, y, sprites.ApproxyIDToName(paramMap),
                                                sprites.SpriteAllign);

                                        paramMap.Cells[x, y]
                                            .ClearDirs(paramMap, x, y, sprites.ApproxyIDToName(paramMap), 1);
                                        paramMap.Cells[x, y]
                                            .RecalcDirs(paramMap, x, y, sprites.ApproxyIDToName(paramMap), 1);
                                    }
                                }
                            }
                        }
                    }


                    // Restores spawners, with their disabled state, at their old positions inside
                    // the old bounds.
                    for (int y = 0; y < lastH; y++)
                    {
                        for (int x = 0; x < lastW; x++)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                if (m_map.Cells[x, y].GenerateIncludeDisable(i))
                                {
                                    paramMap.Cells[x, y].Generate(i, true);
                                    paramMap.Cells[x, y].DisableGenerate(i, m_map.Cells[x, y].DisableGenerate(i));
                                }
                            }
                        }
                    }

                }

                lastW = m_map.CellsWidth;
                lastH = m_map.CellsHeight;

                // Growing, second pass: spawners on the old last column and row move out to the
                // new edge with their disabled state. New columns get rotation 0 and 2 spawners on
                // the bottom and top rows, and new rows get rotation 1 and 3 spawners on the right
                // and left columns. This matches the edge positions RebuildMap uses.
                if (paramMap.CellsWidth > m_map.CellsWidth ||
                    paramMap.CellsHeight > m_map.CellsHeight)
                {
                    for (int y = 0; y < lastH; y++)
                    {
                        for (int x = lastW - 1; x < paramMap.CellsWidth; x++)
                        {
                            if (x == paramMap.CellsWidth - 1)
                            {
                                if (paramMap.Cells[lastW - 1, y].EDITRO_Generate() == false)
                                    continue;
                                for (int j = 0; j < 4; j++)
                                {
                                    if (paramMap.Cells[lastW - 1, y].GenerateIncludeDisable(j))
                                    {
                                        var was = paramMap.Cells[lastW - 1, y].DisableGenerate(j);
                                        paramMap.Cells[lastW - 1, y].Generate(j, false);
                                        paramMap.Cells[x, y].Generate(j, true);
                                        paramMap.Cells[x, y].DisableGenerate(j, was);
                                    }
                                }
                            }
                        }
                    }

                    for (int y = 0; y < lastH; y++)
                    {
                        for (int x = lastW - 1; x < paramMap.CellsWidth; x++)
                        {
                            if (x != paramMap.CellsWidth - 1)
                            {
                                if (y == lastH - 1)
                                    paramMap.Cells[x, y].Generate(0, true);
                                if (y == 0)
                                {
                                    paramMap.Cells[x, y].Generate(2, true);
                                }
                            }
                        }
                    }

                    for (int x = 0; x < paramMap.CellsWidth; x++)
                    {
                        if (paramMap.Cells[x, lastH - 1].EDITRO_Generate() == false)
                            continue;
                        for (int j = 0; j < 4; j++)
                        {
                            if (paramMap.Cells[x, lastH - 1].GenerateIncludeDisable(j))
                            {
                                var was = paramMap.Cells[x, lastH - 1].DisableGenerate(j);
                                paramMap.Cells[x, lastH - 1].Generate(j, false);
                                paramMap.Cells[x, paramMap.CellsHeight - 1].Generate(j, true);
                                paramMap.Cells[x, paramMap.CellsHeight - 1].DisableGenerate(j, was);
                            }
                        }
                    }

                    for (int y = lastH - 1; y < paramMap.CellsHeight; y++)
                    {
                        for (int x = 0; x < paramMap.CellsWidth; x++)
                        {
                            if (y != paramMap.CellsHeight - 1)
                            {
                                if (x == paramMap.CellsWidth - 1)
                                    paramMap.Cells[x, y].Generate(1, true);
                                if (x == 0)
                                {
                                    paramMap.Cells[x, y].Generate(3, true);
                                }
                            }
                        }
                    }
                }

                // Shrinking: each spawner on a cell outside the new bounds moves to the nearest
                // cell inside them, found by clamping x and y, and keeps its disabled state.
                if (paramMap.CellsWidth < m_map.CellsWidth || paramMap.CellsHeight < m_map.CellsHeight)
                {
                    for (int y = 0; y < m_map.CellsHeight; y++)
                    {
                        for (int x = 0; x < m_map.CellsWidth; x++)
                        {
                            if (x >= paramMap.CellsWidth || y >= paramMap.CellsHeight)
                            {
                                if (paramMap.Cells[x, y].EDITRO_Generate() == false)
                                    continue;
                                for (int j = 0; j < 4; j++)
                                {
                                    if (paramMap.Cells[x, y].GenerateIncludeDisable(j))
                                    {
                                        var was = paramMap.Cells[x, y].DisableGenerate(j);
                                        paramMap.Cells[x, y].Generate(j, false);
                                        paramMap.Cells[Math.Min(x, paramMap.CellsWidth - 1),
                                                Math.Min(y, paramMap.CellsHeight - 1)]
                                            .Generate(j, true);
                                        paramMap.Cells[Math.Min(x, paramMap.CellsWidth - 1),
                                                Math.Min(y, paramMap.CellsHeight - 1)]
                                            .DisableGenerate(j, was);
                                    }
                                }
                            }
                        }
                    }

                    // Builds the smaller array. The last column and row are taken from the old
                    // border so the edge survives, while CopyGenerate comes from the cell at the
                    // same position. Example: width 7 to 5 makes column 4 a copy of old column 6.
                    var push = paramMap.Cells;

                    paramMap.Cells = new MapCell[paramMap.CellsWidth, paramMap.CellsHeight];
                    for (int y = 0; y < paramMap.CellsHeight; y++)
                    {
                        for (int x = 0; x < paramMap.CellsWidth; x++)
                        {
                            paramMap.Cells[x, y] = (MapCell) push[
                                x != paramMap.CellsWidth - 1 ? x : lastW - 1,
                                y != paramMap.CellsHeight - 1 ? y : lastH - 1
                            ].Clone();
                            paramMap.Cells[x, y].CopyGenerate = push[x, y].CopyGenerate;
                        }
                    }

                    // Only the new border cells got new neighbours, so only their direction data
                    // is recomputed.
                    for (int y = 0; y < paramMap.CellsHeight; y++)
                    {
                        for (int x = 0; x < paramMap.CellsWidth; x++)
                        {
                            if (x == paramMap.CellsWidth - 1 || y == paramMap.CellsHeight - 1)
                            {
                                foreach (var sprite in paramMap.Cells[x, y].SP)
                                {
                                    if (sprite.SpriteAllign < 3)
                                    {
                                        paramMap.Cells[x, y]
                                            .ClearDirs(paramMap, x, y, sprite.ApproxyIDToName(paramMap),
                                                sprite.SpriteAllign);
                                        paramMap.Cells[x, y]
                                            .RecalcDirs(paramMap, x, y, sprite.ApproxyIDToName(paramMap),
                                                sprite.SpriteAllign);

                                        paramMap.Cells[x, y]
                                            .ClearDirs(paramMap, x, y, sprite.ApproxyIDToName(paramMap), 1);
                                        paramMap.Cells[x, y]
                                            .RecalcDirs(paramMap, x, y, sprite.ApproxyIDToName(paramMap), 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Regenerates the layouts that were cleared above, now for the new size.
            if (standartCleaning)
            {
                StaticField<MapDataManager>.get.mapGenerator.GenerateCleaning(paramMap, paramMap.CellsWidth, paramMap.CellsHeight);
            }
            if (standartDestroy)
            {
                StaticField<MapDataManager>.get.mapGenerator.GenerateDestroy(paramMap, paramMap.CellsWidth, paramMap.CellsHeight);
            }
            if (standartSupply)
            {
                StaticField<MapDataManager>.get.mapGenerator.GenerateTransfer(paramMap, paramMap.CellsWidth, paramMap.CellsHeight);
            }
            
            // The returned map replaces the working copy, and the new height is saved for next
            // time.
            m_map = paramMap;
            var pref = StaticField<SessionManager>.get.MenuStates;
            pref.ED_lastSize = m_map.CellsHeight;
            StaticField<SessionManager>.get.MenuStates = pref;
            if (m_map.MapParamsStruct.goal.Any(g => g == GoalType.Destroy))
            {
                mapWorldGenerator.EDITOR_CheckDestrTypes(m_map);
            }

            RebuildMap();
        });
    }

    /// <summary>
    /// Leaving without an available goal asks first. Confirming sets the goal array to one entry
    /// with the default GoalType value, then leaves. Declining leaves the editor open.
    /// </summary>
    protected override void _BackAction()
    {
        if (!StaticField<MapDataManager>.get.mapGenerator.AWALIABLEGOAL(m_map))
        {
            StaticField<WindowsManager>.get.ShowConformWindow(StaticField<TextManager>.get.NoGoalSetScore, null,
                () =>
                {
                    var param = m_map.MapParamsStruct;
                    param.goal = new GoalType[1];
                    m_map.MapParamsStruct = param;
                    RebuildMap();
                    ResultBack();
                });
        }
        else
        {
            ResultBack();
        }
    }

    /// <summary>
    /// Closes the editor. The map is rebuilt in Spawn mode, cached objects and markers are torn
    /// down, and m_map is handed to OnSelect, or null when it equals the original. The game view is
    /// then destroyed, history is cleared, the calling submenu is brought back and OnEditorClose is
    /// raised.
    /// </summary>
    private void ResultBack()
    {
         if (m_map.MapParamsStruct.goal.Any(g => g == GoalType.Destroy))
            {
                mapWorldGenerator.EDITOR_CheckDestrTypes(m_map);
            }
        // OPEN resets the mode to Paint, so this Spawn mode is not carried into the next session.
        mode = EditMode.Spawn;
        RebuildMap();
        foreach (KeyValuePair<GameObject, Action> cacheObj in mapCacheRegistrate.m_otherDic)
        {
            if (cacheObj.Key)
            {
                Destroy(cacheObj.Key);
            }
        }

        mapCacheRegistrate.m_otherDic.Clear();

        var selectGoalType = m_map.MapParamsStruct.goal[0];
        foreach (var s in spawnMarkers)
        {
            s.Value.IsHide = true;
            foreach (GameObject go in s.Value.Hide)
            {
                go.SetActive(false);
            }
            // Marker renderers are shown only where generation is allowed for the first goal, just
            // before the markers are destroyed below.
            s.Value.render.SetActive(m_map.Cells[s.Key.x, s.Key.y].Generate(selectGoalType));
        }

        foreach (SpawnMarker marker in spawnMarkers.Values.ToList())
        {
            Destroy(marker.gameObject);
        }
        spawnMarkers.Clear();

        // Without a reference map the result counts as unchanged.
        bool equal = m_reference_map == null || m_reference_map.Equals(m_map);
        OnSelect(equal ? null : m_map, true);

        SelectCell.gameObject.SetActiveFix(false, true);
        // Resets the gesture counter, which OnDown increments when the next gesture starts.
        touchID = -1;

        FakeBgBlockingMap.enabled = true;
        mapWorldGenerator.TargetGame.gameObject.SetActiveFix(false, true);
        mapWorldGenerator.TargetGame.uimanager.gameObject.SetActiveFix(false, true);
        mapWorldGenerator.DestructWorld();

        foreach (var go in mapCacheRegistrate.m_otherDic.Keys.ToList())
        {
            if (!go)
                continue;
            Destroy(go);
        }
        mapCacheRegistrate.m_otherDic.Clear();

        // History and the saved live state belong to one editing session.
        m_undoRedoList.Clear();
        m_undoPos = 0;
        lastChanges = null;


        Pos = SubMenuPos.Right;
        callBackSubMenu.Pos = SubMenuPos.Center;
        
        // Notifies listeners that the editor has closed.
        StaticField<EventsManager>.get.OtherEvents.OnEditorClose.Invoke(null, null);
        WasOpen = true;
    }

    #endregion

    #region Types

    /// <summary>
    /// Key for a spawn point: cell x, y and rotation 0 to 3. Default struct equality compares all
    /// three fields, which the dictionary lookups and the List.Contains check in OnDown rely on.
    /// </summary>
    private struct Coordinates
    {
        internal int x, y,
            rotate;

        internal Coordinates(int x, int y, int rotate)
        {
            this.x = x;
            this.y = y;
            this.rotate = rotate;
        }

        /// <summary>
        /// Coordinate along the orientation: x for even rotations, y for odd ones. For example,
        /// (2,5) gives 2 for rotation 0 and 5 for rotation 1.
        /// </summary>
        internal int ROT_X(int rotate)
        {
            return rotate % 2 == 0 ? x : y;
        }

        /// <summary>
        /// Coordinate across the orientation, the axis a spawn marker moves along; y for even
        /// rotations, x for odd ones.
        /// </summary>
        internal int ROT_Y(int rotate)
        {
            return rotate % 2 == 0 ? y : x;
        }
    }

    #endregion
}
