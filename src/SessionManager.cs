/*
 * Keeps one serializable StoreData object holding menu settings, time-challenge records, reward,
 * level-up data and snapshots, and drives the open, restart and close cycle of a play session.
 * Awake loads the object from the "SessionData" PlayerPrefs key, and the SAVE_DATA methods write
 * it back to that key and, for a full save, to a file under Application.persistentDataPath.
 * InitializeLevel stores the session, saves, raises OnSessionOpen and asks GameManager to build
 * the levels. Closing runs through ImmidisatlyCloseLevels, which raises OnSessionClose, destroys
 * the levels and saves. The last region records consumed purchase items through Store and changes
 * money by a fixed amount per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Assets.Online;
using Assets.Online.InApp;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Security;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Every accessor reads or writes the private _data instance; a change only reaches storage when
/// one of the SAVE_DATA methods runs afterwards.
/// </summary>
public class SessionManager : StaticField<SessionManager>  {
    #region DATA Field
    /// <summary>
    /// Reset to false both when a level opens and when levels close; nothing in this class sets it
    /// to true.
    /// </summary>
    internal bool              GameOver;

    /// <summary>
    /// Non-null while a session is open; InitializeLevel will not replace it until it has been
    /// cleared by the deferred close.
    /// </summary>
    internal SessionData       currentSessionData;
    internal bool              SessionLaunch;
    /// <summary>
    /// Highest GameTime among the current games, captured just before the levels are destroyed.
    /// </summary>
    internal float              LastTime;
    /// <summary>
    /// Item ids accepted by the consume methods; an item's index in this array decides how much
    /// money it grants.
    /// </summary>
    public string[]            IDs;
    [SerializeField]
    private StoreData          _data = new StoreData();


    /// <summary>
    /// Passes straight through to the stored field; the new value is kept only after the next save.
    /// </summary>
    internal string ADV_lastPole {
        get {
            
            return _data.adv_lastpole;
        }
        set {
            _data.adv_lastpole = value;
        }
    }

    #endregion

    #region management
    void Awake() {
        // Runs before the base Awake, so _data is already loaded when the base class's Awake runs.
        LoadData();
        base.Awake();
       


    }

    void LoadData() {
        string data = null;
        if( PlayerPrefs.HasKey( "SessionData" ) ) {
            data = PlayerPrefs.GetString( "SessionData" );
        }
        if( !string.IsNullOrEmpty(data) ) {
            
            try {
                // Any exception from decoding the stored string is handled by the catch below.
                _data = (StoreData)data.DESERIALIZE_SINGLE( ScriptExtensions.Compress.Coder );
                
            }
            catch{
                Debug.Log( "Error Read Player Data" );
                Debug.Log( "Damage data saved into \"SessionData Back\" string" );

                // Raises the numeric suffix until the name is free, so each damaged string gets
                // its own backup file and earlier backups are kept.
                int i = 0;
                while( File.Exists((Application.persistentDataPath + "/" + "0xC0F5" + "."+i.ToString("###"))) ) {
                    i++;
                }
                File.WriteAllText( Application.persistentDataPath + "/" + "0xC0F5" + "."+i.ToString("###"), data );

                // Also copies the damaged string to a second key and overwrites the main key, so
                // the next launch does not try to decode it again.
                PlayerPrefs.SetString( "SessionData Back", data );
                PlayerPrefs.SetString( "SessionData", null );
                PlayerPrefs.Save();
                _data = null;
            }
        }

        // Only the failed-decode path leaves null here; when no key exists, _data keeps the
        // instance from its field initializer.
        if( _data == null ) {
            _data = new StoreData();
        }

        // WAS_INIT is false for a default struct, such as on a fresh StoreData, so the constructor
        // fills in the default menu settings.
        if( !_data.MenuStates.WAS_INIT ) {
            _data.MenuStates = new MenuStatesStrcut( true );
        }



    }

    void AwakeManual() {
    }

    /// <summary>
    /// If a session is already open, this only schedules its close and returns; the caller must
    /// call again later to open inSession.
    /// </summary>
    internal void InitializeLevel( SessionData inSession ) {
        SessionLaunch = true;
        if( currentSessionData != null ) {
            EscapeCloseLevels();
            return;
        }

        currentSessionData = inSession;
        // Cleared before the first save, so this field of the session is never part of the saved
        // data.
        currentSessionData.SerializableDotBoxLevelData = null;

        SAVE_DATA_FAST();
        GameOver = false;

       
        switch( currentSessionData.sessionType ) {
        case SessionType.Adventure:
            break;
        case SessionType.FreeStyle:
            break;
        case SessionType.TimeChallange:
            break;
        case SessionType.Tournament:
            break;
        default:
            // Reached only for a session type not listed above, after the session has already been
            // stored and saved.
            throw new ArgumentOutOfRangeException();
        }




        EventsManager.get.OtherEvents.OnSessionOpen(this, currentSessionData );

        GameManager.get.LevelConstructor( this, currentSessionData );
   
    }
    /// <summary>
    /// Does nothing when no game is running; otherwise it closes the levels at once, which saves to
    /// file, and rebuilds them from the same currentSessionData.
    /// </summary>
    internal void RestartCurrent( ) {
        if( GameManager.get.currentGame.Count == 0 ) {
            return;
        }
        ImmidisatlyCloseLevels();

        EventsManager.get.OtherEvents.OnSessionOpen(this, currentSessionData);


        GameManager.get.LevelConstructor( this, currentSessionData );

    }
    /// <summary>
    /// The close is deferred to the next LateUpdate through MainManager, so the levels are not
    /// destroyed partway through the current frame.
    /// </summary>
    public void EscapeCloseLevels() {
        if( currentSessionData == null )
            return;

        MainManager.get.LateUpdateOneFrameAction += () => {
            // Checked again because the session can be cleared between scheduling and running; if
            // this is called twice in one frame, the second action finds null and does nothing.
            if( currentSessionData == null )
                return;

            ImmidisatlyCloseLevels();
            SessionLaunch = false;

            currentSessionData = null;
            MenuManager.get.isOpen = true;
        };
       

    }

    /// <summary>
    /// Needs at least one entry in GameManager.get.currentGame, because LINQ's Max throws
    /// InvalidOperationException on an empty sequence before any event or save takes place.
    /// </summary>
    private void ImmidisatlyCloseLevels( ) {

        LastTime = GameManager.get.currentGame.Select( g => g.GameTime ).Max();

        EventsManager.get.OtherEvents.OnSessionClose(this, null );
        GameManager.get.LevelDestructor ();


        SAVE_DATA_FILE();

        GameOver = false;
    }

    /// <summary>
    /// Needs currentSessionData to be set; only the PlayerPrefs save has an effect, because every
    /// listed case of the switch is empty.
    /// </summary>
    internal void WriteCurrentSession( GameAbstract winner ) {
        SAVE_DATA_FAST();


        switch (currentSessionData.sessionType) {
            case SessionType.Adventure:
                break;

           
            case SessionType.TimeChallange:
                break;

            case SessionType.FreeStyle:
                break;
        }
    }

    internal void SAVE_DATA_FULL() {
        SAVE_DATA_FILE();
    }
    /// <summary>
    /// Writes only the PlayerPrefs copy, encoded with the Coder setting; the file copy is not
    /// touched.
    /// </summary>
    internal void SAVE_DATA_FAST() {

        PlayerPrefs.SetString( "SessionData", _data.SERIALIZE_SINGLE( ScriptExtensions.Compress.Coder ) );
        PlayerPrefs.Save();

    }
    /// <summary>
    /// Does nothing at all while DebugManager.ERROR is true. Otherwise it writes the Coder encoding
    /// to PlayerPrefs and serializes a second time with CoderAndCompress for the file.
    /// </summary>
    void SAVE_DATA_FILE() {
        string mainFile = _data.SERIALIZE_SINGLE( ScriptExtensions.Compress.Coder );
        if( !DebugManager.ERROR ) {
            PlayerPrefs.SetString( "SessionData", mainFile );
            PlayerPrefs.Save();


            // The existing file is removed first, then written again in full.
            if( File.Exists( Application.persistentDataPath + "/" + "0xA671" + ".000" ) ) {
                File.Delete( Application.persistentDataPath + "/" + "0xA671" + ".000" );

            }

            File.WriteAllText( Application.persistentDataPath + "/" + "0xA671" + ".000", _data.SERIALIZE_SINGLE( ScriptExtensions.Compress.CoderAndCompress ) );
        }

    }

    [Serializable]
    private class StoreData {
        public StoreData() {
        }
#pragma warning disable 649
        [SerializeField]
        internal    MenuStatesStrcut                                                                          MenuStates;
        [SerializeField]
        internal    Dictionary<string,List<SessionDotBoxLevelData>  >                                         ADVENTUR_SessionLevelDataList  = new Dictionary<string, List<SessionDotBoxLevelData> >();
        [SerializeField]
        internal    Dictionary<GameType, Dictionary<Difficult, List<SessionDotBoxTimeChallangeLevelData> >>   TIMECHALLANGE_SessionLevelDataList = new Dictionary<GameType, Dictionary<Difficult, List<SessionDotBoxTimeChallangeLevelData> > >();
        [SerializeField]
        internal    SessionLevelSnapShot                                                                      ADVENTUR_SessionSnapShot;
        [SerializeField]
        internal    SessionLevelSnapShot                                                                      TOURNAMENT_SessionSnapShot;
        [SerializeField]
        internal    TournamentTable                                                                           TOURNAMENT_tableSnapshot;
        [SerializeField]
        internal    string                                                                                    adv_lastpole;
        [SerializeField]
        internal    Protection.intCS                                                                          reward;
        [SerializeField]
        internal LEVELSUP.LEVELSUP_DATA levelupdata;
#pragma warning restore 649

        [SerializeField]
        void InitTimeChallange( GameType gameType, Difficult diff ) {
            if( !TIMECHALLANGE_SessionLevelDataList.ContainsKey( gameType ) ) {
                TIMECHALLANGE_SessionLevelDataList.Add( gameType, new Dictionary<Difficult, List<SessionDotBoxTimeChallangeLevelData>>() );
            }
            if( !TIMECHALLANGE_SessionLevelDataList[gameType].ContainsKey( diff ) ) {
                TIMECHALLANGE_SessionLevelDataList[gameType].Add( diff, new List<SessionDotBoxTimeChallangeLevelData>() );
            }
        }

        /// <summary>
        /// Removes every non-winning entry, then every entry with the same size and goal as
        /// BEST[0], and then appends BEST. Example: three wins on 5x5 with goal 10 and one win on
        /// 6x6, then a BEST of two 5x5 goal 10 records, leaves the 6x6 entry plus the two new ones.
        /// Only BEST[0] is used for matching, so every entry of BEST is expected to share its size
        /// and goal.
        /// </summary>
        internal void SetGroupTimeChallangeRecord( GameType gameType, Difficult diff, SessionDotBoxTimeChallangeLevelData[] BEST ) {

            InitTimeChallange( gameType, diff );
            while( TIMECHALLANGE_SessionLevelDataList[gameType][diff].Any( s => !s.m_Win ) ) {
                TIMECHALLANGE_SessionLevelDataList[gameType][diff].Remove( TIMECHALLANGE_SessionLevelDataList[gameType][diff].First( s => !s.m_Win ) );
            }

            while (TIMECHALLANGE_SessionLevelDataList[gameType][diff].Any( s => s.SizeX == BEST[0].SizeX 
                                                                               &&      s.SizeY == BEST[0].SizeY 
                                                                               &&      s.goalTarget == BEST[0].goalTarget)) {
                TIMECHALLANGE_SessionLevelDataList[gameType][diff].Remove( TIMECHALLANGE_SessionLevelDataList[gameType][diff].First( s => s.SizeX == BEST[0].SizeX
                                                                                                            && s.SizeY == BEST[0].SizeY
                                                                                                            && s.goalTarget == BEST[0].goalTarget ));
            }


            TIMECHALLANGE_SessionLevelDataList[gameType][diff].AddRange( BEST );

        }

        /// <summary>
        /// Returns an empty array for a type or difficulty that has not been stored yet, without
        /// creating it, and otherwise only the winning entries.
        /// </summary>
        internal SessionDotBoxTimeChallangeLevelData[] GetTimeChallangeSessions( GameType gameType, Difficult diff ) {
            if (!TIMECHALLANGE_SessionLevelDataList.ContainsKey( gameType ) ) {
                return new SessionDotBoxTimeChallangeLevelData[0];
            }
            if( !TIMECHALLANGE_SessionLevelDataList[gameType].ContainsKey( diff ) ) {
                return new SessionDotBoxTimeChallangeLevelData[0];
            }

            return TIMECHALLANGE_SessionLevelDataList[gameType][diff].Where( s => s.m_Win ).ToArray();

        }
    }
    #endregion

    #region DOTBOX Session

    internal void SetGroupTimeChallangeRecord( GameType gameType, Difficult diff, SessionDotBoxTimeChallangeLevelData[]  BEST ) {
        _data.SetGroupTimeChallangeRecord( gameType, diff, BEST);
    }

    SessionDotBoxTimeChallangeLevelData[] GetTimeChallangeRecordAll( GameType gameType, Difficult diff ) {
        return _data.GetTimeChallangeSessions( gameType, diff );
    }
    /// <summary>
    /// Filters to one size and goal, groups by PlayerName, keeps each player's best record (lowest
    /// time, then fewest moves) and sorts those bests the same way. Example: A has (60 s, 20 moves)
    /// and (55 s, 30 moves), B has (55 s, 25 moves); the bests are A (55, 30) and B (55, 25), and
    /// the result is [B, A].
    /// </summary>
    internal SessionDotBoxTimeChallangeLevelData[] GetGroupTimeChallangeRecord( GameType gameType, Difficult diff, int sizeX, int sizeY, int GoalValue ) {

        SessionDotBoxTimeChallangeLevelData[] records = GetTimeChallangeRecordAll(gameType, diff);

        if( records.Length != 0 ) {
            records = records.Where( b => b.Compare( sizeX, sizeY, GoalValue ) ).ToArray();
        }

        IEnumerable<IGrouping<string, SessionDotBoxTimeChallangeLevelData>> q = from s in records
                                                                                where s.m_Win
                                                                                group s by s.PlayerName
            into g
                                                                                select g;


        List<SessionDotBoxTimeChallangeLevelData> retData = new List<SessionDotBoxTimeChallangeLevelData>();

        foreach( var item in q ) {
            var items =
                from s in item
                orderby s.m_Time.Get (), s.m_Moves.Get ()
                select s;

            retData.Add( items.First() );
        }

        return (
            from r in retData
            orderby r.m_Time.Get (), r.m_Moves.Get ()
            select r
            ).ToArray();
    }

    /// <summary>
    /// Returns null when nobody has a winning record for that size and goal, and otherwise the top
    /// entry of the sorted list.
    /// </summary>
    internal SessionDotBoxTimeChallangeLevelData GetBestTimeChallangeRecord( GameType gameType, Difficult diff, int sizeX, int sizeY, int GoalValue ) {
        SessionDotBoxTimeChallangeLevelData[] records = GetGroupTimeChallangeRecord(gameType, diff, sizeX, sizeY, GoalValue);
        if( records.Length == 0 ) {
            return null;
        }

        return records.First();
    }


    [Serializable]
    internal class SessionDotBoxLevelData {
#pragma warning disable 649
        [SerializeField]
        internal Protection.intCS m_Score;
        [SerializeField]
        internal Protection.intCS m_Time;
        [OptionalField]
        [SerializeField]
        internal Protection.intCS    m_Moves;
        [SerializeField]
        internal bool   m_Win;
#pragma warning restore 649

    }

    [Serializable]
    internal class SessionDotBoxTimeChallangeLevelData : SessionDotBoxLevelData {
        [SerializeField]
        internal string PlayerName;
        [SerializeField]
        internal int SizeX;
        [SerializeField]
        internal int SizeY;
        [SerializeField]
        internal int goalTarget;
        /// <summary>
        /// Packs the three values into one int. Example: SizeX 5, SizeY 6, goal 10 gives 6 + 500 +
        /// 100000 = 100506. The parts stay apart only while SizeY and SizeX are below 100.
        /// </summary>
        internal int Hash {
            get {
                return SizeY + SizeX * 100 + goalTarget * 10000;
            }
        }

        /// <summary>
        /// Matches on the exact size and goal only; the player and the result do not count.
        /// </summary>
        internal bool Compare( int sizex, int sizey, int goalTarget ) {
            return sizex == SizeX && sizey == SizeY && this.goalTarget == goalTarget;
        }
    }

    [Serializable]
    internal class SessionDotBoxMultyPlayerLevelData : SessionDotBoxLevelData {
        [SerializeField]
        internal string[] PlayerNames;


        [SerializeField]
        internal int GamePlayed;
    }
    #endregion
    #region TournamentLevelLogic
    [Serializable]
    internal class SessionLevelSnapShot {

#pragma warning disable 649
        [SerializeField]
        internal    string                 idTarget;

        [SerializeField]
        internal    List<List<object>>    data;
#pragma warning restore 649

    }
    [Serializable]
    internal class TournamentTable {
    }
    #endregion
    #region NEW MANAGER FUNCTION

    [Serializable]
    internal struct MenuStatesStrcut {
#pragma warning disable 649

        [SerializeField]
        internal bool                               WAS_INIT;

        [SerializeField]
        internal bool                               DEF_PlayVoice;
        [SerializeField]
        internal bool                               DEF_PlaySound;
        [SerializeField]
        internal bool                               DEF_PlayMusic;
        [SerializeField]
        internal int                                DEF_PlayerCountIndex;


        [SerializeField]
        internal Difficult               TC_Difficul;
        [SerializeField]
        internal int                     TC_SizeIndex;
        [SerializeField]
        internal int                     TC_Goal;


        [SerializeField]
        internal Difficult               FS_Difficul;
        [SerializeField]
        internal GoalType                FS_Goal;
        [SerializeField]
        internal int                     FS_SizeIndexX;
        [SerializeField]
        internal int                     FS_SizeIndexY;
        [SerializeField]
        internal int                     FS_GoalValIndex;
        [SerializeField]
        internal string                  FS_skinName;
        [SerializeField]
        internal string                  FS_mapUnique;

        [SerializeField]
        internal string[]                PLAYER_Names;
        [SerializeField]
        internal int[]                   PLAYER_DotsSkin;
        [SerializeField]
        internal int[][]                 PLAYERRotate;
        [SerializeField]
        internal ActivePlayersSortData[] activePlayers;

        [SerializeField]
        internal MapBonus?               FSMapBonus;

        [SerializeField]
        internal bool                    WAS_TO_ITEM;
        [SerializeField]
        internal bool                    WAS_TO_BRICK;

#pragma warning restore 649


        [SerializeField]
        public int ED_lastSize;
        [SerializeField]
        internal Protection.intCS version;
        /// <summary>
        /// The parameter does not change anything. The struct constructor assigns every field and
        /// then lets FillMissingDefaults build the arrays it left null.
        /// </summary>
        internal MenuStatesStrcut( bool setDeafault = true ) {
            WAS_INIT = true;

            DEF_PlayVoice = true;
            DEF_PlaySound = true;
            DEF_PlayMusic = true;
            DEF_PlayerCountIndex = 0;

            TC_Difficul = Difficult.Normal;
            TC_SizeIndex = 1;
            TC_Goal = 0;

            FS_Difficul = Difficult.Normal;
            FS_SizeIndexX = 1;
            FS_SizeIndexY = 1;
            FS_Goal = GoalType.Score;
            FS_GoalValIndex = 1;
            FS_mapUnique = string.Empty;
            FS_skinName = string.Empty;


            PLAYER_Names = null;
            PLAYER_DotsSkin = null;
            activePlayers = null;
            PLAYERRotate = null;
            FSMapBonus = null;

            WAS_TO_ITEM = false;
            WAS_TO_BRICK = false;

            ED_lastSize = 0;

            version = new Protection.intCS( 10000 );

            FillMissingDefaults(new StreamingContext());
        }

        [OnDeserialized]
        void FillMissingDefaults( StreamingContext sc ) {
            version = new Protection.intCS(10000);
           
            if( PLAYERRotate == null || PLAYERRotate.Length == 0 ) {
                // Row i gets i + 1 entries, so the lengths are 1 through 4. Row 0 keeps its
                // default 0, and rows 1 to 3 are set explicitly.
                PLAYERRotate = new int[4][];
                for( int i = 0; i < 4; i++ ) {
                    PLAYERRotate[i] = new int[i + 1];
                }
                PLAYERRotate[1][0] = 3;
                PLAYERRotate[1][1] = 1;

                PLAYERRotate[2][0] = 0;
                PLAYERRotate[2][1] = 2;
                PLAYERRotate[2][2] = 2;

                PLAYERRotate[3][0] = 0;
                PLAYERRotate[3][1] = 0;
                PLAYERRotate[3][2] = 2;
                PLAYERRotate[3][3] = 2;
            }

            // Builds 16 entries, where entry i holds i + 1 players and each player's PTRtoGlobal
            // is its own position; for example, entry 2 gets 0, 1, 2.
            if( activePlayers == null || activePlayers.Length < 16 ) {
                activePlayers = new ActivePlayersSortData[16];
                for( int i = 0; i < activePlayers.Length; i++ ) {
                    activePlayers[i] = new ActivePlayersSortData {
                        PlayersList = new ActivePlayers[i + 1]
                    };
                    for( int j = 0; j < activePlayers[i].PlayersList.Length; j++ ) {
                        activePlayers[i].PlayersList[j].PTRtoGlobal = (byte)j;
                    }
                }
            }

            if( PLAYER_Names == null || PLAYER_Names.Length < 16 ) {
                PLAYER_Names = new string[16];
                // Skins are rebuilt only together with the names: every value is 4 except indices
                // 1 and 3, which are 0. If the names array already has 16 entries, the skins are
                // left as stored.
                PLAYER_DotsSkin = Enumerable.Repeat( 4, 16 ).ToArray();
                PLAYER_DotsSkin[1] = PLAYER_DotsSkin[3] = 0;
                for( int i = 0; i < PLAYER_Names.Length; i++ ) {
                    // The new array holds only nulls, so every slot gets its default name.
                    PLAYER_Names[i] = CheckPlayerName( PLAYER_Names[i], i );
                }
            }

        }

        /// <summary>
        /// Null, empty or all-space names fall back to the default; any other name has only spaces
        /// trimmed, so "  Ann " becomes "Ann".
        /// </summary>
        internal string CheckPlayerName( string name, int player ) {

            if( !string.IsNullOrEmpty( name ) ) {
                if( !name.All( n => n == ' ' ) ) {
                    return name.Trim( ' ' );
                }
            }

            return GetDeafultPlayerName(player);
        }

        /// <summary>
        /// Indices 0 to 3 have fixed names; any other index gives "Player" followed by the number,
        /// for example "Player7".
        /// </summary>
        internal string GetDeafultPlayerName( int i ) {
            switch( i ) {
            case 0:
                return "Leonardo";
            case 1:
                return "Raphael";
            case 2:
                return "Michelangelo";
            case 3:
                return "Donatello";
            }

            return "Player" + i;
        }
    }

    [Serializable]
    private struct consume {
        #pragma warning disable 649

        [SerializeField]
        string ins;





        internal consume( string s ) {
            ins = s;
        }
#pragma warning restore 649
    }


    #endregion
    #region Actions

    internal MenuStatesStrcut MenuStates {
        get {
            return _data.MenuStates;
        }
        set {
            _data.MenuStates = value;
        }
    }

    /// <summary>
    /// Reads the stored reward through its explicit int conversion.
    /// </summary>
    internal int Reward( ) {
        return (int)_data.reward;
    }
    /// <summary>
    /// Overwrites the stored reward value and saves to PlayerPrefs right away.
    /// </summary>
    internal void Reward( Protection.intCS i ) {
        _data.reward.Set( (int)i );
        SAVE_DATA_FAST();
    }

    /// <summary>
    /// Creates the level-up data on first use but does not save it; SaveLevelUp is what stores it.
    /// </summary>
    internal LEVELSUP.LEVELSUP_DATA LoadLevelUp( ) {
        if( _data.levelupdata == null ) {
            _data.levelupdata = new LEVELSUP.LEVELSUP_DATA();
        }
        return _data.levelupdata;

    }
    internal void SaveLevelUp( LEVELSUP.LEVELSUP_DATA ld ) {
        _data.levelupdata = ld;
        SAVE_DATA_FAST();
    }

    #endregion

    #region GEneric

    /// <summary>
    /// Stores any object under its own PlayerPrefs key, separate from "SessionData"; GetData
    /// returns null when the key is absent.
    /// </summary>
    internal void SetData( string key, object ob, ScriptExtensions.Compress compress ) {
        PlayerPrefs.SetString( key, ob.SERIALIZE_SINGLE( compress ) );
        PlayerPrefs.Save();
    }
    internal object GetData( string key, ScriptExtensions.Compress compress ) {
        if( !PlayerPrefs.HasKey( key ) ) {
            return null;
        }
        return PlayerPrefs.GetString( key ).DESERIALIZE_SINGLE( compress );
    }

    #endregion


    #region Test

    /// <summary>
    /// Returns without any change if the item is already recorded or is not in IDs. Otherwise it
    /// records the item through Store and then changes money by the item's amount.
    /// </summary>
    public void Consume( string item ) {
        string[] res = null;
        string str = Store.get.GetIds();

        // When Store returns this exact string, nothing is decoded and the record list is treated
        // as empty.
        if( str != "Init Ids" ) {
            res = ( (InAppStr)str.DESERIALIZE_SINGLE( ScriptExtensions.Compress.Compress ) ).strs;
        }

        if( res != null ) {
            // Membership is tested on serialized strings, so it depends on new consume(item)
            // producing the same string each time.
            if( res.Contains( new consume(item).SERIALIZE_SINGLE(ScriptExtensions.Compress.Compress) ) ) {
                return;
            }
        }


        if( !IDs.Contains( item ) ) {
            return;
        }

        if( res == null ) {
            res = new string[0];
        }
        ArrayUtility.Add( ref res, new consume(item).SERIALIZE_SINGLE(ScriptExtensions.Compress.Compress) );
        Store.get.SetIds( new InAppStr {
            strs = res
        }.SERIALIZE_SINGLE( ScriptExtensions.Compress.Compress ) );


        // Index 0, 1 or 2 becomes 3, 5 or 7 calls; any higher index keeps its own value as the
        // count. Example: the item at index 1 gives five calls of 1000.
        int AR = ArrayUtility.IndexOf( IDs, item );
        switch( AR ) {
        case 0: AR = 3; break;
        case 1: AR = 5; break;
        case 2: AR = 7; break;
        }
        // The delegate is fetched once and then called AR times.
        Action<int> res1 = Store.get.OffsetMoneyM100( Store.get );
        for( int i = 0; i < AR; i++ )
            res1 (1000);
    }

    /// <summary>
    /// Undoes Consume: it needs the item to be both recorded and in IDs, removes the record and
    /// makes the same number of calls with -1000.
    /// </summary>
    public void DeConsume( string item ) {
        string[] res = null;
        string str = Store.get.GetIds();

        if( str != "Init Ids" ) {
            res = ( (InAppStr)str.DESERIALIZE_SINGLE( ScriptExtensions.Compress.Compress ) ).strs;
        }

        if( res == null || !res.Contains( new consume(item).SERIALIZE_SINGLE(ScriptExtensions.Compress.Compress) ) ) {
            return;
        }

        if( !IDs.Contains( item ) ) {
            return;
        }

                
        ArrayUtility.Remove( ref res, new consume (item).SERIALIZE_SINGLE (ScriptExtensions.Compress.Compress));
        Store.get.SetIds( new InAppStr {
            strs = res
        }.SERIALIZE_SINGLE( ScriptExtensions.Compress.Compress ) );


        int AR = ArrayUtility.IndexOf( IDs, item );
        switch( AR ) {
        case 0: AR = 3; break;
        case 1: AR = 5; break;
        case 2: AR = 7; break;
        }
        Action<int> res1 = Store.get.OffsetMoneyM100( Store.get );
        for( int i = 0; i < AR; i++ )
            res1 (-1000);

    }

    /// <summary>
    /// Uses the same checks as Consume: true only when the item is not recorded yet and is listed
    /// in IDs.
    /// </summary>
    public bool AllowConsume( string item ) {
        string[] res = null;
        string str = Store.get.GetIds();

        if( str != "Init Ids" ) {
            res = ( (InAppStr)str.DESERIALIZE_SINGLE( ScriptExtensions.Compress.Compress ) ).strs;
        }

        if( res != null && res.Contains( new consume(item).SERIALIZE_SINGLE(ScriptExtensions.Compress.Compress) ) ) {
            return false;

        }

        if( !IDs.Contains( item ) ) {
            return false;
        }

        return true;
    }


    /// <summary>
    /// True only when the item is listed in IDs and is currently recorded, which are the conditions
    /// DeConsume needs.
    /// </summary>
    public bool AllowDeConsume( string item ) {
        string[] res = null;
        string str = Store.get.GetIds();

        if( str != "Init Ids" ) {
            res = ( (InAppStr)str.DESERIALIZE_SINGLE( ScriptExtensions.Compress.Compress ) ).strs;
        }

        if( !IDs.Contains( item ) ) {
            return false;
        }

        if( res != null && res.Contains( new consume (item).SERIALIZE_SINGLE (ScriptExtensions.Compress.Compress))  ) {
            return true;

        }

        return false;
    }
    #endregion
}
