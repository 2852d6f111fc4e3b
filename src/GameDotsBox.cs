using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Protection;

/// <summary>
/// Unity component for the dots-box mode. ExecuteInEditMode makes Unity also call Awake and Update
/// in the editor, where Update returns early until a map has been read.
/// </summary>
[ExecuteInEditMode]
internal class GameDotsBox : GameAbstract
{
    /// <summary>
    /// Shortcut to the shared event hub that this game subscribes to and raises level, grid and
    /// bomb events on.
    /// </summary>
    GameEvents GameEvents { get { return EVENTS.GameEvents; } }
    /// <summary>
    /// Maps a level-local type ID to its dot description. CacheLevel assigns the IDs as 0, 1, 2 and
    /// so on, keeping only the types the difficulty names.
    /// </summary>
    public readonly Dictionary<int, DotInfoStruct> currentDotInfo = new Dictionary<int, DotInfoStruct>();
    /// <summary>
    /// Maps a dot type name back to its level-local ID. Save writes names and Load maps them back
    /// through this, so a saved type the level does not use makes the lookup in Load throw.
    /// </summary>
    public readonly Dictionary<string, int> currentDotInfoToLocal = new Dictionary<string, int>();
    /// <summary>
    /// Consulted by CreateDot for cache codes above 99 other than 101; a non-null prefab from
    /// GenerateDot selects that branch.
    /// </summary>
    public DYNAMIC_FABRIC DYNAMIC;
    /// <summary>
    /// Each extension is told through LevelCacheCompleted once CacheLevel has finished preparing
    /// the level.
    /// </summary>
    public GameExtension_Abstract[] Extensions;
    public GameTouchZone gameTouchZone;
    public GameObject ConnectLine;
    public Transform RotationAnchor;
    public GameObject EXTENSION_PARENT;
    public GameObject waterparticsprefab;
    /// <summary>
    /// Raw per-type weights copied from the difficulty and indexed by local type ID. Used for
    /// LinearRandom generation and handed by reference to dot abilities.
    /// </summary>
    private float[] currentRandomChance;
    /// <summary>
    /// Type codes by [x, y] over width by height * preCacheScreens rows. Rows below height mirror
    /// the board and the rows above queue the next dots of each column. Codes: -1 is empty; 0-99 is
    /// a local type, or a temporary line ID during generation; 101 is a supply object; 1000 +
    /// type*100 + count is a destroy-goal dot; other codes above 99 are resolved by DYNAMIC.
    /// </summary>
    private int[,] cacheGrid;
    /// <summary>
    /// Dots currently on the board, width by height. Change it through ASSIGN_GRID so that
    /// cacheGrid and CurrentTypeOnScreen stay in step.
    /// </summary>
    private Dot[,] grid;
    /// <summary>
    /// Each type's share of the total weight, so the entries sum to 1.
    /// </summary>
    private float[] normalizeRandom;
    /// <summary>
    /// True for a type whose share is under half of an even share. Such rare types are never let
    /// back in by the relaxing loop of ReplacePTROnType, and they are favoured for random
    /// destroy-goal cells.
    /// </summary>
    private bool[] normalizeRandomExlude;
    private int width;
    internal int height;
    /// <summary>
    /// Reused force vector for BlastFlow; its z stays 0.
    /// </summary>
    private Vector3 blastForce;
    /// <summary>
    /// Per column, the number of consecutive dot-allowing cells directly below that column's drop
    /// point, rebuilt by RefreshDropSpace.
    /// </summary>
    private int[] DropSpace;
    /// <summary>
    /// Per column with a drop point, the sum of DropSpace over the columns to its left. This lets a
    /// flat index across all drop runs be turned back into a row.
    /// </summary>
    private int[] DropSpaceSumBefore;
    /// <summary>
    /// Dots still allowed to appear in this level. Each normal dot created from the cache spends
    /// one, and zero stops both DropDot and initial placement.
    /// </summary>
    internal int DotsCount;
    /// <summary>
    /// Scratch cell shared by all instances, reused by DropDot and ManualUpdate.
    /// </summary>
    private static VectorI dropCell;

    [NonSerialized]
    internal bool wasAwake = false;

    internal DifficultStruct currentDifficult;
    /// <summary>
    /// False until GenerateGrid has completed once for the level. It gates rotation easing in
    /// Update, goal-cell setup in GenerateGrid and the keeping of tracked objects in DestroyGrid.
    /// </summary>
    private bool WasMapRead = false;
    /// <summary>
    /// Player rotation from the session, in quarter turns, and the matching z rotation.
    /// </summary>
    internal int PlayerRotation;
    internal Quaternion PlayerRotationQuaternion;

    /// <summary>
    /// Number of stacked screens in cacheGrid: the visible one plus one queue screen above it.
    /// </summary>
    private int preCacheScreens = 2;
    /// <summary>
    /// Buffer used by FillEmptyCacheGrid to hold queued types while the queue screen is
    /// regenerated.
    /// </summary>
    private int[,] savedCacheScreen;
    /// <summary>
    /// Divisor applied to each new normal dot's scale in CreateDot.
    /// </summary>
    internal float DotScaleDivider;
    private bool GoalHaveTransfer;
    private bool GoalHaveDestroy;
    /// <summary>
    /// On-screen dot count per type code below 100, kept by ASSIGN_GRID and sized to the global
    /// DotInfo list.
    /// </summary>
    private int[] CurrentTypeOnScreen;
    /// <summary>
    /// Local IDs of the rare types flagged in normalizeRandomExlude, computed in GenerateGrid.
    /// </summary>
    internal int[] exclIndexes;
    /// <summary>
    /// Scratch arrays for ReplacePTROnType. The first holds types barred by low remaining budget,
    /// the second types already used by neighbouring lines.
    /// </summary>
    private int[] excludeArray = new int[0];
    private int[] excludeSecond = new int[0];
    /// <summary>
    /// Copies of the difficulty's minimum line length and starting line count, taken in CacheLevel.
    /// </summary>
    private int LINE_LENGTH;
    private int LINE_COUNT;
    /// <summary>
    /// Shared scratch cell that the coordinate iterators fill before yielding. VectorI is a struct
    /// (it is used as VectorI?), so each yield hands out a copy.
    /// </summary>
    private static VectorI allowedCoord = new VectorI();

    /// <summary>
    /// Cell source and bounds test for the screen being generated, chosen by GenerateScreenGrid:
    /// the drop runs for the visible screen, or the whole band for a queue screen.
    /// </summary>
    private IEnumerable<VectorI> AllowCoordinates;
    private Func<int, VectorI, bool> ValidCoordiante;

    private static VectorI firstStep = new VectorI();
    /// <summary>
    /// Direction group currently followed by the recursive searches. It is set at the first level
    /// of each search and inherited by deeper calls, so one path keeps to one group.
    /// </summary>
    private VectorI[] _tempDirs = default(VectorI[]);
    private VectorI tvi = new VectorI();

    /// <summary>
    /// Flat start indices already drawn in GenerateCacheLines, so no start is drawn twice and the
    /// search ends once all are used.
    /// </summary>
    private SortedList<int, int> ControlIntList = new SortedList<int, int>();
    /// <summary>
    /// Cells reached by line searches; CheckLife also reuses it to collect a connected same-type
    /// area.
    /// </summary>
    private SortedList<VectorI, int> ControlTempList = new SortedList<VectorI, int>();
    /// <summary>
    /// Holds the cells on the current search path (tempList) and the longest path or group found so
    /// far (maxList). Shared by the generators and by CheckLife.
    /// </summary>
    private SortedList<VectorI, int> tempList = new SortedList<VectorI, int>();
    private List<VectorI> maxList = new List<VectorI>();
    private VectorI lineStart = VectorI.zero;
    /// <summary>
    /// Static generation scratch shared by all instances. NearLines maps a line ID to the IDs of
    /// lines touching it along its direction group, PTRTypes maps a line ID to its chosen type (-1
    /// until chosen), and PTRCoords maps a line ID to its cells.
    /// </summary>
    private static Dictionary<int, List<int>> NearLines = new Dictionary<int, List<int>>();
    private static Dictionary<int, int> PTRTypes = new Dictionary<int, int>();
    private static Dictionary<int, List<VectorI>> PTRCoords = new Dictionary<int, List<VectorI>>();
    /// <summary>
    /// CheckLife sets both flags when no line can be formed. It clears NoLifeCache when a line is
    /// found but never clears NoLife, which CacheLevel resets.
    /// </summary>
    internal bool NoLifeCache;
    internal bool NoLife;

    /// <summary>
    /// Drop points for each of the four rotations, mapping a column to the row value at which new
    /// dots enter; the landing cell is that row minus one. Built in CacheLevel, where
    /// Dictionary.Add throws if two generator cells map to one column of a rotation.
    /// </summary>
    private readonly Dictionary<int, int>[] DropDotsCoordinates = new Dictionary<int, int>[]
    {
        new Dictionary<int, int>(),
        new Dictionary<int, int>(),
        new Dictionary<int, int>(),
        new Dictionary<int, int>()
    };

    /// <summary>
    /// Pool of inactive connection lines, handed out by GetLine and returned by PutLine.
    /// </summary>
    private Stack<ConnectionLine> connectLine = new Stack<ConnectionLine>();
    /// <summary>
    /// Tracked special objects, keyed by the ID SetForeverID returns, each with its creation cell
    /// and spawn offset. DestroyGrid uses them to put the objects back on restart. Add throws if an
    /// ID repeats.
    /// </summary>
    internal SortedDictionary<ulong, VectorI[]> ForeverIDs = new SortedDictionary<ulong, VectorI[]>();

    /// <summary>
    /// GameTime of the last accepted rotation. Both rotate methods refuse calls within 0.3 of it,
    /// and Save stores it.
    /// </summary>
    private float lastRotateTime = 0;

    internal void SetCache(int x, int y, int val)
    {
        cacheGrid[x, y] = val;
    }

    /// <summary>
    /// Share of the total weight for a local type, as set in CacheLevel.
    /// </summary>
    internal float GetNormRandomize(int CompareID)
    {
        return normalizeRandom[CompareID];
    }

    /// <summary>
    /// Prefab for a local type, in the skin chosen by the session's current player.
    /// </summary>
    internal Dot GetDotPrefab(int localID)
    {
        return currentDotInfo[localID].Prefab[currentSession.PlayersDotSkin[currentSession.currentPlayerIndex]].Prefab;
    }

    internal override GameType GetGameType => GameType.DotsBox;

    /// <summary>
    /// Read live from the map's difficulty, unlike LINE_LENGTH, which is copied in CacheLevel.
    /// </summary>
    internal int MIN_LINE_LENGTH => map.MapParamsStruct.CurrentDifficult.MinLenghtLine;
    internal MoveDirections LINE_DIR => map.MapParamsStruct.CurrentDifficult.MoveDirectionsTarget;

    internal bool NoDots { get; set; }

    internal int CACHE(VectorI vi)
    {
        return cacheGrid[vi.x, vi.y];
    }

    internal int CACHE(int x, int y)
    {
        return cacheGrid[x, y];
    }

    /// <summary>
    /// Force code of a cell in the current view. -1 and codes above 3 pass through unchanged; codes
    /// 0-3 are turned by MapRotation. Example: a stored 1 with MapRotation 3 gives (3 + 1) % 4 = 0.
    /// </summary>
    internal int CellForces(int x, int y)
    {
        if (map.Cells[x, y].Forces == -1)
        {
            return -1;
        }

        if (map.Cells[x, y].Forces > 3)
        {
            return map.Cells[x, y].Forces;
        }

        return (map.MapRotation + map.Cells[x, y].Forces) % 4;
    }

    internal Dot GRID(VectorI vi)
    {
        return grid[vi.x, vi.y];
    }

    internal Dot GRID(int x, int y)
    {
        return grid[x, y];
    }

    /// <summary>
    /// Single point for placing or clearing a board cell, keeping grid, the dot's own x and y,
    /// cacheGrid and the per-type counts together. A non-null dot overwrites the cell without
    /// lowering the count of any dot already there.
    /// </summary>
    internal void ASSIGN_GRID(int x, int y, Dot dot)
    {
        if (dot != null)
        {
            grid[x, y] = dot;
            dot.x = x;
            dot.y = y;
            cacheGrid[x, y] = dot.CompareID;
            if (dot.CompareID < 100)
            {
                CurrentTypeOnScreen[dot.CompareID]++;
            }
        }
        else
        {
            // Only a real dot of a normal type was counted, so the count is lowered only in that
            // case.
            if ((cacheGrid[x, y] < 100) && (cacheGrid[x, y] > -1) && (grid[x, y] != null))
            {
                CurrentTypeOnScreen[grid[x, y].CompareID]--;
            }
            grid[x, y] = null;
            cacheGrid[x, y] = -1;
        }
    }

    /// <summary>
    /// Total of normal-type dots on the board, summed again on each read.
    /// </summary>
    internal int LazyDysplayDots => CurrentTypeOnScreen.Sum();

    /// <summary>
    /// Spawns one dot at the landing cell of column x's drop point for the current rotation, taking
    /// its type from the column queue. Column x must have a drop point, or the dictionary lookup
    /// throws. Returns false when DotsCount is zero or when the landing cell is off the board,
    /// blocked or taken.
    /// </summary>
    internal bool DropDot(int x)
    {
        if (DotsCount == 0)
        {
            return false;
        }

        var y = DropDotsCoordinates[map.MapRotation][x] - 1;
        dropCell.Set(x, y);
        if (!ValidCoordiante_AllGrid(0, dropCell) || !map.Cells[x, y].AllowDots || grid[x, y] != null)
        {
            return false;
        }

        DotsCount--;
        // The type must be in cacheGrid before CreateDot, which reads it from there.
        cacheGrid[x, y] = GetCacheLine(x);
        CreateDot(x, y, VectorI.up);
        // Starts the new dot's fall from the drop point.
        grid[x, y].UpdateDrop();
        return true;
    }

    /// <summary>
    /// Reads a queued type for column x without taking it; depth 0 is the next dot and depth 1 the
    /// one after.
    /// </summary>
    internal int PeekCacheLine_Deepth(int x, int depth)
    {
        return cacheLine[x, depth];
    }

    /// <summary>
    /// Takes the next queued type of column x. It returns the value staged in cacheLine[x, 0],
    /// stages the bottom two queue rows into cacheLine, and shifts the column's queue down one row.
    /// </summary>
    private int GetCacheLine(int x)
    {
        // An empty second queue row means the queue has run low, so the queue screen is topped up
        // first.
        if (cacheGrid[x, height + 1] == -1)
        {
            FillEmptyCacheGrid();
        }

        var t = cacheLine[x, 0];
        cacheLine[x, 0] = cacheGrid[x, height];
        cacheLine[x, 1] = cacheGrid[x, height + 1];
        // Shifts rows height+1 to 2*height-1 down by one. For example, with height 8, rows 9-15
        // move to 8-14 and row 15 becomes -1.
        for (var i = height; i < height * 2 - 1; i++)
        {
            cacheGrid[x, i] = cacheGrid[x, i + 1];
        }

        cacheGrid[x, height * 2 - 1] = -1;
        // Lets the world generator redraw its preview of upcoming dots.
        worldGenerator.UpdateDropLine();
        return t;
    }

    /// <summary>
    /// The layout is [lastRotateTime, dots, anchor z angle]. dots is a flat list of four entries
    /// per dot: type, x, y and the dot's own save data. Load reads the same order.
    /// </summary>
    public override List<object> Save()
    {
        var list = new List<object>();
        list.Add(lastRotateTime);
        var dots = new List<object>();
        for (var i = 0; i < height; i++)
        {
            for (var j = 0; j < width; j++)
            {
                if (grid[j, i] == null)
                {
                    continue;
                }

                // Normal types are saved by name, because local IDs depend on the level's type
                // list; codes above 99 are saved as numbers.
                dots.Add(grid[j, i].CompareID > 99 ? (object) grid[j, i].CompareID : currentDotInfo[grid[j, i].CompareID].Name);
                dots.Add(j);
                dots.Add(i);
                dots.Add(grid[j, i].Save());
            }
        }

        list.Add(dots);
        list.Add(RotationAnchor.transform.localRotation.eulerAngles.z);
        return list;
    }

    /// <summary>
    /// Expects Save's layout. Each dot's code is written to cacheGrid before CreateDot, which
    /// builds the dot with a zero offset and extensions disabled; the dot's state is then restored.
    /// </summary>
    public override void Load(List<object> loadLine)
    {
        var index = 0;
        lastRotateTime = (float) loadLine[index++];
        var dots = (List<object>) loadLine[index++];
        for (var i = 0; i < dots.Count; i += 4)
        {
            var typeName = dots[i] as string;
            var x = (int) dots[i + 1];
            var y = (int) dots[i + 2];
            var dotLine = (List<object>) dots[i + 3];
            cacheGrid[x, y] = typeName == null ? (int) dots[i] : currentDotInfoToLocal[typeName];
            CreateDot(x, y, VectorI.zero, true);
            grid[x, y].Load(dotLine);
        }

        // Restores only the anchor's z angle and keeps its other angles.
        var localEulerAngles = RotationAnchor.transform.localRotation.eulerAngles;
        localEulerAngles.z = (float) loadLine[index++];
        RotationAnchor.transform.localRotation = Quaternion.Euler(localEulerAngles);
    }

    public override void Refresh()
    {
        for (var i = 0; i < height; i++)
        {
            for (var j = 0; j < width; j++)
            {
                if (grid[j, i] == null)
                {
                    continue;
                }

                grid[j, i].Refresh();
            }
        }
    }

    /// <summary>
    /// AwakeManual is called here only when MainManager reports that it is initialised.
    /// </summary>
    internal void Awake()
    {
        base.Awake();
        if (MainManager.wasInit)
        {
            AwakeManual();
        }
    }

    internal void AwakeManual()
    {
        if (wasAwake == true)
        {
            return;
        }

        wasAwake = true;
        base.AwakeManual();
    }

    /// <summary>
    /// Starts hidden; CacheLevel activates the object when a level is prepared.
    /// </summary>
    internal override void Initialize()
    {
        gameObject.SetActive(false);
        GameEvents.OnUIUpdate += OnUIUpdate;
        GameEvents.OnGRIDBlockCellsChange += OnGridBlockCellsChange;
    }

    /// <summary>
    /// Blocked cells change the drop runs, so DropSpace is recomputed.
    /// </summary>
    private void OnGridBlockCellsChange(object sender, EventArgs eventArgs)
    {
        RefreshDropSpace();
    }

    /// <summary>
    /// Prepares the per-level data that CreateLevel and generation use: session values, the local
    /// type table, normalized chances, direction groups for the move mode, and drop points for all
    /// four rotations. An empty type list closes the level and returns before the tables from the
    /// chance normalization onward are built.
    /// </summary>
    internal override void CacheLevel(object sender, SessionData sessData)
    {
        GameEvents.OnLocalGameEnd += OnLocalGameEnd;
        DotScaleDivider = sessData.DotsScaleDivider;
        PlayerRotation = sessData.GePlayerRotation;
        // One quarter turn per rotation step; for example, 2 gives 180 degrees about z.
        PlayerRotationQuaternion = Quaternion.Euler(0, 0, PlayerRotation * 90);
        m_Win = false;
        WasMapRead = false;
        currentSession = sessData;
        RotationAnchor.transform.localRotation = Quaternion.identity;
        DotsCount = currentSession.DotsCount;
        NoLife = false;
        gameObject.SetActive(true);
        map = sessData.map;
        currentDifficult = sessData.map.MapParamsStruct.CurrentDifficult;
        var dotTypesList = currentDifficult.DotTypesList;
        currentDotInfo.Clear();
        currentDotInfoToLocal.Clear();
        var localID = 0;
        // Local IDs follow the global DotInfo order, not the order of the difficulty's list.
        foreach (var dotInfoStruct in StaticField<GameManager>.get.DotInfo)
        {
            if (dotTypesList.Contains(dotInfoStruct.Name))
            {
                currentDotInfo.Add(localID, dotInfoStruct);
                currentDotInfoToLocal.Add(dotInfoStruct.Name, localID);
                localID++;
            }
        }

        // Chances are indexed by local ID below, so they are expected to match the type list in
        // length and order; a length mismatch is only logged.
        currentRandomChance = currentDifficult.DotChance.ToArray();
        if (currentRandomChance.Length != dotTypesList.Count)
        {
            Debug.LogError("Error equals dotinfo and dotrandom seqence");
        }

        if (dotTypesList.Count == 0)
        {
            StaticField<SessionManager>.get.EscapeCloseLevels();
            return;
        }

        normalizeRandom = new float[currentDotInfo.Count];
        normalizeRandomExlude = new bool[currentDotInfo.Count];
        // Example: weights 10, 10, 10 and 2 sum to 32, giving shares of 0.3125 three times and
        // 0.0625. An even share is 0.25 and half of it is 0.125, so only the last type is flagged
        // rare.
        var chanceSum = currentRandomChance.Sum();
        for (var j = 0; j < normalizeRandom.Length; j++)
        {
            normalizeRandom[j] = currentRandomChance[j] / chanceSum;
            normalizeRandomExlude[j] = normalizeRandom[j] < 1f / normalizeRandom.Length / 2f;
        }

        width = sessData.map.CellsWidth;
        height = sessData.map.CellsHeight;
        DropSpace = new int[width];
        DropSpaceSumBefore = new int[width];
        // Each move mode maps to direction groups. A path found in generation or in CheckLife
        // keeps to one group, so a single group holding every direction lets lines bend, while
        // several groups keep a line on one axis or diagonal.
        VectorI[][] dirGroups = null;
        switch (currentDifficult.MoveDirectionsTarget)
        {
            case MoveDirections.M8_HVDzigzag:
                dirGroups = _Dirs_HVDZigZag;
                break;
            case MoveDirections.M4_HVzigzag:
                dirGroups = _Dirs_HVZigZag;
                break;
            case MoveDirections.M4_Dzigzag:
                dirGroups = _Dirs_DZigZag;
                break;
            case MoveDirections.M8_HVD:
                dirGroups = _Dirs_HVD;
                break;
            case MoveDirections.M4_HV:
                dirGroups = _Dirs_HV;
                break;
            case MoveDirections.M4_D:
                dirGroups = _Dirs_D;
                break;
            case MoveDirections.M2_V:
                dirGroups = _Dirs_V;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // VectorI's static direction tables are rebuilt for this level's mode and are shared by
        // every user of VectorI.
        VectorI.Dirs = new Dictionary<VectorI, VectorI[]>();
        VectorI.DirsKeys = new List<VectorI[]>();
        VectorI.SeparateDirsKeys = new VectorI[0];
        VectorI.DirsNegativeOnlyKeys = new List<VectorI[]>();
        for (var i = 0; i < dirGroups.Length; i++)
        {
            VectorI.DirsKeys.Add(dirGroups[i]);
            // Keeps only offsets to neighbours already passed in CheckLife's scan, which goes rows
            // ascending and x ascending within each row, so the labelling only looks backwards.
            VectorI.DirsNegativeOnlyKeys.Add(dirGroups[i].Where(v => (v.x <= 0 && v.y <= 0) || (v.x == 1 && v.y == -1))
                .ToArray());
            for (var k = 0; k < dirGroups[i].Length; k++)
            {
                // Dictionary.Add requires each direction to appear in only one group.
                VectorI.Dirs.Add(dirGroups[i][k], dirGroups[i]);
                if (!VectorI.SeparateDirsKeys.Contains(dirGroups[i][k]))
                {
                    // SeparateDirsKeys collects each distinct direction once across all groups.
                    ArrayUtility.Add(ref VectorI.SeparateDirsKeys, dirGroups[i][k]);
                }
            }
        }

        LINE_COUNT = currentDifficult.MinLinesCountOnStart;
        LINE_LENGTH = currentDifficult.MinLenghtLine;
        // Drop points are filtered by the map's first goal.
        var goalType = map.MapParamsStruct.goal[0];
        for (var l = 0; l < 4; l++)
        {
            DropDotsCoordinates[l].Clear();
        }

        // For every generator cell, its drop point is recorded in the coordinate frame of each
        // rotation, with the rotated column as key and the rotated row as value.
        for (var m = 0; m < height; m++)
        {
            for (var n = 0; n < width; n++)
            {
                if (!sessData.map.Cells[n, m].Generate(goalType))
                {
                    continue;
                }

                if (sessData.map.Cells[n, m].Generate(0, goalType))
                {
                    DropDotsCoordinates[0].Add(n, m);
                }

                if (sessData.map.Cells[n, m].Generate(1, goalType))
                {
                    DropDotsCoordinates[3].Add(height - 1 - m, n);
                }

                if (sessData.map.Cells[n, m].Generate(2, goalType))
                {
                    DropDotsCoordinates[2].Add(height - 1 - n, width - 1 - m);
                }

                if (sessData.map.Cells[n, m].Generate(3, goalType))
                {
                    DropDotsCoordinates[1].Add(m, width - 1 - n);
                }
            }
        }

        foreach (var gameExtension_Abstract in Extensions)
        {
            gameExtension_Abstract.LevelCacheCompleted(this);
        }
    }

    /// <summary>
    /// When a local game ends, the anchor snaps to the final rotation instead of easing there in
    /// Update.
    /// </summary>
    private void OnLocalGameEnd(object sender, EventArgs eventArgs)
    {
        if (map != null)
        {
            RotationAnchor.transform.localRotation = Quaternion.Euler(0, 0, -map.MapRotation * 90);
        }
    }

    /// <summary>
    /// Needs CacheLevel first. Builds the world, fills the board from a snapshot or by generation,
    /// pre-fills the line pool with 20 lines, and announces the level.
    /// </summary>
    internal override void CreateLevel(object sender)
    {
        worldGenerator.GenerateWorld(map, true, null, currentSession);
        InitDots();
        GenerateGrid(currentSession.SnapShot, currentSession.precacheGrid);
        for (var i = 0; i < 20; i++)
        {
            CreateLine();
        }

        EXTENSION_PARENT.gameObject.SetActive(true);
        GameEvents.OnLevelCreated(this, EventTargetGame.Args(this, currentSession.allowLost));
    }

    private void CreateLine()
    {
        var component = ScriptExtensions.GamePoolInstantiate(ConnectLine, this).GetComponent<ConnectionLine>();
        component.transform.SetParent(DotRoot.transform, false);
        component.gameObject.SetActive(false);
        connectLine.Push(component);
    }

    /// <summary>
    /// Only lines sitting in the pool are destroyed; lines handed out by GetLine are not tracked
    /// here.
    /// </summary>
    private void ClearLine()
    {
        foreach (var connectionLine in connectLine)
        {
            Destroy(connectionLine.gameObject);
        }

        connectLine.Clear();
    }

    /// <summary>
    /// Grows the pool by one when it is empty, so a line is always returned, and returned active.
    /// </summary>
    internal ConnectionLine GetLine()
    {
        if (connectLine.Count == 0)
        {
            CreateLine();
        }

        var connectionLine = connectLine.Pop();
        connectionLine.gameObject.SetActive(true);
        return connectionLine;
    }

    internal void PutLine(ConnectionLine line)
    {
        line.gameObject.SetActive(false);
        connectLine.Push(line);
    }

    /// <summary>
    /// Tears down the level: pooled lines, the world, the touch zone and every tracked entity. The
    /// !obj test uses Unity's null check to skip objects already destroyed.
    /// </summary>
    internal override void CloseLevel()
    {
        ClearLine();
        EXTENSION_PARENT.gameObject.SetActive(false);
        m_Win = false;
        WasMapRead = false;
        LOST = false;
        worldGenerator.DestructWorld();
        gameTouchZone.OnCloseLevel();
        RotationAnchor.transform.localRotation = Quaternion.identity;
        // Keys are copied first so the dictionary is not enumerated while its objects are
        // destroyed.
        foreach (var obj in m_otherDic.Keys.ToList())
        {
            if (!obj)
            {
                continue;
            }

            Destroy(obj);
        }

        m_otherDic.Clear();
        foreach (var entity in m_enityDic.Keys.ToArray())
        {
            if (entity == null)
            {
                continue;
            }

            Destroy(entity.gameObject);
        }

        m_enityDic.Clear();
    }

    /// <summary>
    /// Per-frame step: refills each drop point whose landing cell is empty, then tests for a
    /// possible move and updates the UI.
    /// </summary>
    internal override void ManualUpdate()
    {
        foreach (var drop in DropDotsCoordinates[map.MapRotation])
        {
            dropCell.Set(drop.Key, drop.Value - 1);
            if (!ValidCoordiante_AllGrid(0, dropCell) || cacheGrid[dropCell.x, dropCell.y] != -1)
            {
                continue;
            }

            // DropDot stops once the landing cell is taken, DotsCount reaches zero, or the cell is
            // invalid.
            while (DropDot(drop.Key))
            {
            }
        }

        CheckLife();
        uimanager.ManualUpdate();
    }

    /// <summary>
    /// Eases the anchor toward -90 degrees per MapRotation step at up to 300 degrees per second,
    /// using unscaled time after a loss. Does nothing before the map has been read.
    /// </summary>
    private void Update()
    {
        if (map == null || WasMapRead == false)
        {
            return;
        }

        RotationAnchor.transform.localRotation = Quaternion.RotateTowards(
            RotationAnchor.transform.localRotation,
            Quaternion.Euler(0, 0, -map.MapRotation * 90),
            (LOST ? Time.unscaledDeltaTime : GameDeltaTime) * 300f);
    }

    /// <summary>
    /// Turns the board a quarter: old cell (j, i) moves to (i, width - 1 - j) for both dots and map
    /// cells. Example on 3x3: (0,0) goes to (0,2) and (2,0) to (0,0). The mapping uses width and
    /// height unchanged, so the board is expected to be square. Returns false when called within
    /// 0.3 of the last rotation.
    /// </summary>
    internal bool RotateRight()
    {
        if (Math.Abs(lastRotateTime - GameTime) < 0.3f)
        {
            return false;
        }

        map.MapRotation = (map.MapRotation + 1) % 4;
        lastRotateTime = GameTime;
        var oldGrid = grid;
        var oldCells = map.Cells;
        grid = new Dot[map.CellsWidth, map.CellsHeight];
        map.Cells = new MapCell[map.CellsWidth, map.CellsHeight];
        // Counts start from zero and are rebuilt by ASSIGN_GRID as every dot is placed in the new
        // grid.
        CurrentTypeOnScreen = new int[StaticField<GameManager>.get.DotInfo.Length];
        for (var i = 0; i < height; i++)
        {
            for (var j = 0; j < width; j++)
            {
                ASSIGN_GRID(i, width - j - 1, oldGrid[j, i]);
                // When the anchor is not parented to the environment, dots move in local space:
                // each gets a new target position and a push of 0.15 toward it.
                if (!worldGenerator.AnchorParentedToEnviroment && oldGrid[j, i] != null)
                {
                    oldGrid[j, i]._TargetLocapPosition = GetGridLocalPos(i, width - j - 1);
                    oldGrid[j, i].IsAnimating = true;
                    oldGrid[j, i].VelocityAdd(
                        MathFix.Normalize_FIX(oldGrid[j, i]._TargetLocapPosition - oldGrid[j, i].localPosition) * 0.15f);
                }

                map.Cells[i, width - j - 1] = oldCells[j, i];
            }
        }

        // Listeners learn the new cell layout first; then every dot re-checks its fall under the
        // new rotation.
        GameEvents.OnGRIDBlockCellsChange(this, null);
        GameEvents.OnGridRotate(this, null);
        for (var k = 0; k < height; k++)
        {
            for (var l = 0; l < width; l++)
            {
                if (GRID(l, k) != null)
                {
                    GRID(l, k).UpdateDrop();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Inverse of RotateRight: old cell (j, i) moves to (height - 1 - i, j). MapRotation steps back
    /// by one, and adding 3 keeps it within 0..3. Example on 3x3: (0,0) goes to (2,0).
    /// </summary>
    internal bool RotateLeft()
    {
        if (Math.Abs(lastRotateTime - GameTime) < 0.3f)
        {
            return false;
        }

        map.MapRotation = (map.MapRotation + 3) % 4;
        lastRotateTime = GameTime;
        var oldGrid = grid;
        var oldCells = map.Cells;
        grid = new Dot[map.CellsWidth, map.CellsHeight];
        map.Cells = new MapCell[map.CellsWidth, map.CellsHeight];
        CurrentTypeOnScreen = new int[StaticField<GameManager>.get.DotInfo.Length];
        for (var i = 0; i < height; i++)
        {
            for (var j = 0; j < width; j++)
            {
                ASSIGN_GRID(height - i - 1, j, oldGrid[j, i]);
                if (!worldGenerator.AnchorParentedToEnviroment && oldGrid[j, i] != null)
                {
                    oldGrid[j, i]._TargetLocapPosition = GetGridLocalPos(height - i - 1, j);
                    oldGrid[j, i].IsAnimating = true;
                    oldGrid[j, i].VelocityAdd(
                        MathFix.Normalize_FIX(oldGrid[j, i]._TargetLocapPosition - oldGrid[j, i].localPosition) * 0.15f);
                }

                map.Cells[height - i - 1, j] = oldCells[j, i];
            }
        }

        GameEvents.OnGRIDBlockCellsChange(this, null);
        GameEvents.OnGridRotate(this, null);
        for (var k = 0; k < height; k++)
        {
            for (var l = 0; l < width; l++)
            {
                if (GRID(l, k) != null)
                {
                    GRID(l, k).UpdateDrop();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Removes the dot at coord plus each offset in dirs when the cell allows dots and the dot
    /// reacts to bombs and is not marked IsFar, then pushes nearby dots away. The event carries 1
    /// if any removed dot had an extension, else 0. The centre cell is removed only if dirs holds a
    /// zero offset.
    /// </summary>
    internal void UseBomb(VectorI coord, ref VectorI[] dirs)
    {
        if (!worldGenerator.AnchorParentedToEnviroment)
        {
            int x;
            int y;
            // The effect position is converted with __DirtyWorldToLocal for the current rotation
            // when the anchor is not parented to the environment.
            worldGenerator.__DirtyWorldToLocal(coord.x, coord.y, out x, out y, map.MapRotation);
            uimanager.PlayParticInCell(GoalParts.Bomb, new VectorI(x, y));
        }
        else
        {
            uimanager.PlayParticInCell(GoalParts.Bomb, coord);
        }

        var hitExtension = 0;
        for (var i = 0; i < dirs.Length; i++)
        {
            tvi = coord + dirs[i];
            if (!ValidCoordiante_AllowDots(0, tvi))
            {
                continue;
            }

            if (grid[tvi.x, tvi.y] == null || !grid[tvi.x, tvi.y].BombEffect || grid[tvi.x, tvi.y].IsFar)
            {
                continue;
            }

            if (grid[tvi.x, tvi.y].Extension != null)
            {
                hitExtension = 1;
            }
            uimanager.PlayDestrouPartics(this, grid[tvi.x, tvi.y].transform.position - MyVector3.forward);

            grid[tvi.x, tvi.y].DestroyEntity();
            // Clearing through ASSIGN_GRID keeps the per-type counts right.
            ASSIGN_GRID(tvi.x, tvi.y, null);
        }

        // Uses a strength of 5 instead of BlastFlow's default of 2.
        BlastFlow(GetGridLocalPos(coord.x, coord.y), 5f);
        GameEvents.OnBombLine_USE(this, EventInt.Args(hitExtension));
    }

    private void OnUIUpdate(object sender, EventArgs eventArgs)
    {
    }

    internal Vector3 GetGridLocalPos(int x, int y, float ZoffsetPercent)
    {
        return worldGenerator.GetGridLocalPos(x, y, ZoffsetPercent);
    }

    internal Vector3 GetGridLocalPos(int x, int y)
    {
        return worldGenerator.GetGridLocalPos(x, y);
    }

    /// <summary>
    /// Local position of column x's drop point in the current rotation. A missing column is logged,
    /// and the lookup then throws.
    /// </summary>
    private Vector2 GetRespawnLocalPos(int x)
    {
        if (!DropDotsCoordinates[map.MapRotation].ContainsKey(x))
        {
            Debug.LogError("Cannot respawn in " + x);
        }

        return worldGenerator.GetGridLocalPos(x, DropDotsCoordinates[map.MapRotation][x]);
    }

    /// <summary>
    /// Tops up the queue screen. Queued normal types are set aside and cleared,
    /// GenerateScreenGrid(1) refills every empty queue cell, and the set-aside types are written
    /// back over the new ones, so only consumed cells receive fresh types. Special codes of 100 and
    /// above stay in place during generation.
    /// </summary>
    private void FillEmptyCacheGrid()
    {
        if (savedCacheScreen == null || savedCacheScreen.Length != cacheGrid.Length)
        {
            // The buffer covers one screen, width by height.
            savedCacheScreen = new int[width, height];
        }

        for (var i = height; i < height * 2; i++)
        {
            for (var j = 0; j < width; j++)
            {
                if (cacheGrid[j, i] < 100)
                {
                    savedCacheScreen[j, i - height] = cacheGrid[j, i];
                    cacheGrid[j, i] = -1;
                }
                else
                {
                    savedCacheScreen[j, i - height] = -1;
                }
            }
        }

        GenerateScreenGrid(1);
        for (var k = height; k < height * 2; k++)
        {
            for (var l = 0; l < width; l++)
            {
                if (savedCacheScreen[l, k - height] != -1)
                {
                    cacheGrid[l, k] = savedCacheScreen[l, k - height];
                }
            }
        }
    }

    private void InitDots()
    {
    }

    /// <summary>
    /// Overload that passes no offset; the bool becomes DisableExtension.
    /// </summary>
    internal Dot CreateDot(int x, int y, bool temp) { return CreateDot(x, y, null, temp); }

    /// <summary>
    /// Builds the dot for the code in cacheGrid[x, y] and registers it in that cell. Codes above 99
    /// make a tracked special object and need a non-null offset, because offset.Value is stored in
    /// ForeverIDs. Codes below 100 use the level's dot prefab in the player's skin.
    /// </summary>
    internal Dot CreateDot(int x, int y, VectorI? offset = null, bool DisableExtension = false)
    {
        NoDots = false;
        Dot dot;
        if (cacheGrid[x, y] > 99)
        {
            if (cacheGrid[x, y] == 101)
            {
                var dot_Transfer = ScriptExtensions.GamePoolInstantiate(
                        StaticField<GameManager>.get.dot_transferPrefab.gameObject, this)
                    .GetComponent<Dot_Transfer>();
                dot_Transfer.transform.rotation = StaticField<GameManager>.get.dot_transferPrefab.transform.rotation;
                dot_Transfer.CompareID = cacheGrid[x, y];
                // Tracked so that DestroyGrid can return the object to this cell with this offset
                // on restart.
                ForeverIDs.Add(dot_Transfer.SetForeverID(), new[] {new VectorI(x, y), offset.Value});
                dot = dot_Transfer;
            }
            else if (DYNAMIC.GenerateDot(cacheGrid[x, y]) != null)
            {
                var dot2 = ScriptExtensions.GamePoolInstantiate(DYNAMIC.GenerateDot(cacheGrid[x, y]).gameObject, this)
                    .GetComponent<Dot>();
                dot2.EnableRotation = false;
                dot2.transform.rotation = Quaternion.identity;
                dot = dot2;
                dot.CompareID = cacheGrid[x, y];
                ForeverIDs.Add(dot.SetForeverID(), new[] {new VectorI(x, y), offset.Value});
            }
            else
            {
                var dot_GoalDestruct = ScriptExtensions
                    .GamePoolInstantiate(StaticField<GameManager>.get.dot_destructPredab.gameObject, this)
                    .GetComponent<Dot_GoalDestruct>();
                dot_GoalDestruct.transform.rotation =
                    StaticField<GameManager>.get.dot_destructPredab.transform.rotation;
                // Decodes a destroy-goal code: 1207 gives count 7 and type (1207 - 1000) / 100 =
                // 2, and the cell's code is replaced by the plain type.
                var count = cacheGrid[x, y] % 100;
                dot = dot_GoalDestruct;
                dot_GoalDestruct.SetCount(new intCS(count));
                Dot dot3 = dot;
                int compareID;
                cacheGrid[x, y] = compareID = (cacheGrid[x, y] - 1000) / 100;
                dot3.CompareID = compareID;
                ForeverIDs.Add(dot.SetForeverID(), new[] {new VectorI(x, y), offset.Value});
            }
        }
        else
        {
            // A code beyond the level's types is replaced by local type 1.
            if (cacheGrid[x, y] >= currentDotInfo.Count)
            {
                cacheGrid[x, y] = 1;
            }

            var dotInfoStructPrefab = currentDotInfo[cacheGrid[x, y]].Prefab[
                currentSession.PlayersDotSkin[currentSession.currentPlayerIndex]];
            var asDot = dotInfoStructPrefab.Prefab;
            dot = ScriptExtensions.GamePoolInstantiate(asDot.gameObject, this).GetComponent<Dot>();
            // Scale is divided by the session's DotScaleDivider; refScale keeps that size, and
            // divScale is 1.1 times smaller.
            dot.transform.localScale =  dot.transform.localScale / DotScaleDivider;
            dot.refScale = dot.transform.localScale;
            dot.divScale = dot.refScale / 1.1f;
            dot.transform.rotation = asDot.transform.rotation;
            dot.CompareID = cacheGrid[x, y];
            dot.SetEffects(dotInfoStructPrefab.EffectsCOM);
            dot.SetAbilities(currentDotInfo[cacheGrid[x, y]].AbilsCOM, ref currentRandomChance);
            GameEvents.OnDotGenerated(null, EventDotFall.Args(dot, DisableExtension));
        }

        RegistrateGridObject(dot, x, y, offset);
        return dot;
    }

    /// <summary>
    /// Places an arbitrary prefab as a grid object. Its CompareID is written to cacheGrid so that
    /// registration copies it back.
    /// </summary>
    internal Dot CreateGridObject(Dot prefab, int x, int y, VectorI? offset = null)
    {
        var dot = ScriptExtensions.GamePoolInstantiate(prefab.gameObject, this).GetComponent<Dot>();
        dot.transform.rotation = prefab.transform.rotation;
        dot.EnableRotation = false;
        cacheGrid[x, y] = prefab.CompareID;
        RegistrateGridObject(dot, x, y, offset);
        return dot;
    }

    /// <summary>
    /// Common registration: parents the dot under DotRoot, marks it animating, and takes its
    /// CompareID from cacheGrid, already decoded by CreateDot. It then sets the cell through
    /// ASSIGN_GRID, positions the dot with the optional offset, and adds it to the touch zone.
    /// </summary>
    private void RegistrateGridObject(Dot newDot, int x, int y, VectorI? offset = null)
    {
        newDot.transform.SetParent(DotRoot.transform, false);
        newDot.IsAnimating = true;
        newDot.CompareID = cacheGrid[x, y];
        newDot.map = map;
        ASSIGN_GRID(x, y, newDot);
        grid[x, y].SetLocalPosition(x, y, offset);
        gameTouchZone.AddDot(newDot);
    }

    /// <summary>
    /// Recomputes DropSpace and DropSpaceSumBefore for the current rotation. For each column with a
    /// drop point, it counts cells downward from row dropY - 1 until it reaches a cell that
    /// disallows dots or whose CellForces is 15 or 2. Example: a drop at row 8 with rows 7-5 open
    /// and row 4 blocked gives 3.
    /// </summary>
    private int[] RefreshDropSpace()
    {
        for (var i = 0; i < DropSpace.Length; i++)
        {
            DropSpace[i] = 0;
        }

        for (var j = 0; j < width; j++)
        {
            if (!DropDotsCoordinates[map.MapRotation].ContainsKey(j))
            {
                continue;
            }

            var dropY = DropDotsCoordinates[map.MapRotation][j];
            // Taken before this column is counted, so it equals the sum over the columns to the
            // left.
            DropSpaceSumBefore[j] = DropSpace.Sum();
            for (var k = dropY - 1; k >= 0; k--)
            {
                if (!map.Cells[j, k].AllowDots || CellForces(j, k) == 15 || CellForces(j, k) == 2)
                {
                    break;
                }

                DropSpace[j]++;
            }
        }

        return DropSpace;
    }

    /// <summary>
    /// Maps a flat index over all drop runs to its column. Example with DropSpace 3, 0, 2 and index
    /// 4: 4 - 3 leaves 1, the empty column leaves 1, and 1 - 2 &lt; 0 picks column 2. Returns -1
    /// when the index is past the total.
    /// </summary>
    private int GetDropSpaceColumn(int spaceValue)
    {
        for (var i = 0; i < DropSpace.Length; i++)
        {
            if (spaceValue - DropSpace[i] < 0)
            {
                return i;
            }

            spaceValue -= DropSpace[i];
        }

        return -1;
    }

    /// <summary>
    /// Restarts the board. Tracked objects are lifted out and kept once the map has been read.
    /// Other dots are destroyed, normal ones are returned to DotsCount, and their cells' OnRestart
    /// runs. Cells are turned back to rotation 0, screen 0 is regenerated, precacheGrid is laid
    /// over it, kept objects return to their first cells, and new dots spawn.
    /// </summary>
    internal void DestroyGrid()
    {
        if (grid != null)
        {
            var dictionary = new Dictionary<VectorI, Dot>();
            for (var i = 0; i < map.CellsHeight; i++)
            {
                for (var j = 0; j < map.CellsWidth; j++)
                {
                    // !grid[j, i] uses Unity's null check, so destroyed dots are skipped.
                    if (!grid[j, i])
                    {
                        continue;
                    }

                    if (WasMapRead && ForeverIDs.ContainsKey(grid[j, i].ForeverID))
                    {
                        // Keyed by the cell the object was created in, not where it stands now.
                        dictionary.Add(ForeverIDs[grid[j, i].ForeverID][0], grid[j, i]);
                        ASSIGN_GRID(j, i, null);
                    }
                    else
                    {
                        // Normal dots return their cost to DotsCount unless it is -1.
                        if (DotsCount != -1 && grid[j, i].CompareID < 100)
                        {
                            DotsCount++;
                        }

                        grid[j, i].DestroyEntity();
                        if (map.Cells[j, i].OnRestart != null)
                        {
                            map.Cells[j, i].OnRestart();
                        }
                    }
                }
            }

            // Map cells are moved back into the rotation-0 frame through WorldToLocalCoord for the
            // current MapRotation.
            var oldCells = map.Cells;
            map.Cells = new MapCell[map.CellsWidth, map.CellsHeight];
            for (var k = 0; k < map.CellsHeight; k++)
            {
                for (var l = 0; l < map.CellsWidth; l++)
                {
                    int x;
                    int y;
                    worldGenerator.WorldToLocalCoord(l, k, out x, out y, map.MapRotation);
                    map.Cells[x, y] = oldCells[l, k];
                }
            }

            // The rotate event fires only if the board was turned. MapRotation must be reset
            // before regeneration so that drop points are read for rotation 0.
            if (map.MapRotation != 0)
            {
                GameEvents.OnGridRotate(this, null);
            }

            map.MapRotation = 0;
            GameEvents.OnGRIDBlockCellsChange(this, null);
            GenerateScreenGrid(0);
            // Preset types overwrite only cells that allow dots and hold -1 or a normal type,
            // leaving special codes in place.
            if (currentSession.precacheGrid != null)
            {
                for (int m = 0, n = Math.Min(height, currentSession.precacheGrid.GetLength(1)); m < n; m++)
                for (int o = 0, p = Math.Min(width, currentSession.precacheGrid.GetLength(0)); o < p; o++)
                {
                    if ((currentSession.precacheGrid[o, m] != -1) && (map.Cells[o, m].AllowDots) &&
                        (cacheGrid[o, m] < 100))
                    {
                        cacheGrid[o, m] = currentSession.precacheGrid[o, m];
                    }
                }
            }

            for (var q = 0; q < height; q++)
            {
                for (var r = 0; r < width; r++)
                {
                    tvi.Set(r, q);
                    // Kept objects go back to their original cell with their original offset.
                    if (dictionary.ContainsKey(tvi))
                    {
                        var dot = dictionary[tvi];
                        var offset = ForeverIDs[dot.ForeverID][1];
                        dot.ResetValues();
                        ASSIGN_GRID(r, q, dot);
                        grid[r, q].IsAnimating = true;
                        grid[r, q].SetLocalPosition(r, q, offset);
                    }
                    else if (cacheGrid[r, q] != -1)
                    {
                        // Normal dots spend DotsCount; when it is zero the cell keeps its code but
                        // gets no dot.
                        if (cacheGrid[r, q] < 100)
                        {
                            if (DotsCount == 0)
                            {
                                continue;
                            }

                            DotsCount--;
                        }

                        // Spawn offset: a cell outside its column's drop run, or in a column
                        // without a drop point, starts height - 1 - y rows up if normal and in
                        // place if special. A cell inside the run starts at the drop row. Example:
                        // drop row 8, DropSpace 8 and y = 3 give an offset of 5.
                        if (!DropDotsCoordinates[map.MapRotation].ContainsKey(r) ||
                            DropSpace[r] < DropDotsCoordinates[map.MapRotation][r] - q)
                        {
                            if (cacheGrid[r, q] < 100)
                            {
                                tvi.Set(0, height - q - 1);
                                CreateDot(r, q, tvi);
                            }
                            else
                            {
                                tvi.Set(0, 0);
                                CreateDot(r, q, tvi);
                            }
                        }
                        else
                        {
                            var fallHeight = DropDotsCoordinates[map.MapRotation][r] - q;
                            tvi.Set(0, fallHeight);
                            CreateDot(r, q, tvi);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Packs a destroy-goal code: type 2 with count 7 gives 1207. The count must stay below 100, or
    /// decoding reads part of it as the type.
    /// </summary>
    private int EnCodeType(int type, int count)
    {
        return 1000 + (type * 100) + count;
    }

    /// <summary>
    /// Unpacks an EnCodeType value: 1207 sets count to 7 and returns 2.
    /// </summary>
    private int DeCodeType(int val, out int count)
    {
        count = val % 100;
        return (val - 1000) / 100;
    }

    /// <summary>
    /// Builds the board for a new level or a restart. It destroys old dots, allocates all grid
    /// arrays including the static life arrays, and marks goal cells on the first read. It then
    /// either loads a snapshot or generates both screens, spawns dots, and primes each column's
    /// queue.
    /// </summary>
    private void GenerateGrid(SessionManager.SessionLevelSnapShot mSessionLevelSnapShot, int[,] fillStartCache = null)
    {
        if (grid != null)
        {
            for (int i = 0, n = grid.GetLength(0); i < n; i++)
            for (int j = 0, n1 = grid.GetLength(1); j < n1; j++)
            {
                if (grid[i, j] == null)
                {
                    continue;
                }

                grid[i, j].DestroyEntity();
            }
        }

        CurrentTypeOnScreen = new int[StaticField<GameManager>.get.DotInfo.Length];
        // Two stacked screens: rows 0 to height-1 are visible and the rest form the queue.
        cacheGrid = new int[width, height * preCacheScreens];
        grid = new Dot[width, height];
        lifePTR = new int[width, height];
        lifeCounter = new int[width * height];
        lifeCounterAnyPtr = new int[width * height];
        cacheLine = new int[width, 2];
        var goal = map.MapParamsStruct.goal;
        GoalHaveTransfer = goal.Any(g => g == GoalType.Supply);
        GoalHaveDestroy = goal.Any(g => g == GoalType.Destroy);
        NoDots = true;
        // Drop runs must be known before screen 0 is generated, because its lines are placed only
        // inside them.
        RefreshDropSpace();
        // exclIndexes lists the local IDs of the rare types.
        exclIndexes = ArrayUtility.IndexOfAll(normalizeRandomExlude, n => n);
        for (int k = 0; k < height; k++)
        {
            for (var l = 0; l < width; l++)
            {
                if (map.Cells[l, k].HaveOnRestart)
                {
                    map.Cells[l, k].OnRestart();
                }

                // Goal cells are set only the first time; on later calls only cells without a dot
                // are emptied.
                if (WasMapRead == false)
                {
                    cacheGrid[l, k] = -1;
                    if (GoalHaveTransfer && map.Cells[l, k].MissionTransferObjectHave == true)
                    {
                        uimanager.SupplyAmmount[0].Set((int)uimanager.SupplyAmmount[0] + 1);
                        // Supply objects use code 101 and add one to the supply target.
                        cacheGrid[l, k] = 101;
                    }

                    if (GoalHaveDestroy && map.Cells[l, k].MissionDestroyCount != 0)
                    {
                        // The cell's destroy target is its count times the first goal value, and
                        // it is added to the level's destroy total.
                        map.Cells[l, k].MissionDestroyCountGAME = map.Cells[l, k].MissionDestroyCount *
                                                                  map.MapParamsStruct.goalValue[0];
                        uimanager.DestrAmmount[0].Set((int)uimanager.DestrAmmount[0] +
                                                      map.Cells[l, k].MissionDestroyCountGAME);
                        var destroyType = map.Cells[l, k].MissionDestroyType;
                        // MissionDestroyType 15, or a type this level does not use, gets a random
                        // type instead, picked among the rare types when there are any.
                        var result = (destroyType == 15);
                        if (!result && currentDotInfoToLocal.ContainsKey(StaticField<GameManager>.get.DotInfo[destroyType].Name))
                        {
                            cacheGrid[l, k] =
                                currentDotInfoToLocal[StaticField<GameManager>.get.DotInfo[destroyType].Name];
                        }
                        else if (exclIndexes.Length == 0)
                        {
                            cacheGrid[l, k] = MyRandom.Range(0, currentDotInfo.Count);
                        }
                        else
                        {
                            cacheGrid[l, k] = exclIndexes[MyRandom.Range(0, exclIndexes.Length)];
                        }
                    }
                }
                else if (grid[l, k] == null)
                {
                    cacheGrid[l, k] = -1;
                }
            }
        }

        // Queue rows start empty.
        if (preCacheScreens > 1)
        {
            for (int k = height, n = height * preCacheScreens; k < n; k++)
            for (var l = 0; l < width; l++)
            {
                cacheGrid[l, k] = -1;
            }
        }

        // A given snapshot is loaded; if loading throws, the error is logged and the board is
        // generated instead.
        var generateNew = mSessionLevelSnapShot == null;
        if (!generateNew)
        {
            try
            {
                StaticField<GameManager>.get.LoadGame(mSessionLevelSnapShot);
                RefreshDropSpace();
            }
            catch (Exception ex)
            {
                Debug.Log("ERROR LOAD SAVE " + ex.StackTrace);
                generateNew = true;
            }
        }

        if (generateNew)
        {
            for (var m = 0; m < preCacheScreens; m++)
            {
                GenerateScreenGrid(m);
                if (m == 0)
                {
                    // Destroy-goal cells get the generated type packed with their target count in
                    // EnCodeType's layout, so type 2 with count 7 becomes 1207.
                    if (!WasMapRead && GoalHaveDestroy)
                    {
                        for (var y = 0; y < height; y++)
                        for (var x = 0; x < width; x++)
                        {
                            if (map.Cells[x, y].MissionDestroyCountGAME != 0)
                            {
                                cacheGrid[x, y] = (cacheGrid[x, y] * 100) + 1000 +
                                                     map.Cells[x, y].MissionDestroyCountGAME;
                            }
                        }
                    }

                    // Preset start types overwrite only cells that allow dots and hold -1 or a
                    // normal type, so the goal codes above stay.
                    if (fillStartCache != null)
                    {
                        for (int y = 0, n1 = Math.Min(height, fillStartCache.GetLength(1)); y < n1; y++)
                        for (int x = 0, n2 = Math.Min(width, fillStartCache.GetLength(0)); x < n2; x++)
                        {
                            if (fillStartCache[x, y] != -1 && map.Cells[x, y].AllowDots &&
                                cacheGrid[x, y] < 100)
                            {
                                cacheGrid[x, y] = fillStartCache[x, y];
                            }
                        }
                    }
                }
            }

            // Uses the same spawn rule as DestroyGrid: normal cells spend DotsCount and are
            // skipped when it is zero, and offsets depend on whether the cell lies inside its
            // column's drop run.
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    if (cacheGrid[x, y] != -1)
                    {
                        if (cacheGrid[x, y] < 100)
                        {
                            if (DotsCount == 0)
                            {
                                continue;
                            }

                            DotsCount--;
                        }

                        if (!DropDotsCoordinates[map.MapRotation].ContainsKey(x) ||
                            DropSpace[x] < DropDotsCoordinates[map.MapRotation][x] - y)
                        {
                            if (cacheGrid[x, y] < 100)
                            {
                                tvi.Set(0, height - y - 1);
                                CreateDot(x, y, tvi);
                            }
                            else
                            {
                                tvi.Set(0, 0);
                                CreateDot(x, y, tvi);
                            }
                        }
                        else
                        {
                            var fallHeight = DropDotsCoordinates[map.MapRotation][x] - y;
                            tvi.Set(0, fallHeight);
                            CreateDot(x, y, tvi);
                        }
                    }
                }
            }

            // Primes cacheLine for every column; the value returned by this first call is
            // discarded.
            for (var x = 0; x < width; x++)
            {
                GetCacheLine(x);
            }
        }

        // From here on, Update eases the anchor rotation and restarts keep tracked objects.
        WasMapRead = true;
    }

    /// <summary>
    /// Returns the cell budget per type for one screen. LinearRandom makes one MyRandom.NextInt
    /// draw over currentRandomChance per cacheGrid cell. NormalizeRandom gives each type ceil(board
    /// cells * share), minus its on-screen count when that exceeds LINE_LENGTH, floored at 0, then
    /// scales the budgets up so the total reaches the board size.
    /// </summary>
    private int[] GetScreenTypeCount(int size)
    {
        var typeCounts = new int[size];
        switch (StaticField<GameManager>.get.RandomType)
        {
            case DotGenerationType.LinearRandom:
                for (int i = 0, n = cacheGrid.Length; i < n; i++)
                {
                    typeCounts[MyRandom.NextInt(currentRandomChance)]++;
                }

                break;
            case DotGenerationType.NormalizeRandom:
            {
                var total = 0;
                for (var j = 0; j < typeCounts.Length; j++)
                {
                    var count = (int) Mathf.Ceil(grid.Length * normalizeRandom[j]);
                    if (CurrentTypeOnScreen[j] > LINE_LENGTH)
                    {
                        count -= CurrentTypeOnScreen[j];
                    }

                    if (count < 0)
                    {
                        count = 0;
                    }

                    typeCounts[j] = count;
                    total += typeCounts[j];
                }

                // Example: 64 cells with shares 0.5, 0.25 and 0.25 give 32, 16 and 16. If type 0
                // has 40 on screen with LINE_LENGTH 3, its budget drops to 0, the total is 32, the
                // scale is 2, and the budgets become 0, 32 and 32.
                var scale = Math.Max((float) grid.Length / total, 1f);
                for (var k = 0; k < typeCounts.Length; k++)
                {
                    typeCounts[k] = Mathf.CeilToInt(typeCounts[k] * scale);
                }

                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        return typeCounts;
    }

    /// <summary>
    /// Editor context-menu tool that logs the names of UI Images whose material name contains
    /// Sprite_additive.
    /// </summary>
    [ContextMenu("asd")]
    public void LogAdditiveSpriteImages()
    {
        foreach (var image in ScriptExtensions.FindObjectsOfTypeAll<UnityEngine.UI.Image>())
        {
            if (image.material.name.Contains("Sprite_additive"))
            {
                Debug.Log(image.gameObject.name);
            }
        }
    }


    /// <summary>
    /// True for a cell inside the visible board that allows dots; offset is not used.
    /// </summary>
    internal bool ValidCoordiante_AllowDots(int offset, VectorI coord)
    {
        if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
        {
            return false;
        }

        if (!map.Cells[coord.x, coord.y].AllowDots)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Like ValidCoordiante_AllowDots, but the cell must also lie in its column's drop run, rows
    /// dropY - DropSpace to dropY - 1. Example: drop row 8 with DropSpace 3 allows rows 5 to 7.
    /// </summary>
    internal bool ValidCoordiante_DropBlock(int offset, VectorI coord)
    {
        if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
        {
            return false;
        }

        if (!map.Cells[coord.x, coord.y].AllowDots)
        {
            return false;
        }

        if (!DropDotsCoordinates[map.MapRotation].ContainsKey(coord.x))
        {
            return false;
        }

        var dropY = DropDotsCoordinates[map.MapRotation][coord.x];
        var space = DropSpace[coord.x];
        return coord.y < dropY && coord.y >= dropY - space;
    }

    /// <summary>
    /// True when the cell lies in screen band cacheOffset: x within the width and y from height *
    /// cacheOffset up to the start of the next band. Example: with height 8, band 1 covers rows 8
    /// to 15.
    /// </summary>
    internal bool ValidCoordiante_AllGrid(int cacheOffset, int x, int y)
    {
        return x >= 0 && y >= height * cacheOffset && x < width && y < height * cacheOffset + height;
    }

    internal bool ValidCoordiante_AllGrid(int cacheOffset, VectorI coord)
    {
        return coord.x >= 0 && coord.y >= height * cacheOffset && coord.x < width &&
               coord.y < height * cacheOffset + height;
    }

    /// <summary>
    /// Lazily yields every cell of every drop run for the current rotation, reading DropSpace and
    /// MapRotation when enumerated.
    /// </summary>
    private IEnumerable<VectorI> m_AllowCoordinates_BlockDrops(int cacheOffset)
    {
        for (var x = 0; x < width; x++)
        {
            if (!DropDotsCoordinates[map.MapRotation].ContainsKey(x))
            {
                continue;
            }

            var DropY = DropDotsCoordinates[map.MapRotation][x];
            for (var y = DropY - DropSpace[x]; y < DropY; y++)
            {
                allowedCoord.Set(x, y);
                yield return allowedCoord;
            }
        }
    }

    /// <summary>
    /// Lazily yields every cell of the band, row by row.
    /// </summary>
    private IEnumerable<VectorI> m_AllowCoordinates_AllGrid(int cacheOffset)
    {
        for (var y = height * cacheOffset; y < height * cacheOffset + height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                allowedCoord.Set(x, y);
                yield return allowedCoord;
            }
        }
    }

    /// <summary>
    /// Fills the empty cells of one screen band, 0 for visible and 1 for the queue. It carves up to
    /// three rounds of lines, at LINE_LENGTH and then one and two shorter, stopping below length 2.
    /// ReplacePTROnType then gives each line a type, and FullFill chooses types for the cells still
    /// empty.
    /// </summary>
    private void GenerateScreenGrid(int cacheOffset)
    {
        var typeCounts = GetScreenTypeCount(currentDotInfo.Count);
        // Screen 0 is capped by the number of drop-run cells and a queue screen by width * height
        // / LINE_LENGTH; for example, 8 by 8 with length 3 caps at 21.
        var lineCount = Math.Min(LINE_COUNT,
            cacheOffset == 0 ? DropSpace.Sum() : width * height / LINE_LENGTH);
        // Line graphs start fresh for each screen, and line IDs count up from 0 again.
        NearLines = new Dictionary<int, List<int>>();
        PTRTypes = new Dictionary<int, int>();
        PTRCoords = new Dictionary<int, List<VectorI>>();
        if (cacheOffset > 0)
        {
            ValidCoordiante = ValidCoordiante_AllGrid;
        }
        else
        {
            ValidCoordiante = ValidCoordiante_DropBlock;
        }

        if (cacheOffset > 0)
        {
            AllowCoordinates = m_AllowCoordinates_AllGrid(cacheOffset);
        }
        else
        {
            AllowCoordinates = m_AllowCoordinates_BlockDrops(0);
        }

        // Example: LINE_LENGTH 4 runs lengths 4, 3 and 2; LINE_LENGTH 3 runs 3 and 2.
        for (int i = LINE_LENGTH, j = 0; (i >= 2) && (j < 3); i--, j++)
        {
            GenerateCacheLines(cacheOffset, i, lineCount, ref typeCounts);
        }

        ReplacePTROnType(ref typeCounts);
        FullFill(cacheOffset, ref typeCounts);
    }

    /// <summary>
    /// Carves lines of up to LINE_LENGTH empty cells from random starts and writes each line's ID
    /// into its cells, so later searches treat them as taken. Both parameters shadow the fields of
    /// the same name. Batches of starts are drawn until one batch yields a full-length line or
    /// every start is used. Shorter paths are kept as lines too, and lines touching along a line's
    /// direction group become neighbours.
    /// </summary>
    private void GenerateCacheLines(int cacheOffset, int LINE_LENGTH, int LINE_COUNT,
        ref int[] tempDotInfoTypes)
    {
        var lineStarts = new int[0];
        ControlIntList.Clear();
        bool fullLineFound;
        do
        {
            lineStarts = new int[0];
            if (cacheOffset == 0)
            {
                // For screen 0, starts are drawn as flat indices across the drop runs and turned
                // into row-major cell indices y * width + x.
                for (int i = DropSpace.Sum(), j = 0; j < LINE_COUNT || lineStarts.Length == i; j++)
                {
                    if (ControlIntList.Count == i)
                    {
                        return;
                    }

                    var spaceIndex = MyRandom.RangeEx(0, i, ControlIntList);
                    var dropSpaceColumn = GetDropSpaceColumn(spaceIndex);
                    // The row is dropY - DropSpace plus the index's offset past the columns to the
                    // left. Example: drop row 8, DropSpace 2 and index 4 with 3 cells before give
                    // 8 - 2 + 1 = 7.
                    var y = DropDotsCoordinates[map.MapRotation][dropSpaceColumn] - DropSpace[dropSpaceColumn] + spaceIndex -
                               DropSpaceSumBefore[dropSpaceColumn];
                    ArrayUtility.Add(ref lineStarts, (grid.Length * cacheOffset) + (y * width) + dropSpaceColumn);
                    if (!ControlIntList.ContainsKey(spaceIndex))
                    {
                        ControlIntList.Add(spaceIndex, 0);
                    }
                }
            }
            else
            {
                // For a queue screen, starts are drawn directly over the band's flat indices, so
                // dividing by width lands in the band's rows.
                var start = grid.Length * cacheOffset;
                var end = start + grid.Length;
                for (var k = 0; k < LINE_COUNT; k++)
                {
                    if (ControlIntList.Count == end - start)
                    {
                        return;
                    }

                    var index = MyRandom.RangeEx(start, end, ControlIntList);
                    ArrayUtility.Add(ref lineStarts, index);
                    if (!ControlIntList.ContainsKey(index))
                    {
                        ControlIntList.Add(index, 0);
                    }
                }
            }

            fullLineFound = false;
            // Line IDs continue after those already in NearLines, so each round gets new IDs.
            var count = NearLines.Count;
            for (var l = count; l < lineStarts.Length + count; l++)
            {
                if (!NearLines.ContainsKey(l))
                {
                    NearLines.Add(l, new List<int>());
                    PTRCoords.Add(l, new List<VectorI>());
                    PTRTypes.Add(l, -1);
                }

                tempList.Clear();
                maxList.Clear();
                Action<VectorI, bool> getNear = null;
                // Depth-first search for the longest simple path of empty cells from the start,
                // capped at LINE_LENGTH. tempList is the current path and is undone on return;
                // maxList keeps a copy of the cells of the longest path seen. The first call tries
                // the direction groups in turn from a random one, and deeper calls keep the group
                // chosen there, each trying its directions from a random offset.
                getNear = delegate(VectorI coord, bool first)
                {
                    if (tempList.ContainsKey(coord) || maxList.Count == LINE_LENGTH || cacheGrid[coord.x, coord.y] != -1)
                    {
                        return;
                    }

                    tempList.Add(coord, 0);
                    if (!ControlTempList.ContainsKey(coord))
                    {
                        ControlTempList.Add(coord, 0);
                    }

                    if (tempList.Count > maxList.Count)
                    {
                        maxList.Clear();
                        foreach (var cell in tempList)
                        {
                            maxList.Add(cell.Key);
                        }
                    }

                    if (maxList.Count == LINE_LENGTH)
                    {
                        return;
                    }

                    var b = 0;
                    var dirsStart = 0;
                    if (first)
                    {
                        dirsStart = MyRandom.Range(0, VectorI.DirsKeys.Count);
                    }

                    do
                    {
                        if (first)
                        {
                            _tempDirs = VectorI.DirsKeys[(b + dirsStart) % VectorI.DirsKeys.Count];
                        }

                        var j = MyRandom.Range(0, _tempDirs.Length);
                        for (var k = 0; k < _tempDirs.Length; k++)
                        {
                            var coord2 = _tempDirs[(j + k) % _tempDirs.Length];
                            if (!ValidCoordiante(cacheOffset, coord2 + coord))
                            {
                                continue;
                            }

                            getNear(coord2 + coord, false);
                        }

                        b++;
                    } while (first && b < VectorI.DirsKeys.Count);

                    tempList.Remove(coord);
                };
                lineStart.Set(lineStarts[l - count] % width, lineStarts[l - count] / width);
                getNear(lineStart, true);
                if (maxList.Count == LINE_LENGTH)
                {
                    fullLineFound = true;
                }

                // Neighbour lines are looked for along the line's own direction group, found from
                // the step between its first two entries; a single cell uses all directions.
                _tempDirs = maxList.Count > 1 ? GetDIRS(maxList) : VectorI.SeparateDirsKeys;
                PTRCoords[l].AddRange(maxList);
                for (var i = 0; i < maxList.Count; i++)
                {
                    cacheGrid[maxList[i].x, maxList[i].y] = l;
                    for (var m = 0; m < _tempDirs.Length; m++)
                    {
                        if (!ValidCoordiante(cacheOffset, _tempDirs[m] + maxList[i]))
                        {
                            continue;
                        }

                        var nearLine = cacheGrid[maxList[i].x + _tempDirs[m].x, maxList[i].y + _tempDirs[m].y];
                        if (!NearLines.ContainsKey(nearLine))
                        {
                            NearLines.Add(nearLine, new List<int>());
                            PTRCoords.Add(nearLine, new List<VectorI>());
                            PTRTypes.Add(nearLine, -1);
                        }

                        // Only other lines count as neighbours; empty cells, the line itself and
                        // special codes are skipped.
                        if ((nearLine == l) || (nearLine == -1) || (nearLine >= 100))
                        {
                            continue;
                        }

                        if (!NearLines[l].Contains(nearLine))
                        {
                            NearLines[l].Add(nearLine);
                        }

                        if (!NearLines[nearLine].Contains(l))
                        {
                            NearLines[nearLine].Add(l);
                        }
                    }
                }
            }
        } while (!fullLineFound);
    }

    /// <summary>
    /// Returns the direction group containing the step from the first to the second entry. Fewer
    /// than two entries give every direction, and an unknown step gives EmptyDirs.
    /// </summary>
    private VectorI[] GetDIRS(List<VectorI> connectLine)
    {
        if (connectLine.Count < 2)
        {
            return VectorI.SeparateDirsKeys;
        }

        firstStep.Set(connectLine[1].x - connectLine[0].x,
            connectLine[1].y - connectLine[0].y);
        if (!VectorI.Dirs.ContainsKey(firstStep))
        {
            return VectorI.EmptyDirs;
        }

        return VectorI.Dirs[firstStep];
    }

    /// <summary>
    /// Gives each carved line one type, writes it into the line's empty cells, and draws down the
    /// type budget. Lines are handled from most neighbours to fewest. Each avoids the types of
    /// already-typed neighbours and types whose remaining budget is below its neighbour count,
    /// relaxing those limits when they would leave no type.
    /// </summary>
    private void ReplacePTROnType(ref int[] tempDotInfoTypes)
    {
        foreach (var line in PTRCoords)
        {
            foreach (var coord in line.Value)
            {
                // Cells below 100 in a line still hold the line ID rather than a type, so they are
                // emptied; PTRCoords still knows the line's cells.
                if (cacheGrid[coord.x, coord.y] < 100)
                {
                    cacheGrid[coord.x, coord.y] = -1;
                }
            }
        }

        var nearCount = 0;
        foreach (var line in NearLines)
        {
            if (line.Value.Count > nearCount)
            {
                nearCount = line.Value.Count;
            }
        }

        for (; nearCount >= 0; nearCount--)
        {
            // excludeArray builds up across all lines with the same neighbour count, while
            // excludeSecond is rebuilt for each line.
            ArrayUtility.Clear(ref excludeArray);
            foreach (var line in NearLines)
            {
                ArrayUtility.Clear(ref excludeSecond);
                if (line.Value.Count != nearCount)
                {
                    continue;
                }

                if (PTRTypes[line.Key] != -1)
                {
                    continue;
                }

                var excludeCleared = false;
                // When every type is already barred, the low-budget list is emptied once for this
                // line.
                if (excludeArray.Length == currentDotInfo.Count)
                {
                    excludeCleared = true;
                    ArrayUtility.Clear(ref excludeArray);
                }

                for (var j = 0; j < tempDotInfoTypes.Length; j++)
                {
                    if ((tempDotInfoTypes[j] < line.Value.Count) && !excludeArray.Contains(j))
                    {
                        ArrayUtility.Add(ref excludeArray, j);
                    }
                }

                foreach (var nearLine in line.Value)
                {
                    if ((PTRTypes[nearLine] != -1) && !excludeSecond.Contains(PTRTypes[nearLine]) &&
                        !excludeArray.Contains(PTRTypes[nearLine]))
                    {
                        ArrayUtility.Add(ref excludeSecond, PTRTypes[nearLine]);
                    }
                }

                // While the two lists together bar every type, the non-rare type with the largest
                // remaining budget is let back in; the loop ends when none can be.
                while ((excludeArray.Length != 0) && (excludeSecond.Length + excludeArray.Length >= currentDotInfo.Count))
                {
                    var maxCount = 0;
                    var maxIndex = -1;
                    for (var k = 0; k < excludeArray.Length; k++)
                    {
                        if (normalizeRandomExlude[excludeArray[k]])
                        {
                            continue;
                        }

                        if (maxCount >= tempDotInfoTypes[excludeArray[k]])
                        {
                            continue;
                        }

                        maxCount = tempDotInfoTypes[excludeArray[k]];
                        maxIndex = k;
                    }

                    if (maxIndex != -1)
                    {
                        ArrayUtility.RemoveAt(ref excludeArray, maxIndex);
                    }
                    else
                    {
                        break;
                    }
                }

                // If even an emptied list has refilled to every type, the remaining lines at this
                // neighbour count keep no type, and their cells stay empty for FullFill.
                if (excludeCleared && (excludeArray.Length == currentDotInfo.Count))
                {
                    break;
                }

                // With no type left unbarred, any type is drawn; otherwise RangeEx is given both
                // lists to leave out.
                if (excludeArray.Length + excludeSecond.Length >= currentDotInfo.Count)
                {
                    PTRTypes[line.Key] = MyRandom.Range(0, currentDotInfo.Count);
                }
                else
                {
                    PTRTypes[line.Key] =
                        MyRandom.RangeEx(0, currentDotInfo.Count, excludeArray, excludeSecond);
                }

                for (var l = 0; l < PTRCoords[line.Key].Count; l++)
                {
                    var coord = PTRCoords[line.Key][l];
                    // Only cells still empty take the type and spend budget.
                    if (cacheGrid[coord.x, coord.y] == -1)
                    {
                        cacheGrid[coord.x, coord.y] = PTRTypes[line.Key];
                        tempDotInfoTypes[PTRTypes[line.Key]]--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flood fill over cells holding searchType, adding each to maxList and marking it in tempList.
    /// tempList is not cleared between groups within FullFill, so no cell is counted twice. The
    /// first call spreads once per direction group, and deeper calls keep the group in use.
    /// </summary>
    private void FullFillGetNear(int cacheOffset, VectorI coord, int searchType, bool first = false)
    {
        if (cacheGrid[coord.x, coord.y] != searchType || tempList.ContainsKey(coord))
        {
            return;
        }

        tempList.Add(coord, 0);
        maxList.Add(coord);
        var b = 0;
        do
        {
            if (first)
            {
                _tempDirs = VectorI.DirsKeys[b];
            }

            for (var i = 0; i < _tempDirs.Length; i++)
            {
                var coord2 = _tempDirs[i];
                if (!ValidCoordiante(cacheOffset, coord2 + coord))
                {
                    continue;
                }

                FullFillGetNear(cacheOffset, coord2 + coord, searchType);
            }

            b++;
        } while (first && b < VectorI.DirsKeys.Count);
    }

    /// <summary>
    /// Gives every remaining empty cell of the screen a type. It first measures each existing
    /// same-type group and stores its size per cell. Then, for each empty cell, it scores every
    /// type by the sizes of neighbouring groups of that type and picks randomly among the lowest
    /// scores, so new cells tend to join small groups or none.
    /// </summary>
    private void FullFill(int cacheOffset, ref int[] tempDotInfoTypes)
    {
        tempList.Clear();
        var groupSizes = new int[width, height];
        foreach (var coord in AllowCoordinates)
        {
            // Empty cells and special codes are not measured.
            if ((cacheGrid[coord.x, coord.y] == -1) || (cacheGrid[coord.x, coord.y] > 99))
            {
                continue;
            }

            tvi.Set(coord.x, coord.y);
            if (tempList.ContainsKey(tvi))
            {
                continue;
            }

            maxList.Clear();
            FullFillGetNear(cacheOffset, tvi, cacheGrid[coord.x, coord.y], true);
            foreach (var cell in maxList)
            {
                groupSizes[cell.x, cell.y - (height * cacheOffset)] = maxList.Count;
            }
        }

        // Types with no budget left are barred by a high score until all are used up; then the bar
        // list is emptied once and no longer filled.
        var usedTypes = new int[0];
        for (var i = 0; i < tempDotInfoTypes.Length; i++)
        {
            if (tempDotInfoTypes[i] <= 0)
            {
                ArrayUtility.Add(ref usedTypes, i);
            }
        }

        var nearTypes = new int[VectorI.SeparateDirsKeys.Length];
        var nearSizes = new int[VectorI.SeparateDirsKeys.Length];
        var typeScores = new int[tempDotInfoTypes.Length];
        var usedCleared = false;
        foreach (var coord in AllowCoordinates)
        {
            if (cacheGrid[coord.x, coord.y] != -1)
            {
                continue;
            }

            tvi.Set(coord.x, coord.y);
            for (var j = 0; j < VectorI.SeparateDirsKeys.Length; j++)
            {
                var coord2 = VectorI.SeparateDirsKeys[j];
                if (!ValidCoordiante(cacheOffset, coord2 + tvi))
                {
                    nearTypes[j] = -1;
                    nearSizes[j] = 0;
                }
                else
                {
                    nearTypes[j] = cacheGrid[coord.x + coord2.x, coord.y + coord2.y];
                    nearSizes[j] = groupSizes[coord.x + coord2.x, coord.y + coord2.y - (height * cacheOffset)];
                }
            }

            if (usedTypes.Length == tempDotInfoTypes.Length)
            {
                ArrayUtility.Clear(ref usedTypes);
                usedCleared = true;
            }

            // Example: neighbours of type 0 in a group of 3 and of type 1 in a group of 1, with
            // type 2 absent, score 3, 1 and 0, so type 2 is chosen.
            for (var k = 0; k < tempDotInfoTypes.Length; k++)
            {
                typeScores[k] = 0;
                if (usedTypes.Contains(k))
                {
                    typeScores[k] = 999999;
                }
                else
                {
                    // The loop starts at slot 1, so the first entry of SeparateDirsKeys does not
                    // add to the score.
                    for (var l = 1; l < nearTypes.Length; l++)
                    {
                        if (nearTypes[l] == k)
                        {
                            typeScores[k] += nearSizes[l];
                        }
                    }
                }
            }

            var minScore = 0;
            minScore = typeScores.Min();
            var bestTypes = ArrayUtility.IndexOfAll(typeScores, e => e == minScore);
            var pick = MyRandom.Range(0, bestTypes.Length);
            var type = bestTypes[pick];
            tempDotInfoTypes[type]--;
            if (!usedCleared && tempDotInfoTypes[type] <= 0)
            {
                ArrayUtility.Add(ref usedTypes, type);
            }

            // groupSizes is not updated for cells filled here.
            cacheGrid[coord.x, coord.y] = type;
        }
    }

    /// <summary>
    /// Pushes dots within five cells of localPos away from it. Each dot's offset toward the centre
    /// is clamped to -1..1 per axis, scaled by (1 - clamped squared distance / (cellHeigh * 5)^2)^4
    /// * 0.2 * Multy, and subtracted from AddForce. Example: a dot at half the radius gives (1 -
    /// 0.25)^4 ≈ 0.32; times 0.2 and Multy 5 that is about 0.32 of the clamped offset.
    /// </summary>
    internal void BlastFlow(Vector2 localPos, float Multy = 2f)
    {
        worldGenerator.LocalPointToCoord(localPos, out tvi);
        var minX = Math.Max(0, tvi.x - 5);
        var maxX = Math.Min(map.CellsWidth - 1, tvi.x + 5);
        var minY = Math.Max(0, tvi.y - 5);
        var maxY = Math.Min(map.CellsHeight - 1, tvi.y + 5);
        var radiusSqr = cellHeigh * 5f;
        radiusSqr *= radiusSqr;
        blastForce.z = 0f;
        for (var i = minY; i <= maxY; i++)
        {
            for (var j = minX; j <= maxX; j++)
            {
                if (grid[j, i] == null)
                {
                    continue;
                }

                var a = localPos - grid[j, i].localPosition2;
                if (a.x > 1f)
                {
                    a.x = 1f;
                }

                if (a.x < -1f)
                {
                    a.x = -1f;
                }

                if (a.y > 1f)
                {
                    a.y = 1f;
                }

                if (a.y < -1f)
                {
                    a.y = -1f;
                }

                var sqrDistance = MathFix.SqrDistanceTo32_FIX(localPos, grid[j, i].localPosition2);
                var falloff = sqrDistance / radiusSqr;
                if (falloff > 1f)
                {
                    falloff = 1f;
                }

                if (falloff < 0f)
                {
                    falloff = 0f;
                }

                falloff = 1f - falloff;
                a *= falloff * falloff * falloff * falloff * 0.2f * Multy;
                blastForce.x = a.x;
                blastForce.y = a.y;
                grid[j, i].AddForce -= blastForce;
            }
        }
    }

    /// <summary>
    /// Merges life group P2 into P1: the counts are added, P2's count is zeroed, and every cell
    /// labelled P2 is relabelled, so the scan stays consistent when one cell links two groups.
    /// </summary>
    private void SeparatePTRS(int P1, int P2)
    {
        lifeCounter[P1] += lifeCounter[P2];
        lifeCounter[P2] = 0;
        for (var i = 0; i < height; i++)
        {
            for (var j = 0; j < width; j++)
            {
                if (lifePTR[j, i] == P2)
                {
                    lifePTR[j, i] = P1;
                }
            }
        }
    }

    /// <summary>
    /// Decides whether a line of LINE_LENGTH same-type dots can still be traced. For each direction
    /// group it labels connected same-type areas in one row-major pass that looks only at
    /// already-scanned neighbours, then searches each area of at least LINE_LENGTH dots for a path
    /// of that length. A find sets FindDotType and clears NoLifeCache; otherwise NoLife is set,
    /// unless health is used up and losing is not allowed.
    /// </summary>
    private void CheckLife()
    {
        FindDotType = -1;
        foreach (var dirs in VectorI.DirsNegativeOnlyKeys)
        {
            var groupCount = 0;
            for (int j = 0; j < height; j++)
            {
                for (var k = 0; k < width; k++)
                {
                    if (grid[k, j] == null)
                    {
                        continue;
                    }

                    lifePTR[k, j] = -1;
                    foreach (var dir in dirs)
                    {
                        if (k + dir.x < 0 || j + dir.y < 0 || k + dir.x >= width ||
                            j + dir.y >= height)
                        {
                            continue;
                        }

                        // Only cells with the same normal code join; codes of 100 and above never
                        // link.
                        if (((cacheGrid[k, j] != cacheGrid[k + dir.x, j + dir.y]) || (cacheGrid[k, j] >= 100)))
                        {
                            continue;
                        }

                        if ((lifePTR[k, j] != -1) && (lifePTR[k, j] != lifePTR[k + dir.x, j + dir.y]))
                        {
                            SeparatePTRS(lifePTR[k, j], lifePTR[k + dir.x, j + dir.y]);
                        }
                        else
                        {
                            lifePTR[k, j] = lifePTR[k + dir.x, j + dir.y];
                        }
                    }

                    if (lifePTR[k, j] == -1)
                    {
                        lifePTR[k, j] = groupCount++;
                        lifeCounter[lifePTR[k, j]] = 0;
                    }

                    lifeCounter[lifePTR[k, j]]++;
                    // Remembers one cell of the group as a flat index, so the path search can
                    // start from it.
                    lifeCounterAnyPtr[lifePTR[k, j]] = k + (j * width);
                }
            }

            for (var i = 0; i < groupCount; i++)
            {
                // A group smaller than LINE_LENGTH cannot hold a path of that length.
                if (lifeCounter[i] < LINE_LENGTH)
                {
                    continue;
                }

                ControlTempList.Clear();
                tvi.Set(lifeCounterAnyPtr[i] % width, lifeCounterAnyPtr[i] / width);
                LifeGsearchType = grid[tvi.x, tvi.y].CompareID;
                // Gathers the whole area first, then tries a path from each of its cells.
                LifeGetNear(tvi, true);
                foreach (var coord in ControlTempList.Keys)
                {
                    maxList.Clear();
                    tempList.Clear();
                    LifeCheckCombinations(coord, true);
                    if (maxList.Count < LINE_LENGTH)
                    {
                        continue;
                    }

                    FindDotType = grid[maxList[0].x, maxList[0].y].CompareID;
                    NoLifeCache = false;
                    return;
                }
            }
        }

        if (uimanager.Health <= 0 && !uimanager.allowLost)
        {
            FindDotType = -1;
            NoLifeCache = false;
            return;
        }

        NoLifeCache = true;
        NoLife = true;
    }

    /// <summary>
    /// Depth-first search for a simple path of LifeGsearchType dots, capped at LINE_LENGTH.
    /// tempList holds the current path and maxList a copy of the longest seen. As in the generator
    /// search, the first call tries each direction group and deeper calls keep the group in use.
    /// </summary>
    private void LifeCheckCombinations(VectorI coord, bool first)
    {
        if (grid[coord.x, coord.y] == null || (grid[coord.x, coord.y].CompareID != LifeGsearchType) ||
            tempList.ContainsKey(coord) || maxList.Count == LINE_LENGTH)
        {
            return;
        }

        tempList.Add(coord, 0);
        if (tempList.Count > maxList.Count)
        {
            maxList.Clear();
            foreach (var cell in tempList)
            {
                maxList.Add(cell.Key);
            }
        }

        if (maxList.Count == LINE_LENGTH)
        {
            return;
        }

        var b = 0;
        do
        {
            if (first)
            {
                Lifedirs = VectorI.DirsKeys[b];
            }

            for (var i = 0; i < Lifedirs.Length; i++)
            {
                var coord2 = Lifedirs[i];
                if (!ValidCoordiante_AllowDots(0, coord2 + coord))
                {
                    continue;
                }

                LifeCheckCombinations(coord2 + coord, false);
            }

            b++;
        } while (first && b < VectorI.DirsKeys.Count);

        tempList.Remove(coord);
    }

    /// <summary>
    /// Flood fill from coord over dots of LifeGsearchType into ControlTempList, following each
    /// direction group from the first cell and keeping that group in deeper calls.
    /// </summary>
    private void LifeGetNear(VectorI coord, bool first)
    {
        if (grid[coord.x, coord.y] == null || (grid[coord.x, coord.y].CompareID != LifeGsearchType) ||
            ControlTempList.ContainsKey(coord))
        {
            return;
        }

        ControlTempList.Add(coord, 0);
        var b = 0;
        do
        {
            if (first)
            {
                Lifedirs = VectorI.DirsKeys[b];
            }

            for (var i = 0; i < Lifedirs.Length; i++)
            {
                var coord2 = Lifedirs[i];
                if (!ValidCoordiante_AllowDots(0, coord2 + coord))
                {
                    continue;
                }

                LifeGetNear(coord2 + coord, false);
            }

            b++;
        } while (first && b < VectorI.DirsKeys.Count);
    }

    /// <summary>
    /// One group with all eight neighbours, so a path may turn in any direction.
    /// </summary>
    private static VectorI[][] _Dirs_HVDZigZag = new[]
    {
        new[]
        {
            VectorI.up,
            VectorI.up + VectorI.right,
            VectorI.right,
            VectorI.right + VectorI.down,
            VectorI.down,
            VectorI.down + VectorI.left,
            VectorI.left,
            VectorI.left + VectorI.up
        }
    };

    /// <summary>
    /// One group holding the four straight neighbours.
    /// </summary>
    private static VectorI[][] _Dirs_HVZigZag = new[]
    {
        new[]
        {
            VectorI.up,
            VectorI.right,
            VectorI.down,
            VectorI.left
        }
    };

    /// <summary>
    /// One group holding the four diagonal neighbours.
    /// </summary>
    private static VectorI[][] _Dirs_DZigZag = new[]
    {
        new[]
        {
            VectorI.up + VectorI.right,
            VectorI.down + VectorI.left,
            VectorI.up + VectorI.left,
            VectorI.down + VectorI.right
        }
    };

    /// <summary>
    /// Four groups, one per axis and one per diagonal, so a path stays on a single straight line.
    /// </summary>
    private static VectorI[][] _Dirs_HVD = new[]
    {
        new[]
        {
            VectorI.up,
            VectorI.down
        },
        new[]
        {
            VectorI.left,
            VectorI.right
        },
        new[]
        {
            VectorI.up + VectorI.right,
            VectorI.down + VectorI.left
        },
        new[]
        {
            VectorI.up + VectorI.left,
            VectorI.down + VectorI.right
        }
    };

    /// <summary>
    /// A vertical group and a horizontal group, keeping paths straight.
    /// </summary>
    private static VectorI[][] _Dirs_HV = new[]
    {
        new[]
        {
            VectorI.up,
            VectorI.down
        },
        new[]
        {
            VectorI.left,
            VectorI.right
        }
    };

    /// <summary>
    /// Two diagonal groups.
    /// </summary>
    private static VectorI[][] _Dirs_D = new[]
    {
        new[]
        {
            VectorI.up + VectorI.right,
            VectorI.down + VectorI.left
        },
        new[]
        {
            VectorI.up + VectorI.left,
            VectorI.down + VectorI.right
        }
    };

    /// <summary>
    /// A single group holding only left and right.
    /// </summary>
    private static VectorI[][] _Dirs_V = new[]
    {
        new[]
        {
            VectorI.left,
            VectorI.right
        }
    };

    /// <summary>
    /// Life-scan state, static and so shared by all instances, and reallocated in GenerateGrid: a
    /// group label per cell, a member count per label, and one member per label.
    /// </summary>
    private static int[,] lifePTR = null;
    private static int[] lifeCounter = null;
    private static int[] lifeCounterAnyPtr = null;
    /// <summary>
    /// Type and direction group used by the recursive life searches.
    /// </summary>
    private static int LifeGsearchType = -1;
    private static VectorI[] Lifedirs = null;
    /// <summary>
    /// The next two queued types per column, filled by GetCacheLine.
    /// </summary>
    private int[,] cacheLine;
    /// <summary>
    /// Type of the line CheckLife last found, or -1.
    /// </summary>
    internal int FindDotType = -1;
}
