/*
 * Runs the game sessions: it builds one game per player from a single prefab, drives every game's
 * entities through the update, fixed and late phases, and tears the copies down again.
 * LevelConstructor fills currentGame with the prefab at index 0 and clones after it, then
 * initialises and caches each game before creating any level. The Manual* methods walk that list,
 * and LevelDestructor empties it. The pause state and the shared time values are read from the
 * same list, and a snapshot save or load covers only the first game.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class GameManager : StaticField<GameManager>, ISnapShotData
{
    [Header("префабы типов игры")]
    public GameDotsBox GamesDotsPrefabs;

    internal Map[] currentGameReferenceMap;

    internal readonly List<GameAbstract> currentGame = new List<GameAbstract>();

    [Header("тип генерации элементов")]
    public DotGenerationType RandomType = DotGenerationType.NormalizeRandom;


    public Dot_GoalDestruct dot_destructPredab;
    public Dot_Transfer dot_transferPrefab;

    [Header("это список структур с параметрами и ссылками на префаб для каждого типа точки")]
    public DotInfoStruct[] DotInfo;

    [Header("это список структур с параметрами и для разных уровней сложности")]
    public DifficultStruct[] TimeChallangeDifficults;

    internal string[] MultiPlayers_names = new string[4];
    internal string[] MultiPlayers_values = new string[4];

    /// <summary>
    /// Uses the first game's clock, or Unity's frame time when no level is loaded.
    /// </summary>
    internal float CommonForeverDeltaTime
    {
        get { return currentGame.Count == 0 ? Time.deltaTime : currentGame[0].ForeverDeltaTime; }
    }

    /// <summary>
    /// Takes the largest GameTime among the running games, falling back to Time.time when there are
    /// none.
    /// </summary>
    internal float CommonForeverGameTime
    {
        get { return currentGame.Count == 0 ? Time.time : currentGame.Max(g => g.GameTime); }
    }


    /// <summary>
    /// True while the menu is open, the session is over, or any game has taken control.
    /// </summary>
    public bool PAUSE
    {
        get
        {
            return StaticField<MenuManager>.get.isOpen 
                || StaticField<SessionManager>.get.GameOver 
                || EnableFixed
                ;
        }
    }

    internal bool EnableFixed
    {
        get { return StaticField<GameManager>.get.currentGame.Count == 0 ? false : StaticField<GameManager>.get.currentGame.Any(g => g.takeControl); }
    }


    /// <summary>
    /// Only one game prefab is offered, so every session resolves to GamesDotsPrefabs.
    /// </summary>
    internal GameAbstract[] GetAllGames
    {
        get{
            return new[]
            {
                GamesDotsPrefabs as GameAbstract 
            };
        }
    }



    internal void AwakeManual()
    {

    }

    internal bool AllLevelLoad;
    /// <summary>
    /// Builds the level in phases: it sets up games, positions and UI for all players, hands the
    /// full list to the cameras, then initialises and caches each game, and calls CreateLevel on
    /// each only after all of them are cached.
    /// </summary>
    internal void LevelConstructor(object sender, SessionData e)
    {
        Debug.Log("Start Game " + e.map.CellsWidth + " " + e.PlayersCount + " "
            + e.sessionType + " " + e.map.MapParamsStruct.goal[0]
            + " " + e.map.MapParamsStruct.goalValue[0]);
        // Noise is switched off for more than two players in low-performance mode.
        Dot.DisablePerlin = e.PlayersCount > 2 && SetupButtons.LowPerfomance;
        AllLevelLoad = false;
        GameType type = e.gameType;
        // First throws if no prefab matches the requested game type.
        GameAbstract prefab = GetAllGames.First(g => g.GetGameType == type);
        prefab.uimanager.transform.parent.gameObject.SetActive(true);

        // The prefab itself serves as player 0. It is reused between sessions and is never
        // destroyed.
        currentGame.Clear();
        currentGame.Add(prefab);

        currentGameReferenceMap = new Map[e.PlayersCount];

        // The names and values arrays hold one slot per player, four at most. Values start as a
        // dash.
        for (int i = 0; i < e.PlayerNames.Length; i++)
        {
            MultiPlayers_names[i] = e.PlayerNames[i];
            MultiPlayers_values[i] = "-";
        }
        for (int i = 1; i < e.PlayersCount; i++)
        {
            var game = Instantiate(prefab.gameObject).GetComponent<GameAbstract>();
            currentGame.Add(game);

            game.uimanager = Instantiate(prefab.uimanager.gameObject).GetComponent<UIDotsBox>();
        }

        for (int i = 0; i < e.PlayersCount; i++)
        {
            var game = currentGame[i];

            // Games are spaced 25 units apart and centred on zero. Two players sit at -12.5 and
            // 12.5, and three sit at -25, 0 and 25.
            game.transform.position = new Vector3(25 * i - 12.5f * (e.PlayersCount- 1) , 0, 0);
            UIDotsBox ui = currentGame[i].uimanager;
            // Each UI joins the prefab UI's parent at the prefab's sibling index and keeps its
            // local layout.
            ui.transform.SetParent(prefab.uimanager.transform.parent, false);
            ui.transform.SetSiblingIndex(prefab.uimanager.transform.GetSiblingIndex());

            ui.TargetCamera = game.gameCamera;
            ui.TargetGame = game;

            // Each game gets a fresh event container instead of sharing the prefab's.
            game.EVENTS = new EventSubClass();

            ui.OnClone();
        }

        // Cameras are set up only once every game exists and has been placed.
        StaticField<CameraManager>.get.SetCameraCount(currentGame, e);

        for (int i = 0; i < e.PlayersCount; i++)
        {
            currentGame[i].CreateTransformPoolParent();

            currentGame[i].gameObject.SetActive(true);
            currentGame[i].uimanager.gameObject.SetActive(true);

            currentGame[i].Initialize();

            // Passing true includes inactive children, so disabled entities are initialised too.
            var childEntity = currentGame[i].GetComponentsInChildren<Entity>(true);

            foreach (var entity in childEntity)
            {
                entity.InitializeOnStart(currentGame[i]);
            }

            currentGame[i].uimanager.readyDispley.InitializeStartButton(e.PlayerNames[i], e.PlayersCount, e.sessionType == SessionType.Adventure, i == 0, currentGame[i].uimanager, e.map);
            currentGameReferenceMap[i] = e.map;

            // Each game caches its own copy of the session data, tagged with its player index.
            var new_data = (SessionData)e.Clone();
            // When losing is not allowed, health is set to 0 in the copy. Each nested value is
            // read, changed and assigned back so that the change reaches new_data.map.
            if (!new_data.allowLost)
            {
                var mapParams = new_data.map.MapParamsStruct;
                var difficult = mapParams.CurrentDifficult;
                difficult.Health.Set(0);
                mapParams.CurrentDifficult = difficult;
                new_data.map.MapParamsStruct = mapParams;
            }

            new_data.currentPlayerIndex = i;
            currentGame[i].CacheLevel(sender, new_data);
            StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache(currentGame[i], EventTargetGame.Args(currentGame[i], e.allowLost));
        }

        // Levels are created only after every game has been cached and announced.
        for (int i = 0; i < e.PlayersCount; i++)
        {
            currentGame[i].CreateLevel(sender);
        }

       
        
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsLoaded(null, null);
    }

    /// <summary>
    /// Expects a loaded level, because it reads currentGame[0] and each game's reference map.
    /// </summary>
    internal void LevelDestructor()
    {
        for (int i = 0; i < currentGame.Count; i++)
        {
            // The played map is written back to its file only when a stored copy exists and
            // differs from it.
            var checkFile = StaticField<MapDataManager>.get.CheckFileMap(currentGameReferenceMap[i].loadFileUniqueName);
            if (checkFile != null && !checkFile.Equals(currentGameReferenceMap[i]))
            {
                StaticField<MapDataManager>.get.SaveMap(currentGameReferenceMap[i], currentGameReferenceMap[i].loadFileUniqueName);
            }
            currentGame[i].CloseLevel();
            currentGame[i].ApplyRemoving();

            // Clones are destroyed. Game 0 is the prefab, so below it is only deactivated together
            // with its UI.
            if (i != 0)
            {
                Destroy(currentGame[i].uimanager.gameObject);
                Destroy(currentGame[i].gameObject);
            }
        }

        currentGame[0].gameObject.SetActive(false);
        currentGame[0].uimanager.gameObject.SetActive(false);
        currentGame[0].uimanager.transform.parent.gameObject.SetActive(false);
        currentGame.Clear();

        StaticField<CameraManager>.get.ClearCameras();
    }

    /// <summary>
    /// Reads the snapshot in the order SaveGame writes it: manager, then UI, then the first game.
    /// Nothing happens without a running game.
    /// </summary>
    internal void LoadGame(SessionManager.SessionLevelSnapShot snapShot)
    {
        if (currentGame.Count == 0) return;

        Load(snapShot.data[0]);
        currentGame[0].uimanager.Load(snapShot.data[1]);
        currentGame[0].Load(snapShot.data[2]);


        Refresh();
        currentGame[0].uimanager.Refresh();
    }

    /// <summary>
    /// Only the first game is saved. Returns null when no level is loaded.
    /// </summary>
    internal SessionManager.SessionLevelSnapShot SaveGame()
    {
        if (currentGame.Count == 0) return null;
        return new SessionManager.SessionLevelSnapShot
                {
                    data = new List<List<object>>
                    {
                        Save(),
                        currentGame[0].uimanager.Save(),
                        currentGame[0].Save(),
                    }
                };
    }

    public List<object> Save()
    {
        List<object> res = new List<object>();

        return res;
    }

    public void Load(List<object> loadLine)
    {

    }

    public void Refresh()
    {

    }

    internal void ManualUpdate()
    {
        if (currentGame.Count == 0) return;

        for (int i = 0; i < currentGame.Count; i++)
        {
            // Post-processors map a condition to an action. Every frame each condition is polled,
            // and one that returns true fires its action once and is removed. Keys are copied with
            // ToArray so removal during the loop is allowed.
            if (currentGame[i].EVENTS.GameEvents.OnLevelPostProcessor.Count != 0)
            {
                foreach (var condition in currentGame[i].EVENTS.GameEvents.OnLevelPostProcessor.Keys.ToArray())
                {
                    if (condition())
                    {
                        currentGame[i].EVENTS.GameEvents.OnLevelPostProcessor[condition].Invoke();
                        currentGame[i].EVENTS.GameEvents.OnLevelPostProcessor.Remove(condition);
                    }
                }
            }
        }

        for (int i = 0; i < currentGame.Count; i++)
        {
            currentGame[i].ManualUpdate();

            // Unity's bool conversion on the key skips entities that have been destroyed.
            foreach (var item in currentGame[i].m_enityDic)
            {
                if (!item.Key) continue;

                item.Key._updater();
            }
        }
        StaticField<EventsManager>.get.OtherEvents.GameManagerUpdate(null, null);
    }

    /// <summary>
    /// All entities of all games run _fixedUpdate before any of them runs _updateForces, and
    /// removals are applied only after both passes.
    /// </summary>
    internal void ManualFixedUpdate()
    {
        if (currentGame.Count == 0) return;

        for (int i = 0; i < currentGame.Count; i++)
        {
            foreach (var item in currentGame[i].m_enityDic)
            {
                if (!item.Key) continue;
                item.Key._fixedUpdate();
            }
        }

        for (int i = 0; i < currentGame.Count; i++)
        {
            foreach (var item in currentGame[i].m_enityDic)
            {
                if (!item.Key) continue;
                item.Key._updateForces();
            }
        }

        foreach (var game in currentGame)
        {
            game.ApplyRemoving();
        }
    }

    internal void ManualLateUpdate()
    {
        if (currentGame.Count == 0) return;

        for (int i = 0; i < currentGame.Count; i++)
        {
            // Caching is on only while the entities run _lateUpdate. The cache is then applied,
            // followed by removals.
            currentGame[i].enableCache = true;

            foreach (var item in currentGame[i].m_enityDic)
            {
                if (!item.Key) continue;
                item.Key._lateUpdate();
            }
            
            currentGame[i].enableCache = false;
            currentGame[i].ApplyCache();
            currentGame[i].ApplyRemoving();
        }
    }
}
