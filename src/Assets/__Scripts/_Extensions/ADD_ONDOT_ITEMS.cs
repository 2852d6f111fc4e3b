/*
 * Turns a map's TO_ITEM bonus into collectible power-ups for a dot-matching game. As dots are
 * generated, some of the allowed types get a Pre_Ring marker at a pace set by the bonus and the
 * board size. A blast through a ring hands the blast a new Lighting or Orb map item, and blasting
 * dots that carry such items sends UI items flying into a queue. Update lays that queue out and
 * shows the center control, and the center button, dragger update and send callbacks aim and fire
 * the front item as a scored explosion. Session close empties the queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protection;
using UnityEngine;

class ADD_ONDOT_ITEMS : GameExtension_Abstract
{
    public GameObject NowEnable;
    public GameObject NowDisable;
    public ButtonOverride CenterButton;
    public CellDragger CenterDragger;
    public OnDotItemUI[] onDotItemUI_prefabs;
    public OnDotItemMAP[] onDotItemMAP_prefabs;
    public RectTransform FromPostion;
    public RectTransform ToPosition;
    public RectTransform Parent;
    public RectTransform MidPos;
    internal static Vector3 DefaultScale = new Vector3(0.5f, 0.5f, 0.5f);
    OnDotExtensionType[] GenerateTypes = new[] { OnDotExtensionType.Lighting, OnDotExtensionType.Orb };
    readonly Queue<OnDotExtensionType> queueTypes = new Queue<OnDotExtensionType>();
    GameDotsBox TargetGame;
    /// <summary>
    /// Bonus value from the map; each generated dot takes this much off ToNextCount, and it also
    /// sets how many rings may land in one short window.
    /// </summary>
    Protection.intCS Multy;
    readonly List<int> AllowTypes = new List<int>();
    /// <summary>
    /// Per allowed type, the rings placed recently; a type at 2 is skipped until all counts are
    /// above zero and get lowered together.
    /// </summary>
    int[] TypeBalanced;
    /// <summary>
    /// Filled in pairs b and !b, so each two consecutive calls of GetNextBool return one true and
    /// one false.
    /// </summary>
    readonly Queue<bool> NextBoolQueue = new Queue<bool>();
    /// <summary>
    /// Generated dots needed before the next ring, derived from the playable cell count; -1 until a
    /// level is loaded.
    /// </summary>
    int targetResetValues = -1;
    int ToNextCount;
    float lastTime;
    /// <summary>
    /// Extra rings still allowed inside the current lowTime window.
    /// </summary>
    int CountInOneTime;
    int MAX = 10;
    /// <summary>
    /// Collected items waiting to be fired; the front one is what the center button uses. It holds
    /// at most MAX + 1 items, since CreateUI and AddEditor enqueue only while Count is at most MAX.
    /// </summary>
    readonly Queue<OnDotItemUI> UIItemsQueue = new Queue<OnDotItemUI>();
    Vector3 itemScale;

    void AwakeManual()
    {
        NowEnable.SetActive(true);
    }

    void OnDestroy()
    {
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
    }

    internal override void LevelCacheCompleted(GameAbstract game)
    {
        var params2 = game.currentSession.map.MapParamsStruct.GetBonus("TO_ITEM");
        // Without a nonzero TO_ITEM bonus the feature is shown as off and no handlers are
        // attached.
        if (!params2.HasValue || params2.Value.CurrentValue == 0)
        {
            NowDisable.SetActive(true);
            return;
        }
        else
        {
            NowDisable.SetActive(false);
        }
        Multy.Set(params2.Value.CurrentValue);


        // addParams lines act as switches: ITEM_NO leaves ring generation and blast handling
        // unhooked. Each line starting with ITEM_ADD queues one item after level post-processing,
        // Lighting for a trailing 0 and Orb for a trailing 1.
        var parts = game.currentSession.addParams == null ? new string[0] : game.currentSession.addParams.Split('\n');
        var ItemNo = parts.Any(a => a == "ITEM_NO");
        if (!ItemNo)
        {
            game.EVENTS.GameEvents.OnDotGenerated += OnDotGenerated;
            game.EVENTS.GameEvents.OnLevelCreated += OnLevelCreated;
            game.EVENTS.GameEvents.BlastLine += BlastLine;
            game.EVENTS.GameEvents.OnLockGrid += OnLockGrid;
        }
        var ItemAdd = parts.Any(a => a.StartsWith("ITEM_ADD"));
        if (ItemAdd)
        {
            foreach (var cp in parts)
            {
                if (cp.StartsWith("ITEM_ADD"))
                {
                    var cps = cp;
                    game.EVENTS.GameEvents.OnLevelPostProcessor.Add(() => true, () =>
                    {
                        if (cps.EndsWith("0"))
                            AddEditor(OnDotExtensionType.Lighting);
                        else if (cps.EndsWith("1"))
                            AddEditor(OnDotExtensionType.Orb);
                    });
                }
            }
        }

        // Removing before adding keeps exactly one subscription when several levels load in a row.
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;

        TargetGame = (GameDotsBox)game;
        AllowTypes.Clear();
        // Allowed types are the ceil(n/2) dot types with the lowest GetNormRandomize values; with
        // 5 types, 3 are chosen.
        var canAdd = Mathf.CeilToInt(TargetGame.currentDotInfo.Count / 2f);
        var rand = new float[TargetGame.currentDotInfo.Count];
        for (int i = 0; i < rand.Length; i++)
            rand[i] = TargetGame.GetNormRandomize(i);
        for (int i = 0; i < canAdd; i++)
        {
            var foundi = ArrayUtility.IndexOfMin(rand);

            // Marks the picked index so the next IndexOfMin finds a different one.
            rand[foundi] = int.MaxValue;
            AllowTypes.Add(foundi);
        }
        for (int i = 0; i < rand.Length; i++)
            rand[i] = TargetGame.GetNormRandomize(i);

        // foundeds2 is lazy, so it reads the refilled rand; any further type whose value equals
        // one of the chosen types' values is added too.
        var foundeds2 = AllowTypes.Select(a => rand[a]);
        for (int i = 0, j = AllowTypes.Count; i < j; i++)
            for (int k = 0; k < rand.Length; k++)
                if (!AllowTypes.Contains(k) && foundeds2.Contains(rand[k])) AllowTypes.Add(k);

        TypeBalanced = new int[AllowTypes.Count];
        targetResetValues = 0;
        // Counts cells that allow dots and maps the count to 30..60 dots between rings: 64 cells
        // or fewer give 30, 260 give 60 (sqrt(196)/14 = 1), and 81 give 30 + 30 * sqrt(17)/14 ≈
        // 38.8, rounded to 39.
        for (int cy = 0; cy < TargetGame.map.CellsHeight; cy++)
            for (int cx = 0; cx < TargetGame.map.CellsWidth; cx++)
                if (TargetGame.map.Cells[cx, cy].AllowDots) targetResetValues++;
        targetResetValues = Mathf.RoundToInt(Mathf.Lerp(30, 60, Mathf.Sqrt(Mathf.Max(0, targetResetValues - 64)) / 14));
        // A far past time makes lowTime false for the first generated dot.
        lastTime = -999;
        ResetVals();
    }

    /// <summary>
    /// Drops queued types, bools and UI items so the next session starts with empty queues.
    /// </summary>
    void OnSessionClose(object sender, EventArgs eventArgs)
    {
        queueTypes.Clear();
        NextBoolQueue.Clear();
        UIItemsQueue.Clear();
    }

    /// <summary>
    /// Places the map prefab of the given type on the dot, centered, with DefaultScale passed
    /// through Divider by the dot's own scale, and records it as the dot's extension; a dot may
    /// carry only one.
    /// </summary>
    internal void AttachExtension(Dot dot, OnDotExtensionType type)
    {
        if (dot.Extension) throw new Exception("Dot already attached extension");

        var attObj = onDotItemMAP_prefabs.First(i => i.TYPE == type).gameObject.GamePoolInstantiate(TargetGame, default(Vector3), default(Quaternion), dot.transform).GetComponent<OnDotItemMAP>();
        attObj.transform.localPosition = Vector3.zero;
        attObj.transform.localScale = DefaultScale.Divider(dot.transform.localScale);
        dot.Extension = attObj;
    }

    OnDotExtensionType GetNextType()
    {
        // When empty, refills with one draw per GenerateTypes entry, passing the indexes already
        // drawn to MyRandom.RangeEx; PutBack returns an unused type to the back.
        if (queueTypes.Count == 0)
        {
            var indexes = new int[0];
            for (int i = 0; i < GenerateTypes.Length; i++)
            {
                var a = MyRandom.RangeEx(0, GenerateTypes.Length, indexes);
                ArrayUtility.Add(ref indexes, a);
                queueTypes.Enqueue(GenerateTypes[a]);
            }
        }
        return queueTypes.Dequeue();
    }

    internal bool GetNextBool()
    {
        if (NextBoolQueue.Count == 0)
        {
            var b = MyRandom.NextBool();
            NextBoolQueue.Enqueue(b);
            NextBoolQueue.Enqueue(!b);
        }
        return NextBoolQueue.Dequeue();
    }

    /// <summary>
    /// A locked grid restarts both the timing window and the dot counter.
    /// </summary>
    void OnLockGrid(object sender, EventArgs eventArgs)
    {
        lastTime = -999;
        ResetVals();
    }

    void OnLevelCreated(object sender, EventTargetGame eventTargetGame)
    {

    }

    void ResetVals()
    {
        ToNextCount = targetResetValues;
    }

    /// <summary>
    /// True within 3 seconds of the last ring when Multy is 3, otherwise within 5 seconds.
    /// </summary>
    bool lowTime { get { return TargetGame.GameTime - lastTime < ((int)Multy == 3 ? 3 : 5); } }

    void OnDotGenerated(object sender, EventDotFall eventDotFall)
    {
        // No rings on dots that opt out or while more than MAX items are waiting.
        if (eventDotFall.DisableExtension || UIItemsQueue.Count > MAX) return;
        // Lowers every count together until one reaches zero; [2,1,1] becomes [1,0,0], freeing the
        // types that were capped at 2.
        while (TypeBalanced.All(t => t != 0))
            for (int i = 0; i < TypeBalanced.Length; i++)
                TypeBalanced[i]--;
        // Inside the window with no extra rings left, the dot is ignored and the counter does not
        // advance.
        if (lowTime && CountInOneTime <= 0) return;

        // E.g. target 39 with Multy 2 reaches zero after 20 generated dots. The counter stays at
        // or below zero until a ring outside the window resets it.
        if (ToNextCount > 0)
            ToNextCount -= Multy.Get();
        if (ToNextCount > 0) return;

        // Only dots of an allowed type without an extension qualify, and a type already holding 2
        // counted rings is skipped.
        var foundType = AllowTypes.IndexOf(eventDotFall.dot.CompareID);
        if (foundType == -1 || eventDotFall.dot.Extension) return;
        if (TypeBalanced[foundType] >= 2) return;
        TypeBalanced[foundType]++;

        // A ring outside the window opens a new one allowing Multy - 1 more and restarts the
        // counter; with Multy 3, three rings may land within 3 seconds.
        if (lowTime) CountInOneTime--;
        else
        {
            CountInOneTime = (int)Multy - 1;
            lastTime = TargetGame.GameTime;
            ResetVals();
        }

        // Pre_Ring is only a marker; BlastLine turns it into a real item.
        AttachExtension(eventDotFall.dot, OnDotExtensionType.Pre_Ring);
    }

    void BlastLine(object sender, EventBlastGame eventBlastGame)
    {
        // Skips null, destroyed or temporarily taken dots and dots with no extension.
        for (int j = 0; j < eventBlastGame.connectList.Count; j++)
        {
            if (!eventBlastGame.connectList[j].Key) continue;
            if (eventBlastGame.connectList[j].Key.WasDestroy) continue;
            if (eventBlastGame.connectList[j].Key.wasTempGet) continue;
            if (!eventBlastGame.connectList[j].Key.Extension) continue;

            // Ring positions are collected as targets; Lighting and Orb items on blasted dots
            // become UI items.
            if (eventBlastGame.connectList[j].Key.Extension.TYPE == OnDotExtensionType.Pre_Ring)
            {
                eventBlastGame.TargetToMove.Add(eventBlastGame.connectList[j].Key.localPosition);
                continue;
            }
            if (eventBlastGame.connectList[j].Key.Extension.TYPE != OnDotExtensionType.Lighting &&
                eventBlastGame.connectList[j].Key.Extension.TYPE != OnDotExtensionType.Orb) continue;

            CreateUI(eventBlastGame.connectList[j].Key);
        }

        // Any ring in the blast yields one new map item of the next queued type. It is tinted like
        // the first connected dot and handed to the blast with PutBack, which lets an unused type
        // go back into the queue.
        if (eventBlastGame.TargetToMove.Count != 0)
        {
            var type = GetNextType();
            var newMap = onDotItemMAP_prefabs.First(i => i.TYPE == type).gameObject.GamePoolInstantiate(TargetGame).GetComponent<OnDotItemMAP>();
            newMap.SetColor(eventBlastGame.connectList[0].Key.Sr.color);
            eventBlastGame.assignAfterBlast = newMap;
            eventBlastGame.puBackAssingAfterBlast = PutBack;
        }
    }

    void PutBack(OnDotExtensionType type)
    {
        queueTypes.Enqueue(type);
    }

    /// <summary>
    /// Plays the ring particle, spawns the UI item for the dot's extension type and flies it from
    /// the dot's on-screen spot to MidPos. The dot position goes to UI world space via WorldToUI,
    /// then to screen through the UI camera, then to a local point in Parent.
    /// </summary>
    void CreateUI(Dot dot)
    {
        TargetGame.uimanager.PlayParticInCell(GoalParts.Ring, dot.x, dot.y);

        var newM = onDotItemUI_prefabs.First(mI => mI.TYPE == dot.Extension.TYPE).gameObject.CanvasInstantiate(TargetGame, default(Vector3), default(Quaternion), Parent).GetComponent<OnDotItemUI>();
        Vector2 posCalc;
        var inGamePos = (Vector2)TargetGame.uimanager.WorldToUI(dot.transform.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Parent, StaticField<CameraManager>.get.UICamera.WorldToScreenPoint(inGamePos), StaticField<CameraManager>.get.UICamera, out posCalc);
        newM.AnimateFrom(TargetGame, posCalc, MidPos.anchoredPosition);

        // A full queue still shows the item but parks it at ToPosition at the back scale, behind
        // the queued ones, without enqueuing it.
        if (UIItemsQueue.Count <= MAX)
        {
            UIItemsQueue.Enqueue(newM);
        }
        else
        {
            newM.TargetLocalPosition = ToPosition.anchoredPosition;
            newM.transform.SetSiblingIndex(Parent.childCount - MAX - 1);
            itemScale.Set(0.63f, 0.63f, 0.63f);
            newM.TargetScale = itemScale;
        }
    }

    /// <summary>
    /// Same as CreateUI without the particle, starting from the grid's center cell; used by
    /// ITEM_ADD lines.
    /// </summary>
    void AddEditor(OnDotExtensionType type)
    {
        var newM = onDotItemUI_prefabs.First(mI => mI.TYPE == type).gameObject.CanvasInstantiate(TargetGame, default(Vector3), default(Quaternion), Parent).GetComponent<OnDotItemUI>();
        Vector2 posCalc;
        var inGamePos = (Vector2)TargetGame.uimanager.WorldToUI(TargetGame.GetGridLocalPos(TargetGame.map.CellsWidth / 2, TargetGame.map.CellsHeight / 2));
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Parent, StaticField<CameraManager>.get.UICamera.WorldToScreenPoint(inGamePos), StaticField<CameraManager>.get.UICamera, out posCalc);
        newM.AnimateFrom(TargetGame, posCalc, MidPos.anchoredPosition);

        if (UIItemsQueue.Count <= MAX)
        {
            UIItemsQueue.Enqueue(newM);
        }
        else
        {
            newM.TargetLocalPosition = ToPosition.anchoredPosition;
            newM.transform.SetSiblingIndex(Parent.childCount - MAX - 1);
            itemScale.Set(0.63f, 0.63f, 0.63f);
            newM.TargetScale = itemScale;
        }
    }

    void Update()
    {
        // With nothing queued, the center control is hidden and disabled.
        if (UIItemsQueue.Count == 0)
        {
            if (NowEnable.activeInHierarchy)
            {
                CenterButton.interactable = false;
                NowEnable.SetActive(false);
            }
            return;
        }

        // The control appears once the front item has finished flying in (animateTime 1).
        if (!NowEnable.activeInHierarchy && UIItemsQueue.Peek().animateTime == 1)
        {
            CenterButton.interactable = true;
            NowEnable.SetActive(true);
        }

        int i = 0;

        // Lays the queue out from FromPostion to ToPosition: the front at full scale, the rest at
        // 0.63, evenly spread, so 3 items sit at 0, 0.5 and 1. Sibling index childCount - i draws
        // earlier items on top.
        var from = FromPostion.anchoredPosition;
        var to = ToPosition.anchoredPosition;
        foreach (var uiItem in UIItemsQueue)
        {
            if (i == 0) itemScale.Set(1f, 1f, 1f);
            else itemScale.Set(0.63f, 0.63f, 0.63f);

            uiItem.TargetScale = itemScale;
            uiItem.TargetLocalPosition = MyVector3.Lerp(from, to, UIItemsQueue.Count == 1 ? 0 : i / (float)(UIItemsQueue.Count - 1));
            i++;
            uiItem.transform.SetSiblingIndex(Parent.childCount - i);
        }
    }

    /// <summary>
    /// Sets the aiming shape for the front item: Lighting gets every horizontal offset in the row,
    /// Orb a single cell; other types throw.
    /// </summary>
    public void OnCenterDown(object sender, OnDownHandlerArgs e)
    {
        if (UIItemsQueue.Count == 0) return;
        var first = UIItemsQueue.Peek();
        switch (first.TYPE)
        {
            case OnDotExtensionType.Lighting:
                // 2W - 1 offsets from -(W - 1) to W - 1; for width 3, indexes 0..4 hold -2, -1, 0,
                // 1, 2, and i = 0 writes the center twice.
                lightingDirs = new VectorI[TargetGame.map.CellsWidth * 2 - 1];
                for (int i = 0; i < TargetGame.map.CellsWidth; i++)
                {
                    lightingDirs[TargetGame.map.CellsWidth + i - 1].Set(i, 0);
                    lightingDirs[TargetGame.map.CellsWidth - i - 1].Set(-i, 0);
                }

                CenterDragger.DIRS = lightingDirs;
                break;
            case OnDotExtensionType.Orb:
                CenterDragger.DIRS = new[] { VectorI.zero };
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    VectorI[] lightingDirs;

    /// <summary>
    /// Orb highlights the type of the hovered cell, clearing it off-grid or on cells with CACHE -1,
    /// and reselects only when the hovered dot changes. Lighting clears DIRS over off-grid, empty
    /// or destroyed cells and restores the row offsets otherwise.
    /// </summary>
    public void OnCellDraggerUpdate(VectorI obj)
    {
        if (UIItemsQueue.Count == 0) return;
        var first = UIItemsQueue.Peek();
        if (first.TYPE == OnDotExtensionType.Orb)
        {
            if (obj.x == -1 || TargetGame.CACHE(obj.x, obj.y) == -1)
            {
                TargetGame.RemoveSelectedType(this);
                return;
            }
            if (oldDot != TargetGame.GRID(obj))
            {
                oldDot = TargetGame.GRID(obj);
                TargetGame.RemoveSelectedType(this);
                TargetGame.AddSelectedType(TargetGame.CACHE(obj.x, obj.y), this);
            }
        }
        else if (first.TYPE == OnDotExtensionType.Lighting)
        {
            if (obj.x == -1 || TargetGame.GRID(obj) == null || TargetGame.GRID(obj).WasDestroy) CenterDragger.DIRS = null;
            else CenterDragger.DIRS = lightingDirs;
        }
    }

    /// <summary>
    /// Last dot whose type was highlighted while dragging an Orb.
    /// </summary>
    Dot oldDot;

    /// <summary>
    /// Fires the front item at a live dot: dequeues it, prepares the blast, shakes the camera,
    /// explodes with CenterDragger.DIRS, completes the blast and destroys the UI object.
    /// </summary>
    public void OnCenterSend(VectorI obj)
    {
        if (UIItemsQueue.Count == 0 || obj.x == -1) return;
        if (TargetGame.GRID(obj) == null || TargetGame.GRID(obj).WasDestroy) return;
        var itemUI = UIItemsQueue.Dequeue();
        TargetGame.uimanager.PrepareBlast();
        StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 1, 2, 7);

        switch (itemUI.TYPE)
        {
            case OnDotExtensionType.Lighting:
                TargetGame.uimanager.PlayParticInCell(GoalParts.LightingHorisontal, 0, obj.y);
                TargetGame.uimanager.UseScoredExplosion(obj, ref CenterDragger.DIRS, 1, true, true, true);
                StaticField<SoundManager>.get.ABIL_Sound(0);
                break;
            case OnDotExtensionType.Orb:
                // For a cached type id other than -1 and below 100, offsets run from the target
                // dot to every cell with that id, so every dot of that type is hit; otherwise the
                // single zero offset from OnCenterDown stays.
                if (TargetGame.CACHE(obj) != -1 && TargetGame.CACHE(obj) < 100)
                {
                    var STOREDIRS = new List<VectorI>();
                    var compareID = TargetGame.CACHE(obj);
                    for (int i = 0; i < TargetGame.map.CellsHeight; i++)
                        for (int j = 0; j < TargetGame.map.CellsWidth; j++)
                            if (TargetGame.CACHE(j, i) == compareID)
                                STOREDIRS.Add(new VectorI(j - TargetGame.GRID(obj).x, i - TargetGame.GRID(obj).y));
                    CenterDragger.DIRS = STOREDIRS.ToArray();
                }
                TargetGame.uimanager.UseScoredExplosion(obj, ref CenterDragger.DIRS, 1, true, true, true);
                StaticField<SoundManager>.get.ABIL_Sound(1);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        TargetGame.uimanager.CompleteBlast(null);
        Destroy(itemUI.gameObject);
    }

    /// <summary>
    /// Clears the Orb highlight when the drag action ends.
    /// </summary>
    public void OnCellDraggerPostAction()
    {
        TargetGame.RemoveSelectedType(this);
    }
}
