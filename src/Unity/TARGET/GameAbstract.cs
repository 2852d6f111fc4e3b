/*
 * Shared base for a board game scene. It holds scene references, zeroes frame delta times while
 * lost, and counts selected dot types per sender. Registering an entity gives it a rolling LocalID
 * and this game as owner, then puts it in a sorted dictionary at once or, while enableCache is on,
 * in a list until ApplyCache. Removal is deferred: RemoveEntity queues, and ApplyRemoving later
 * drops entries and destroys their objects. Session open and close events, subscribed once in
 * AwakeManual, reset game time and the loss and selection state.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

internal abstract class GameAbstract : MonoBehaviour, ISnapShotData, IRegistrateAdapter
{
    [SerializeField]
    private worldPartics[] WorldParticsKey;
    [SerializeField]
    private GameObject[] WorldPartics;
    /// <summary>
    /// Built in Awake by pairing WorldParticsKey[i] with WorldPartics[i], so both arrays need
    /// matching order and length, and a repeated key makes Add throw.
    /// </summary>
    internal Dictionary<worldPartics, GameObject> GetPartics = new Dictionary<worldPartics, GameObject>();
    public SpriteCameraFit spriteCameraFit;
    public UIDotsBox uimanager;
    public MapWorldGenerator worldGenerator;
    public float cellScale { get; set; }
    public Camera gameCamera;
    public GameObject DotRoot;

    internal EventSubClass EVENTS = new EventSubClass();

    internal abstract void CreateLevel(object sender);
    internal abstract void CloseLevel();
    internal abstract void ManualUpdate();
    internal abstract void CacheLevel(object sender, SessionData sessData);
    internal Map map;
    internal float cellHeigh;
    internal float cellSqr4;
    internal abstract GameType GetGameType { get; }

    internal SessionData currentSession;
    Transform _TransformPoolParent;
    public Transform TransformPoolParent
    {
        get
        {
            return _TransformPoolParent;
        }
    }


    bool __LOST;
    internal bool LOST
    {
        get
        {
            // The game counts as lost after a local loss or when the session manager reports game
            // over.
            return __LOST || StaticField<SessionManager>.get.GameOver;
        }

        set
        {
            // Setting true raises OnLocalGameEnd on every set, even if already lost, and stamps
            // LastLostTime with GameTime; setting false resets it to 0.
            __LOST = value;
            if (value)
                EVENTS.GameEvents.OnLocalGameEnd.Invoke(null, null);
            if (value)
                LastLostTime = GameTime;
            else
                LastLostTime = 0;
        }
    }
    internal float LastLostTime = 0;


    internal float GameFixedDeltaTime;
    internal float GameFixedDeltaTimeSet
    {
        set
        {
            // While lost or while readyMission.USE is set, the stored step is 0, so anything
            // scaled by it stands still.
            GameFixedDeltaTime = LOST || uimanager.readyMission.USE ? 0 : value;
        }
    }

    internal float GameDeltaTime;
    internal float ForeverDeltaTime;
    internal float GameDeltaTimeSet
    {
        set
        {
            GameDeltaTime = LOST || uimanager.readyMission.USE ? 0 : value;
        }
    }

    public abstract List<object> Save();

    public abstract void Load(List<object> loadLine);

    public abstract void Refresh();

    internal float _GameTime;
    internal Protection.floatCS GameTimeCS;
    internal float GameTime
    {
        get
        {
            return _GameTime;
        }
        set
        {
            _GameTime = value;
            // Both copies are written together; assigning _GameTime directly leaves GameTimeCS
            // stale.
            GameTimeCS.Set(value);
        }
    }


    internal abstract void Initialize();

    [System.NonSerialized]
    internal bool wasAwake = false;
    public bool enableCache = false;

    /// <summary>
    /// Reference count per dot type ID: an entry exists only while its count is positive.
    /// </summary>
    internal void AddSelectedType(int ID)
    {
        if (selectedType.ContainsKey(ID))
            selectedType[ID]++;
        else
            selectedType.Add(ID, 1);
    }
    /// <summary>
    /// Unknown IDs are ignored, and an entry is removed at zero, so ContainsKey means at least one
    /// live selection.
    /// </summary>
    internal void RemoveSelectedType(int ID)
    {
        if (!selectedType.ContainsKey(ID))
            return;
        selectedType[ID]--;
        if (selectedType[ID] == 0)
            selectedType.Remove(ID);
    }

    /// <summary>
    /// Each sender counts once; a repeat call from the same sender is ignored, even with a
    /// different ID.
    /// </summary>
    internal void AddSelectedType(int ID, MonoBehaviour sender)
    {
        if (senders.ContainsKey(sender))
            return;
        senders.Add(sender, ID);
        AddSelectedType(ID);
    }

    internal void RemoveSelectedType(MonoBehaviour sender)
    {
        if (!senders.ContainsKey(sender))
            return;
        RemoveSelectedType(senders[sender]);
        senders.Remove(sender);
    }

    public bool takeControl
    {
        get
        {
            return uimanager.readyDispley.USE || uimanager.readyMission.USE;
        }
    }

    internal bool m_Win;

    internal string GameTimeString
    {
        get
        {
            return StaticField<TextManager>.get.FloatToTime(GameTime);
        }
    }

    internal void Awake()
    {
        for (int i = 0; i < WorldParticsKey.Length; i++)
        {
            GetPartics.Add(WorldParticsKey[i], WorldPartics[i]);
        }
        // Both objects start inactive. AwakeManual runs here only if MainManager is already
        // initialized; otherwise the session handlers wait for a later AwakeManual call.
        uimanager.gameObject.SetActiveFix(false, true);
        gameObject.SetActiveFix(false, true);
        if (MainManager.wasInit)
            AwakeManual();
    }

    internal void AwakeManual()
    {
        // Guards against subscribing the session handlers twice when both Awake and another caller
        // reach here.
        if (wasAwake)
            return;
        wasAwake = true;
        StaticField<EventsManager>.get.OtherEvents.OnSessionOpen += OnSessionOpen;
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;
    }

    private void OnSessionClose(object sender, System.EventArgs eventArgs)
    {
        GameTime = 0;
        selectedType.Clear();
        senders.Clear();
    }

    private void OnSessionOpen(object sender, SessionData sessionData)
    {
        GameTime = 0;
        LOST = false;
    }

    public void CreateTransformPoolParent()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).name.CompareTo("_transformPool") == 0)
                Destroy(transform.GetChild(i).gameObject);
        }
        // The new pool root sits under the world generator at unit scale and becomes what
        // TransformPoolParent returns.
        GameObject newT = new GameObject("_transformPool");
        newT.transform.SetParent(worldGenerator.transform, false);
        newT.transform.localScale = Vector3.one;
        _TransformPoolParent = newT.transform;
    }




    /// <summary>
    /// Keyed and ordered through Entity.CompareTo on LocalID, so two entities with the same LocalID
    /// collide on Add.
    /// </summary>
    internal readonly SortedDictionary<Entity,bool> m_enityDic = new SortedDictionary<Entity, bool>();
    internal readonly Dictionary<GameObject, System.Action> m_otherDic = new Dictionary<GameObject, System.Action>();

    public void RegistrateObject(GameObject e)
    {
        // Removing first makes registering the same object again replace it instead of throwing.
        m_otherDic.Remove(e);
        m_otherDic.Add(e, null);
    }

    public void RemoveObject(GameObject e)
    {
        m_otherDic.Remove(e);
    }

    static int id = 0;
    public void RegistrateEntity(Entity e)
    {
        // The counter is static, shared by every game, and wraps: 399999999 + 1 gives 400000000 %
        // 400000000 = 0.
        id = (id + 1) % 400000000;
        e.LocalID = id;
        e.TargetGame = (GameDotsBox)this;
        if (!enableCache)
            m_enityDic.Add(e,false);
        else
            cacheList.Add(e);
    }
    List<Entity> cacheList = new List<Entity>();
    internal void ApplyCache()
    {
        for (int i = 0; i < cacheList.Count; i++)
            m_enityDic.Add(cacheList[i],false);
        cacheList.Clear();
    }

    internal List<Entity> clearList = new List<Entity>();
    public void RemoveEntity(Entity e)
    {
        // Only queues the entity; m_enityDic and the GameObject stay untouched until
        // ApplyRemoving.
        clearList.Add(e);
    }

    internal void ApplyRemoving()
    {
        if (clearList.Count != 0)
        {
            foreach (Entity e in clearList)
            {
                // Unity's bool conversion is false for objects that are already destroyed, so
                // those are skipped.
                if (!e)
                    continue;
                m_enityDic.Remove(e);
                // Destroy later fires Entity.OnDestroy, which calls DestroyEntity, but WasDestroy
                // is already true, so the entity is not queued again.
                Destroy(e.gameObject);
            }
            clearList.Clear();
        }
    }
    internal Dictionary<int, int> selectedType = new Dictionary<int, int>();

    internal Dictionary<MonoBehaviour, int> senders = new Dictionary<MonoBehaviour, int>();


    [SerializeField]
    internal float Speed = 0.09f;
    [SerializeField]
    internal float Ydivider = 1f;
    [SerializeField]
    internal float XoffsetperlinFory = 0.17f;
    [SerializeField]
    internal float AmplitudeDefault = 0.085f;
    [SerializeField]
    internal float AmplitudeElectric = 0.2f;
    internal float Amplitude = 0.16f;
}
