// ==============  UIDotsBox ==============

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

/// <summary>
/// Runs the in-game HUD for the dots game in TargetGame. It tracks score, the combo multiplier,
/// health, moves, goal counters and the limited left/right bomb and rotate charges, and shows them
/// through texts, animators and pooled particles. OnClone attaches session-wide handlers.
/// OnLevelsPreCache then sets the HUD up for the level (back limit, multiplayer rows, skin) and
/// attaches per-game handlers. Gameplay calls BlastLine or UseScoredExplosion, which feed AddScore
/// and CompleteBlast, and most state changes end by raising OnUIUpdate to refresh buttons. Update
/// and LateUpdate animate the shown values, while GameUpdate, run through ManualUpdate, advances
/// the no-move countdown and bomb cooldowns.
/// </summary>
class UIDotsBox : UIAbstract
{
    // -------------- SET PARAMS --------------
    //  ------   GUI   --------
    public GameObject[] MultyPlayerDisable;
    /// <summary>
    /// Activated by BlastLine only while comboMulty is above 2, and hidden again by each level
    /// precache.
    /// </summary>
    public AudioSource ComboDownAudio;
    /// <summary>
    /// Each transform holds one child per skin. OnLevelsPreCache deactivates all children and
    /// activates the child at skinEnum (0 to 3), so every entry needs at least four children.
    /// </summary>
    public Transform[] UI_SKINS;
    /// <summary>
    /// Shows the temporary "x" bonus set by SetAdditionalMulty. Its timeout callback puts
    /// additionalMulty back to 1.
    /// </summary>
    public EffectTimeOut AdditionalMulty;
    /// <summary>
    /// Pops up the score gained during one frame; LateUpdate feeds it from cacheScore.
    /// </summary>
    public EffectTimeOut ScoreAddValue;
    /// <summary>
    /// Pops up the moves gained during one frame from cacheMoves, unless disableMoves is set.
    /// </summary>
    public EffectTimeOut MovesAddValue;
    /// <summary>
    /// Rows for the other players. OnLevelsPreCache picks which rows are active from the player
    /// count, and Update fills active rows in order, skipping the current player.
    /// </summary>
    public PLAYER_LINE[] MultiPlayers_lines;
    public GameObject[] CombosObject;
    public Animator PlayTouchDisablerObject;
    public GameObject EXTENSION_PARENT;
    public Text AlertText;
    /// <summary>
    /// Index 1 must carry ADD_ONDOT_ITEMS and index 2 must carry RAGE, because Awake and OnClone
    /// fetch them by position. Every entry receives LevelCacheCompleted on precache.
    /// </summary>
    public GameExtension_Abstract[] CallonLevelCache;
    public UI_FieldExtension ui_fieldExtension;
    public GameObject DecorationGrid;
    /// <summary>
    /// Bomb drag sources. OnClone wires them to SendBombLeft/SendBombRight with a five-cell cross
    /// pattern.
    /// </summary>
    public CellDragger BombLeftDragger;
    public CellDragger BombRightDragger;
    /// <summary>
    /// Center dragger whose send, down, update and post-action events are routed to
    /// ADD_ONDOT_ITEMS, with no direction pattern.
    /// </summary>
    public CellDragger CenterDragger;
    public UIscaler uiscaler;
    public Animator LineLengAnimator;
    public ReadyDisplay readyDispley;
    public MissionReady readyMission;
    public GameObject LOST;
    public GameObject WIN;
    public Camera TargetCamera;
    /// <summary>
    /// Assigning this field directly bypasses the property setter and leaves GameDotsBox unset, so
    /// assign through TargetGame.
    /// </summary>
    public GameAbstract _TargetGame;
    /// <summary>
    /// Typed view of TargetGame set by the property setter; it is null when the game is not a
    /// GameDotsBox.
    /// </summary>
    GameDotsBox GameDotsBox;
    public GameObject BLOCK;
    /// <summary>
    /// One text per LastChance entry from GoalManager; Update hides the surplus texts.
    /// </summary>
    public Text[] GOAL_LEFT;
    public Text TIME_LEFT;
    public LineDirSelector LineDirections;
    public ParticleSystem Parts_AppearUI;
    public ADV_starField starField;
    /// <summary>
    /// Copied from the created level. OnLockGrid ends the game on zero health only when this is
    /// true.
    /// </summary>
    internal bool allowLost;

    public Animator comboAnimator;
    public Text Score_text, Time_text,Combo_text, Moves_text, MovesLabel_text, GoalText;

    public HealthDots HealthBar;
    public ButtonOverride ButtonrDestroyRight, ButtonDestroyLeft;
    public ButtonOverride ButtonRotateLeft, ButtonRotateRight;
    public OprtimizeButtons OptyDestroyRight, OptyDestroyLeft, OptyRotateLeft, OptyRotateRight;

    /// <summary>
    /// Authoritative score. It is saved, raised with OnUpdateScore and written to the multiplayer
    /// values for score and time goals.
    /// </summary>
    internal Protection.floatCS memoryScore = new Protection.floatCS(0);
    /// <summary>
    /// Displayed score that Update moves toward memoryScore each frame, so the score counter rolls
    /// up instead of jumping.
    /// </summary>
    internal Protection.floatCS m_screenScore = new Protection.floatCS(0);

    public GameObject partic_HugeBlast;
    /// <summary>
    /// Ring of 20 blast particles created in AwakeManual and handed out by GetGamePartics.
    /// </summary>
    ParticleSystem[] gameBlastPartics;
    int gameParticsPTR = 0;
    public GameObject ScreenScore_prefab;
    /// <summary>
    /// Ring of 20 floating score texts created in AwakeManual and handed out by GetScreenText.
    /// </summary>
    ScreenText[] screenText;
    int screenTextPTR = 0;
    /// <summary>
    /// Combo multiplier, kept between 1 and 5 by BlastLine and reset to 1 through ChangeCombo.
    /// </summary>
    internal Protection.intCS comboMulty = new Protection.intCS(1);
    /// <summary>
    /// Longest line blasted during the current combo. A later line must be longer to raise the
    /// combo; the value is reset to 0 whenever the combo returns to 1.
    /// </summary>
    Protection.intCS comboPrevLeng = new Protection.intCS(0);
    /// <summary>
    /// Shadow value kept equal to comboMulty minus 5. If the ChangeCombo getter finds them out of
    /// step, it resets the combo to 1. The starting -5 does not match the starting multiplier of 1,
    /// so the first read resets it into step.
    /// </summary>
    int checkCombo = -5;
    internal ADD_ONDOT_ITEMS addOnDotItem;
    internal RAGE rage;
    bool wasAwake = false;
    public GameObject BackWarning;
    /// <summary>
    /// Single-slot goal counters. Goal events subtract their counts from these, ResetCounts zeroes
    /// them, and they are shown as the goal amount.
    /// </summary>
    internal Protection.intCS[] DestrAmmount = new Protection.intCS[1];
    internal Protection.intCS[] ClearAmmount = new Protection.intCS[1];
    internal Protection.intCS[] SupplyAmmount = new Protection.intCS[1];
    /// <summary>
    /// Limit of the back goal: a number of moves, seconds or dots, depending on goalback.
    /// </summary>
    Protection.intCS backValue;
    Protection.intCS starBackLimit;
    /// <summary>
    /// Star threshold. The second star needs at least half of it left over and the third star needs
    /// all of it.
    /// </summary>
    Protection.intCS starBackBest;
    /// <summary>
    /// True only when the map defines a goalBack and a non-zero goalBackValue.
    /// </summary>
    internal bool enableBack=false;
    GoalBack goalback;
    /// <summary>
    /// When true, LateUpdate discards gained moves instead of showing them, for layouts where the
    /// moves slot shows something else.
    /// </summary>
    bool disableMoves=false;
    GoalType goal;
    VectorI cell;
    float h, s, v;
    /// <summary>
    /// True for score and time goals, whose multiplayer value is the score itself.
    /// </summary>
    bool writeScore;
    /// <summary>
    /// Gains collected within one frame; LateUpdate shows them once and clears them.
    /// </summary>
    float cacheScore;
    float cacheMoves;
    /// <summary>
    /// Temporary multiplier. It enters the line score as (value - 1), so the resting value of 1
    /// adds nothing.
    /// </summary>
    Protection.intCS additionalMulty = new Protection.intCS(1);
    public GameObject RedAlertPlane;
    /// <summary>
    /// Only the length, 3, is read. It acts as the per-dot score factor in BlastLine and as the
    /// per-hit score of the collapse explosion.
    /// </summary>
    readonly float[] lineCost = new float[3];
    /// <summary>
    /// Set by Update to blink on and off after five seconds without a blast.
    /// </summary>
    internal bool NeedHelp=false;
    private Vector3 particPos; 
    /// <summary>
    /// -1 means no blast has happened since the session started, which keeps NeedHelp false.
    /// </summary>
    float lastBlastTime = -1;
    /// <summary>
    /// Seconds spent in the no-move state. GameUpdate fills it toward maxLifeWait and reaching that
    /// limit costs a health point.
    /// </summary>
    internal float NoLifeTime = 0;
    /// <summary>
    /// Reused argument object for OnUpdateScore, so each score change avoids a new allocation.
    /// </summary>
    EventArgs1 tempArgs = new EventArgs1();
    // -------------- DotsSelect --------------
    public GameAbstract TargetGame
    {
        get { return _TargetGame;}
        // Keeps GameDotsBox in sync with the assigned game.
        set { _TargetGame = value; GameDotsBox = value as GameDotsBox; }
    }
    /// <summary>
    /// Remaining bomb cooldown in seconds per side; 0 means the bomb is ready.
    /// </summary>
    Protection.floatCS DST_R_time;
    Protection.floatCS DST_L_time;
    /// <summary>
    /// Full cooldown length per side, used to restart the cooldown and as the divisor for the
    /// cooldown animator.
    /// </summary>
    Protection.floatCS DST_R_timeREF;
    Protection.floatCS DST_L_timeREF;
    /// <summary>
    /// Charges left on each side, shown on the buttons and restored from the REF values by
    /// ResetBottomDock.
    /// </summary>
    Protection.intCS ROT_L_count;
    Protection.intCS ROT_R_count;
    Protection.intCS DST_L_count;
    Protection.intCS DST_R_count;

    /// <summary>
    /// Charges each side starts with. A value of -1 marks an unlimited side, whose Send methods
    /// skip the decrement.
    /// </summary>
    Protection.intCS ROT_L_countREF;
    Protection.intCS ROT_R_countREF;
    Protection.intCS DST_L_countREF;
    Protection.intCS DST_R_countREF;
    /// <summary>
    /// Blasts and bonus moves counted this level; it is also the used amount for the Moves back
    /// goal.
    /// </summary>
    Protection.intCS Moves_count;
    Protection.intCS health = new Protection.intCS(1);
    internal int Health { get { return health; } }
    /// <summary>
    /// Clones the UI particle under the blast parent at the given position, with z forced to 0 so
    /// it sits on the canvas plane, and destroys it once its main duration ends.
    /// </summary>
    internal void PlayUIParticles(Vector3 worldPostiion)
    {
        ParticleSystem partic;
        partic=ScriptExtensions.CanvasInstantiate(Parts_AppearUI.gameObject, TargetGame, worldPostiion, 
            Parts_AppearUI.transform.rotation, partic_HugeBlast.transform.parent).GetComponent<ParticleSystem>();
        particPos = partic.transform.position;
        particPos.z = 0;
        partic.transform.position = particPos;
        partic.gameObject.SetActive(true);
        partic.Play();
        Destroy(partic.gameObject, partic.main.duration);
    }
    DifficultStruct currentDifficult { get { return GameDotsBox.currentDifficult; } }

    /// <summary>
    /// A bomb side is usable only after its cooldown has run out and while it still has charges;
    /// the unlimited value -1 counts as having charges.
    /// </summary>
    override internal bool ButtonDestroyLeft_Allow{get{return DST_L_time == 0 && DST_L_count != 0; }}
    override internal bool ButtonrDestroyRight_Allow{get{return DST_R_time == 0 && DST_R_count != 0;}}
    override internal bool ButtonrRotateLeft_Allow { get { return ROT_L_count != 0; } }
    override internal bool ButtonrRotateRight_Allow { get { return ROT_R_count != 0; } }
    internal int Moves { get { return Moves_count; } }
    /// <summary>
    /// The pointer is advanced before indexing, so the first call returns index 1. Once 20 calls
    /// have been made, an instance is handed out again even if it is still playing.
    /// </summary>
    internal ParticleSystem GetGamePartics { get { gameParticsPTR = ++gameParticsPTR % gameBlastPartics.Length; return gameBlastPartics[gameParticsPTR]; } }
    /// <summary>
    /// Same ring scheme as GetGamePartics, applied to the floating score texts.
    /// </summary>
    internal ScreenText GetScreenText{ get { screenTextPTR = ++screenTextPTR % screenText.Length; return screenText[screenTextPTR]; } }

    /// <summary>
    /// Writes ten values in a fixed order that Load reads back by position; changing this order
    /// requires the same change in Load.
    /// </summary>
    public override List<object> Save()
    {
        List<object> saveLine = new List<object>();
        saveLine.Add(memoryScore);	// 0
        saveLine.Add(health);			// 1  
        saveLine.Add(comboMulty);		// 2

        saveLine.Add(DST_L_time);		// 3 
        saveLine.Add(DST_R_time);		// 4
        saveLine.Add(DST_L_count);	// 5
        saveLine.Add(DST_R_count);	// 6

        saveLine.Add(ROT_L_count);	// 7
        saveLine.Add(ROT_R_count);	// 8
        saveLine.Add(Moves_count);	// 9

        return saveLine;
    }
    /// <summary>
    /// Reads the list in the exact order written by Save. The trailing index comments must stay
    /// aligned with Save's.
    /// </summary>
    public override void Load(List<object> loadLine)
    {
        int ptr = 0;
        memoryScore.Set((float)loadLine[ptr++]);   // 0
        health.Set((int)loadLine[ptr++]);          // 1
        comboMulty.Set((int)loadLine[ptr++]);      // 2

        DST_L_time.Set((float)loadLine[ptr++]);    // 3
        DST_R_time.Set((float)loadLine[ptr++]);    // 4
        DST_L_count.Set((int)loadLine[ptr++]);     // 5
        DST_R_count.Set((int)loadLine[ptr++]);     // 6

        ROT_L_count.Set((int)loadLine[ptr++]);    // 7
        ROT_R_count.Set((int)loadLine[ptr++]);    // 8
        Moves_count.Set((int)loadLine[ptr++]);    // 9


    }
    /// <summary>
    /// Raises the game's OnUIUpdate, which reaches OnUIUpdate below once OnLevelsPreCache has
    /// attached it.
    /// </summary>
    public override void Refresh()
    {
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
    }

    /// <summary>
    /// Interactable states come from the Allow properties. Each counter text is rewritten, and its
    /// first animator pulsed, only when the shown text differs from the count, so the pulse plays
    /// once per change.
    /// </summary>
    private void OnUIUpdate(object sender, EventArgs eventArgs)
    {
        OptyDestroyLeft.interactable = ButtonDestroyLeft_Allow;
        OptyDestroyRight.interactable = ButtonrDestroyRight_Allow;
        OptyRotateLeft.interactable = ButtonrRotateLeft_Allow;
        OptyRotateRight.interactable = ButtonrRotateRight_Allow;

        if (ButtonrDestroyRight.texts[0].text != DST_R_count)
        {
            ButtonrDestroyRight.texts[0].text = DST_R_count;
            ButtonrDestroyRight.animators[0].Play(0);
        }
        if (ButtonDestroyLeft.texts[0].text != DST_L_count)
        {
            ButtonDestroyLeft.texts[0].text = DST_L_count;
            ButtonDestroyLeft.animators[0].Play(0);
        }
        if (ButtonRotateLeft.texts[0].text != ROT_L_count)
        {
            ButtonRotateLeft.texts[0].text = ROT_L_count;
            ButtonRotateLeft.animators[0].Play(0);
        }
        if (ButtonRotateRight.texts[0].text != ROT_R_count)
        {
            ButtonRotateRight.texts[0].text = ROT_R_count;
            ButtonRotateRight.animators[0].Play(0);
        }
        HealthBar.SetHealth(health);
	}
    /// <summary>
    /// Hides the popups and caches the two extensions by their fixed indexes. AwakeManual runs here
    /// only when MainManager is already initialised; otherwise it has to be called later.
    /// </summary>
    internal void Awake()
    {
        AdditionalMulty.gameObject.SetActive(false);	
        ScoreAddValue.gameObject.SetActive(false);
        MovesAddValue.gameObject.SetActive(false);
        addOnDotItem = CallonLevelCache[1].GetComponent<ADD_ONDOT_ITEMS>();
        rage = CallonLevelCache[2].GetComponent<RAGE>();

        if (MainManager.wasInit)
        {
            AwakeManual();
        }
    }
    /// <summary>
    /// wasAwake makes repeated calls do nothing until OnSessionClose clears it, so the pools are
    /// built once per session.
    /// </summary>
    internal void AwakeManual()
    {
        if (wasAwake)
            return;
        wasAwake = true; OptyDestroyLeft.uimanager = OptyRotateLeft.uimanager = OptyRotateRight.uimanager = OptyDestroyRight.uimanager = this;
        ScriptExtensions.SetActiveFix(ButtonDestroyLeft.animators[1].gameObject, true, true);
        ScriptExtensions.SetActiveFix(ButtonrDestroyRight.animators[1].gameObject, true, true);
        // Animator speed 0 stops playback on its own; GameUpdate sets the cooldown frame directly
        // each tick.
        ButtonDestroyLeft.animators[1].Speed = 0;
        ButtonrDestroyRight.animators[1].Speed = 0;

        LOST.gameObject.SetActive(false);
        WIN.gameObject.SetActive(false);
        BLOCK.gameObject.SetActive(false);

        // Each clone is made from the game's MiniGameBlast template, then its root is reparented
        // beside the template with the template's scale. The ParticleSystem lives on child 0, so
        // positioning code moves the parent.
        gameBlastPartics = new ParticleSystem[20];
        for (int i = 0; i < 20; i++)
        {
            gameBlastPartics[i] = Instantiate(TargetGame.GetPartics[worldPartics.MiniGameBlast]).transform.GetChild(0).GetComponent<ParticleSystem>();
            gameBlastPartics[i].transform.parent.SetParent(TargetGame.GetPartics[worldPartics.MiniGameBlast].transform.parent, false);
            gameBlastPartics[i].transform.parent.localScale = TargetGame.GetPartics[worldPartics.MiniGameBlast].transform.localScale;
            gameBlastPartics[i].transform.parent.gameObject.SetActive(true);
        }

        // Twenty score texts are cloned next to the prefab with its scale; they stay inactive
        // until ScreenText.Enable shows one.
        int screenTextLenght = 20;
        screenText = new ScreenText[screenTextLenght];
        for (int i = 0; i < screenTextLenght; i++)
        {
            screenText[i] = Instantiate(ScreenScore_prefab).GetComponent<ScreenText>();
            screenText[i].transform.SetParent(ScreenScore_prefab.transform.parent, false);
            screenText[i].transform.localScale = ScreenScore_prefab.transform.localScale;
        }
    }
    /// <summary>
    /// Detaches the session-wide handlers and the game's OnLocalGameEnd handler. OnSessionClose
    /// also calls this method.
    /// </summary>
    void OnDestroy()
    {
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
        StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache -= OnLevelsPreCache;
        if (TargetGame)
        {
            TargetGame.EVENTS.GameEvents.OnLocalGameEnd -= OnLocalGameEnd;
        }
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsLoaded -= OnAllLevelsLoaded;
    }
    /// <summary>
    /// Each subscription is removed before it is added, so calling OnClone again leaves a single
    /// handler per event.
    /// </summary>
    public void OnClone()
    {
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose -= OnSessionClose;
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;

        TargetGame.EVENTS.GameEvents.OnLocalGameEnd -= OnLocalGameEnd;
        TargetGame.EVENTS.GameEvents.OnLocalGameEnd += OnLocalGameEnd;
    
        StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache -= OnLevelsPreCache;
        StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache += OnLevelsPreCache;

        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsLoaded -= OnAllLevelsLoaded;
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsLoaded += OnAllLevelsLoaded;

        BombLeftDragger.Initialize(TargetGame); BombRightDragger.Initialize(TargetGame);    CenterDragger.Initialize(TargetGame);
        BombLeftDragger.OnSend -= SendBombLeft; BombLeftDragger.OnSend += SendBombLeft;     BombLeftDragger.DIRS = VectorI.CROSS_DIR_5;
        BombRightDragger.OnSend -= SendBombRight; BombRightDragger.OnSend += SendBombRight; BombRightDragger.DIRS = VectorI.CROSS_DIR_5;

        // The center dragger forwards its whole input cycle to the cached ADD_ONDOT_ITEMS
        // extension.
        var ADD_ONDOT_ITEMS=CallonLevelCache[1].GetComponent<ADD_ONDOT_ITEMS>();
        CenterDragger.OnSend -= ADD_ONDOT_ITEMS.OnCenterSend;       CenterDragger.OnSend += ADD_ONDOT_ITEMS.OnCenterSend;
        CenterDragger.onDown.OnDown -= ADD_ONDOT_ITEMS.OnCenterDown;CenterDragger.onDown.OnDown += ADD_ONDOT_ITEMS.OnCenterDown;
        CenterDragger.OnUpdate -= ADD_ONDOT_ITEMS.OnCellDraggerUpdate;CenterDragger.OnUpdate += ADD_ONDOT_ITEMS.OnCellDraggerUpdate;
        CenterDragger.OnPostAction -= ADD_ONDOT_ITEMS.OnCellDraggerPostAction; CenterDragger.OnPostAction += ADD_ONDOT_ITEMS.OnCellDraggerPostAction;
        CenterDragger.DIRS = null;
    }
    /// <summary>
    /// Responds only when the event is for this game. Player count and map parameters decide which
    /// HUD parts show.
    /// </summary>
    void OnLevelsPreCache(object preCacheSender, EventTargetGame preCacheLevel)   
    {
        if (preCacheLevel.targetGame != TargetGame)
            return;
        bool Mutiplayer = preCacheLevel.targetGame.currentSession.PlayersCount > 1;
        foreach (var item in MultyPlayerDisable) { item.gameObject.SetActive(!Mutiplayer); }
        readyMission.gameObject.SetActive(false); readyMission.BlockButton.gameObject.SetActive(false);
        MapParamsStruct maparams = GameDotsBox.map.MapParamsStruct;
        // A back goal exists only when both the type and a non-zero limit are set.
        enableBack = maparams.goalBack != null && maparams.goalBackValue != 0;
        MovesLabel_text.text = StaticField<TextManager>.get.MOVES; disableMoves = false;

        if (enableBack)
        {
            goalback = maparams.goalBack.Value;
            backValue.Set(maparams.goalBackValue);
            starBackLimit.Set(GameDotsBox.currentSession.starLimitVal);
            starBackBest.Set(GameDotsBox.currentSession.starBestVal);

            // With a Moves or Dots back goal, the moves slot shows elapsed time or the goal amount
            // instead; with Dots, move gains are also suppressed.
            if (goalback == GoalBack.Moves || goalback == GoalBack.Dots)
            {
                switch (maparams.goal[0])
                {
                    case GoalType.Score: case GoalType.Time: MovesLabel_text.text = StaticField<TextManager>.get.TIME_TEXT; break;
                    case GoalType.Supply: case GoalType.Destroy: case GoalType.Cleaning: MovesLabel_text.text = StaticField<TextManager>.get.AMOUNT; break; 
                }
                if(goalback== GoalBack.Dots)
                {
                    disableMoves = true;
                }
            }
            // With a Time back goal and an object goal, the moves slot shows the amount left and
            // move gains are suppressed.
            if (goalback == GoalBack.Time)
            {
                switch (maparams.goal[0])
                {
                    case GoalType.Score: case GoalType.Time: break;
                    case GoalType.Supply: case GoalType.Destroy: case GoalType.Cleaning: MovesLabel_text.text = StaticField<TextManager>.get.AMOUNT; disableMoves = true; break;
                }
            }
        }
        BackWarning.gameObject.SetActive(false);
        ComboDownAudio.gameObject.SetActive(false);
        LOST.SetActive(false); WIN.SetActive(false); BLOCK.SetActive(false);
        
        // Per-game handlers are attached here, so UI refreshes, goal counters and grid locks take
        // effect only after a level has been precached.
        TargetGame.EVENTS.GameEvents.OnLockGrid += OnLockGrid; TargetGame.EVENTS.GameEvents.LineIsShort += LineIsShort;
        TargetGame.EVENTS.GameEvents.OnBombLine_USE += OnBombLineUse; TargetGame.EVENTS.GameEvents.OnUIUpdate += OnUIUpdate;
        TargetGame.EVENTS.GameEvents.OnLevelCreated += OnLevelCreated;
        TargetGame.EVENTS.GoalEvents.OnCleanTargetBG += OnCleanTargetBg; TargetGame.EVENTS.GoalEvents.OnDamageTargetDot += OnDamageTargetDot; TargetGame.EVENTS.GoalEvents.OnPushTargetSupply += OnPushTargetSupply;

        // Only the first goal of the map drives the HUD.
        goal = maparams.goal[0]; writeScore = goal == GoalType.Score || goal == GoalType.Time;
        StaticField<GameManager>.get.MultiPlayers_names[preCacheLevel.targetGame.currentSession.currentPlayerIndex] = preCacheLevel.targetGame.currentSession.GetPlayerName;
        foreach (var item in MultiPlayers_lines) { item.gameObject.SetActive(false); }
        // Two players show the middle row, three players show the outer two rows, four players
        // show every row, and any other count shows none.
        switch (preCacheLevel.targetGame.currentSession.PlayersCount)
        {
            case 2:
                MultiPlayers_lines[1].gameObject.SetActive(true); break;
            case 3:
                MultiPlayers_lines[0].gameObject.SetActive(true);
                MultiPlayers_lines[2].gameObject.SetActive(true);
                break;
            case 4:
                foreach (var item in MultiPlayers_lines) { item.gameObject.SetActive(true); }
                break;
        }

        LineLengAnimator.enabled = true;
        // ResetCounts must run before the extensions' LevelCacheCompleted and before any blast,
        // since it sets charges, health and counters from the current difficulty.
        ResetCounts();
        foreach (var item in CallonLevelCache) { item.LevelCacheCompleted(TargetGame); }
        foreach (Transform item in UI_SKINS) { for (int i = 0; i < item.childCount; i++) { item.GetChild(i).gameObject.SetActive(false); } }
        // Skin index: 0 for FreeStyle and for non-final tournament rounds, 1 for final rounds and
        // most adventure maps, 2 for time challenge and the TIME_electric environment, 3 for
        // ADV_egypet.
        int skinEnum = 0;
        switch (preCacheLevel.targetGame.currentSession.sessionType)
        {
            case SessionType.Adventure:
                switch(StaticField<MapDataManager>.get.GetSkin(preCacheLevel.targetGame.map.Skin).SkinEnveroment)
                {
                    case SkinEnveromentType.TIME_electric:
                        skinEnum = 2; break;
                    case SkinEnveromentType.ADV_egypet:
                        skinEnum = 3; break;
                    default:
                        skinEnum = 1; break;
                }
                break;
            case SessionType.FreeStyle: break;
            case SessionType.TimeChallange: skinEnum = 2; break;
            case SessionType.Tournament: if (preCacheLevel.targetGame.currentSession.finalRound) skinEnum = 1; break;
            // Any other session type throws rather than falling back to a default skin.
            default: throw new ArgumentOutOfRangeException();
        }
        foreach (Transform item in UI_SKINS) { item.GetChild(skinEnum).gameObject.SetActive(true); }
        foreach (var item in GetComponentsInChildren<UISkinColorizer>(true)) { item.SetSkin(skinEnum); }
    }
    /// <summary>
    /// Publishes the starting goal amount for the current player, refreshes the UI and, for
    /// adventure sessions, sets up the star bar and the mission card.
    /// </summary>
    void OnAllLevelsLoaded(object sender, EventArgs eventArgs)
    {
        goal = TargetGame.map.MapParamsStruct.goal[0];
        switch (goal)
        {
            case GoalType.Supply: StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = SupplyAmmount[0].ToString(); break;
            case GoalType.Destroy: StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = DestrAmmount[0].ToString(); break;
            case GoalType.Cleaning: StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = ClearAmmount[0].ToString(); break;
        }


        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
        starField.gameObject.SetActive(false);
        if (TargetGame.currentSession.sessionType == SessionType.Adventure)
        {
            if (enableBack)
            {
                if (starBackBest != 0)
                {
                    starField.gameObject.SetActive(true);
                    // The thresholds are fractions of backValue. For example, starBackBest 20 and
                    // backValue 30 give 0.05, about 0.33 and about 0.67.
                    starField.Initialize(new float[3] { 0.05f, starBackBest / 2 / (float)backValue, starBackBest / (float)backValue });
                }
            }
            // Time goals show no mission card.
            if (goal != GoalType.Time)
            {
                string missionText = string.Empty;
                switch (goal)
                {
                    // string.Replace swaps every '0' character in the localized template for the
                    // goal value, not just a single placeholder.
                    case GoalType.Score: missionText += StaticField<TextManager>.get.ADV_GOAL_Score; missionText = missionText.Replace("0", StaticField<GoalManager>.get.GetGoalValueStringByValue(goal, TargetGame.map.MapParamsStruct.goalValue[0], false)); break;
                    case GoalType.Supply: missionText += StaticField<TextManager>.get.ADV_GOAL_Basket; missionText = missionText.Replace("0", SupplyAmmount[0].ToString()); break;
                    // The target count is the number of map cells whose MissionDestroyCount is
                    // non-zero, scanned over the full width and height.
                    case GoalType.Destroy:missionText += StaticField<TextManager>.get.ADV_GOAL_Destroy; int destroyCells = 0; for (int i = 0; i < TargetGame.map.CellsHeight; i++) { for (int a = 0; a < TargetGame.map.CellsWidth; a++) { if (TargetGame.map.Cells[a, i].MissionDestroyCount != 0) { destroyCells++; } } } missionText = missionText.Replace("0", destroyCells.ToString()); break;
                    case GoalType.Cleaning: missionText += StaticField<TextManager>.get.ADV_GOAL_Clean; missionText =missionText.Replace("0", ClearAmmount[0].ToString()); break;

                }
                if (enableBack)
                {
                    string backText = string.Empty;
                    switch (goalback)
                    {
                        case GoalBack.Moves: backText += StaticField<TextManager>.get.ADV_GOAL_moves; break;
                        case GoalBack.Time: backText += StaticField<TextManager>.get.ADV_GOAL_time; break;
                        case GoalBack.Dots: backText += StaticField<TextManager>.get.ADV_GOAL_dots; break;
                    }
                    // The back text uses the same '0' substitution, with the back limit as the
                    // value.
                    backText = backText.Replace("0", backValue.ToString());
                    missionText += backText;
                }
                readyMission.Initialize(missionText.ToUpper(), TargetGame.currentSession.videoTuts);
            }
        }
    }
    /// <summary>
    /// Plays the transfer effect in the cell, subtracts the delivered count from the supply counter
    /// and publishes the new value.
    /// </summary>
    void OnPushTargetSupply(object sender, EventCoordArgs eventCoordArgs)
    {
        TargetGame.uimanager.PlayParticInCell(GoalParts.TransferComplete, eventCoordArgs.x, eventCoordArgs.y);
        SupplyAmmount[0].Set(SupplyAmmount[0] - eventCoordArgs.count);
        StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = SupplyAmmount[0].ToString();
    }
    /// <summary>
    /// Updates the destroy counter through TargetGame.uimanager rather than this instance's field,
    /// then publishes it and shakes the camera.
    /// </summary>
    void OnDamageTargetDot(object sender, EventCoordArgs eventCoordArgs)
    {
        TargetGame.uimanager.DestrAmmount[0].Set(TargetGame.uimanager.DestrAmmount[0] - eventCoordArgs.count);
        StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = TargetGame.uimanager.DestrAmmount[0].ToString();
        StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 1f, 8f, 7f);
    }
    /// <summary>
    /// Only GOALCLEAR backgrounds reduce the clean counter, but the value is republished and the
    /// camera shakes for every event.
    /// </summary>
    void OnCleanTargetBg(object sender, EventCoordArgs eventCoordArgs)
    {
        if (eventCoordArgs.type == BG_TYPE.GOALCLEAR)
        {
            ClearAmmount[0].Set(ClearAmmount[0] - eventCoordArgs.count);
        }
        StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = ClearAmmount[0].ToString();
        StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 1f, 4f, 4f);   
    }
    internal void SaveLastBlastTime() { lastBlastTime = TargetGame.GameTime; }
    /// <summary>
    /// Grants 5 moves for object goals and 3 for score and time goals, then ends the combo. Any
    /// other goal type throws.
    /// </summary>
    private void OnBombLineUse(object sender, EventArgs eventArgs)
    {
        switch (goal)
        {
            case GoalType.Supply: case GoalType.Destroy: case GoalType.Cleaning:
                Moves_count.Set(Moves_count + 5); cacheMoves+= 5; break;
            case GoalType.Score: case GoalType.Time:
                Moves_count.Set(Moves_count + 3); cacheMoves+= 3; break;
            default:throw new ArgumentOutOfRangeException();
        }
        // The combo-break animation plays only if a combo was actually running.
        if (comboMulty != 1) { comboAnimator.Play("ANIM1", 0, 0); }
        ChangeCombo = 1;
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);

    }
    private void LineIsShort(object sender, EventArgs eventArgs)
    {
        if (LineLengAnimator.gameObject.activeInHierarchy)
            LineLengAnimator.Play("ANIM1", 0, 0);
    }

    /// <summary>
    /// Applies level settings for this game only: loss permission, the alert sound setting,
    /// particle scale for the cell size, goal text and line-direction display.
    /// </summary>
    private void OnLevelCreated(object sender, EventTargetGame level)
    {
        if (level.targetGame != TargetGame)
            return;

        EXTENSION_PARENT.gameObject.SetActive(true);
        RedAlertPlane.GetComponent<AudioSource>().enabled = PlayerPrefs.GetInt("SET_sound") == 1;
        allowLost = level.AllowLost;
        NoLifeTime = 0;
        // Scales each pooled blast to the template scale times the game's cellScale.
        for (int i = 0; i < 20; i++)
        {
            gameBlastPartics[i].transform.parent.localScale = TargetGame.GetPartics[worldPartics.MiniGameBlast].transform.localScale * TargetGame.cellScale;
        }
        GoalText.text = StaticField<GoalManager>.get.GoalToStringAndValue(GameDotsBox.map.MapParamsStruct.goal[0], GameDotsBox.map.MapParamsStruct.goalValue[0]);
        LineDirections.SetValue(GameDotsBox.map.MapParamsStruct.CurrentDifficult.MoveDirectionsTarget);
        LineDirections.interactable = false;
        LineDirections.SetLineLength(currentDifficult.MinLenghtLine);
        // Runs one game update right away so timers and the alert plane are correct before the
        // first frame.
        ManualUpdate();
    }
    internal void UpdateGoalText()
    {
        GoalText.text = StaticField<GoalManager>.get.GoalToStringAndValue(GameDotsBox.map.MapParamsStruct.goal[0], GameDotsBox.map.MapParamsStruct.goalValue[0]);
    }
    /// <summary>
    /// Clearing wasAwake lets AwakeManual rebuild the pools in the next session. The pooled texts
    /// and particles are hidden and stopped.
    /// </summary>
    private void OnSessionClose(object sender, EventArgs eventArgs)
    {
        wasAwake = false;
        OnDestroy();
        lastBlastTime = -1;
        LineLengAnimator.enabled = false;
        EXTENSION_PARENT.gameObject.SetActive(false);
        RedAlertPlane.gameObject.SetActive(false);
        foreach (var item in screenText){item.gameObject.SetActive(false);}
        foreach (var item in gameBlastPartics){item.Stop();}
    }
    /// <summary>
    /// On a loss the star bar is zeroed. The combo and temporary bonus are cleared, and
    /// OnAnyLocalGameEnd is raised when it has listeners.
    /// </summary>
    private void OnLocalGameEnd(object sender, EventArgs eventArgs)
    {
        if (TargetGame.LOST) { starField.Set(0.0f, false, false, false); }
            ChangeCombo = 1;
        additionalMulty.Set(1);
        AdditionalMulty.Stop();
        ScoreAddValue.Stop();
        MovesAddValue.Stop();
        RedAlertPlane.gameObject.SetActive(false);
        if (StaticField<EventsManager>.get.OtherEvents.OnAnyLocalGameEnd != null) { StaticField<EventsManager>.get.OtherEvents.OnAnyLocalGameEnd(null, null); }
    }
    /// <summary>
    /// Splits the difficulty's rotate and destroy totals evenly between left and right, with
    /// integer halving (a total of 5 gives 2 per side). Negative totals are copied whole to both
    /// sides so the unlimited marker survives.
    /// </summary>
    void ResetCounts()
    {
        DST_R_timeREF.Set(currentDifficult.DestrouSpawnTime_GET); DST_L_timeREF.Set(currentDifficult.DestrouSpawnTime_GET);
        ROT_L_countREF.Set(currentDifficult.RotateCount_GET < 0 ? currentDifficult.RotateCount_GET : currentDifficult.RotateCount_GET / 2);
        ROT_R_countREF.Set(currentDifficult.RotateCount_GET < 0 ? currentDifficult.RotateCount_GET : currentDifficult.RotateCount_GET / 2);
        DST_L_countREF.Set(currentDifficult.DestroCount_GET < 0 ? currentDifficult.DestroCount_GET : currentDifficult.DestroCount_GET / 2);
        DST_R_countREF.Set(currentDifficult.DestroCount_GET < 0 ? currentDifficult.DestroCount_GET : currentDifficult.DestroCount_GET / 2);
        health.Set(currentDifficult.Health);
        m_screenScore.Set(0);
        memoryScore.Set(0);
        Moves_count.Set(0);
        ChangeCombo = 1;
        additionalMulty.Set(1);
        AdditionalMulty.Stop();
        ResetBottomDock();
        ClearAmmount[0].Set(0);
        DestrAmmount[0].Set(0);
        SupplyAmmount[0].Set(0);
    }
    /// <summary>
    /// Restores both sides' charges from their REF values and clears the bomb cooldowns. OnLockGrid
    /// calls this as well, so losing the grid refills the dock.
    /// </summary>
    void ResetBottomDock()
    {
        ROT_L_count.Set(ROT_L_countREF); ROT_R_count.Set(ROT_R_countREF);
        DST_L_count.Set(DST_L_countREF); DST_R_count.Set(DST_R_countREF);
        DST_L_time.Set(0); DST_R_time.Set(0);
    }

    /// <summary>
    /// Converts a world point to viewport coordinates, maps it into the camera's rect, and then
    /// into canvas units centred on zero. The result is scaled by the canvas scale and placed
    /// through the UI camera. Canvas height is derived from width times the screen aspect; for
    /// example, viewport (0.5, 0.5) with a full rect lands at canvas (0, 0).
    /// </summary>
    internal Vector2 WorldToUI(Vector3 worldPos)
    {
        Vector3 offsetPos = TargetCamera.WorldToViewportPoint(worldPos);
        offsetPos.x = offsetPos.x * TargetCamera.rect.width + TargetCamera.rect.x;
        offsetPos.y = offsetPos.y * TargetCamera.rect.height + TargetCamera.rect.y;

        float canvasWidth = StaticField<MainManager>.get.canvasRect.rect.width;
        float canvasHeight = (canvasWidth) / Screen.width * Screen.height;
        offsetPos.x = offsetPos.x * canvasWidth - canvasWidth / 2;
        offsetPos.y = offsetPos.y * canvasHeight - canvasHeight / 2;
        return StaticField<CameraManager>.get.UICamera.transform.TransformPoint(offsetPos * StaticField<MainManager>.get.canvas.transform.localScale.x);
    }
    /// <summary>
    /// With no health left, this does nothing. Otherwise it spends a point, grants 10 moves and
    /// clears the combo and bonus. Zero health with allowLost ends the game once. Any other case,
    /// including zero health without allowLost, plays the blast, destroys the grid and refills the
    /// dock.
    /// </summary>
    [ContextMenu("lockGrid")]
    void OnLockGrid(object sender, EventArgs eventArgs)
    {
        if (health == 0)
            return;

        health.Set(health - 1);
        StaticField<SoundManager>.get.HealthUseSound();
        Moves_count.Set(Moves + 10); cacheMoves+= 10;
        lastBlastTime = TargetGame.GameTime;
        ChangeCombo = 1;
        additionalMulty.Set(1);
        AdditionalMulty.Stop();

        if (health == 0 && allowLost)
        {
            TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
            if (!TargetGame.LOST)
            {
                StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 2f, 8f, 7f);
                LOST.SetActive(true); BLOCK.SetActive(true);
                TargetGame.LOST = true;
            }
        }
        else
        {
            StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 1f, 8f, 7f);
            ParticleSystem partic = ScriptExtensions.CanvasInstantiate(partic_HugeBlast, TargetGame, partic_HugeBlast.transform.position
                                                ,partic_HugeBlast.transform.rotation, partic_HugeBlast.transform.parent).GetComponent<ParticleSystem>();
            partic.gameObject.SetActive(true);
            partic.Play();
            Destroy(partic.gameObject, 10);
            GameDotsBox.DestroyGrid();
            NoLifeTime = 0;
            // Both no-life flags are cleared so GameUpdate starts the next countdown from zero.
            GameDotsBox.NoLife = GameDotsBox.NoLifeCache = false;
            ResetBottomDock();
            TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
        }
       
    }

    /// <summary>
    /// The setter keeps checkCombo at value minus 5 and clears comboPrevLeng on reset. The getter
    /// resets the combo to 1 whenever the shadow no longer matches.
    /// </summary>
    int ChangeCombo
    {
        get {
            if (checkCombo + 5 != comboMulty)
            {
                ChangeCombo = 1;
            }
            return comboMulty; }
        set {
            comboMulty.Set(value);
            checkCombo = value - 5;
            if (value == 1)
            {
                comboPrevLeng.Set(0);
            }
        }
    }
    /// <summary>
    /// Shows the "x" bonus and plays particles; when the effect times out, the bonus sound stops
    /// and additionalMulty returns to 1.
    /// </summary>
    public void SetAdditionalMulty(int text)
    {
        StaticField<SoundManager>.get.EnableTemMulty();
        PlayUIParticles(AdditionalMulty.transform.position);
        AdditionalMulty.Set("x" + text, delegate { StaticField<SoundManager>.get.DisableTemMulty(); PlayUIParticles(AdditionalMulty.transform.position); additionalMulty.Set(1); });
        additionalMulty.Set(text);
    }
    /// <summary>
    /// Scores a connected line, blasts it either at once or as a collapse into one new dot, then
    /// updates the combo, score and move count.
    /// </summary>
    public void BlastLine(Dot dot, EventBlastGame eventArgs)
    {
        PrepareBlast();
        var list = eventArgs.connectList;
        if (TargetGame.EVENTS.GameEvents.BlastLine != null)
        {
            TargetGame.EVENTS.GameEvents.BlastLine(this, eventArgs);
        }
        // Score is dots times 3 times (combo plus both bonuses minus one each). For example, 4
        // dots at combo 2 with no bonuses give 4 * 3 * 2 = 24.
        int score = list.Count * lineCost.Length * ((int)comboMulty + (eventArgs.additionalMulty - 1) + (additionalMulty - 1));
        string scoreText = "+" + score;
        // The popup colour is the first dot's colour with its saturation scaled by 1.7.
        Color.RGBToHSV(list[0].Key.Sr.color, out h, out s, out v);
        s *= 1.7f; Color ScoreColor = Color.HSVToRGB(h, s, v);
        Vector3 midPos = MyVector3.zero;
        int minPower = int.MaxValue;
        // Every dot in the line blasts with the weakest MaxBlastPower found in the line.
        foreach (var item in list) { if (minPower > item.Key.MaxBlastPower) { minPower = item.Key.MaxBlastPower; } }
        // With no TargetToMove the line bursts in place; otherwise it collapses toward a single
        // new dot.
        if (eventArgs.TargetToMove.Count == 0)
        {
            StaticField<SoundManager>.get.OnBlastLine();
            foreach (var pair in list)
            {
                midPos += pair.Key.transform.position;
                if (pair.Key.OnBlast(null, BlastArgs.Args(minPower, eventArgs)))
                    pair.Key.DestroyEntity();
            }
            midPos /= list.Count;
            GetScreenText.Enable(WorldToUI(midPos), ref scoreText, ScoreColor);
            StaticField<CameraManager>.get.ShakeCamera(TargetGame.currentSession.currentPlayerIndex, 0.7f, 2f, 7f);

            foreach (var item in list)
            {
                PlayDestrouPartics(TargetGame, item.Key.transform.position- MyVector3.forward);
            }
        }
        else  //COLLABSE
        {
            StaticField<SoundManager>.get.OnCollabseLine();
            // Dots that accept the blast are set aside with their start positions and then
            // animated sliding toward the new dot.
            List<Dot> tempDots = new List<Dot>(); List<Vector3> tempMoves = new List<Vector3>();
            Dot lastDestroyed = null;
            foreach (var pair in list)
            {
                midPos += pair.Key.transform.position;
                if (pair.Key.OnBlast(null, BlastArgs.Args(minPower, eventArgs)))
                {
                    tempDots.Add(pair.Key); tempMoves.Add(pair.Key.localPosition);
                    pair.Key.DestroyAndGetEntity();
                    lastDestroyed= pair.Key;
                }
            }
            midPos /= list.Count;
            GetScreenText.Enable(WorldToUI(midPos), ref scoreText, ScoreColor);


            // Uses the last dot that accepted the blast, so at least one OnBlast in the loop has
            // to succeed. The new dot is created in that dot's cell.
            GameDotsBox.SetCache(lastDestroyed.x, lastDestroyed.y, lastDestroyed.CompareID);
            Dot newDot = GameDotsBox.CreateDot(lastDestroyed.x, lastDestroyed.y, temp: true);
            
            eventArgs.assignAfterBlast.gameObject.SetActive(false);

            float duration = 0.45f;float time = 0;
            // offset is the share of the animation between two consecutive positions; for example,
            // 3 dots give 0.5.
            float offset = tempDots.Count < 2 ? 0 : 1f/(tempDots.Count-1);
            // A single dot starts already finished, so the frame action never divides by zero dots
            // minus one.
            if (tempDots.Count == 1) { time = duration; }
            StaticField<MainManager>.get.AddPredAction(GameDotsBox,
                ActionType.INPUT_EVENT, checkCall:()=>{return time==duration||newDot == null || newDot.WasDestroy || newDot.Extension!=null;}, action:() => {
                 time = Math.Min(duration, time + TargetGame.GameDeltaTime);
                float showtime = time / duration;
                for (int i = 0; i < tempDots.Count; i++)
                {
                    // Each dot's progress t is shifted by its index and capped at 1, then placed
                    // between positions min and max, where the final index means the new dot. For
                    // example, 3 dots, i = 0 and showtime 0.5 give t = 0.5, min 1, max 2 and
                    // fraction 0, placing the dot at the second start position.
                    float t=showtime + ((float)i) / (tempDots.Count-1);if (t>1) { t = 1; }
                    int min = Math.Min((int)(t * (tempDots.Count-1)), tempDots.Count - 1);
                    int max = Math.Min(min + 1, tempDots.Count - 1);
                    tempDots[i].transform.localPosition = MyVector3.LerpUnclamped(
                        min == tempDots.Count - 1 ? newDot.localPosition : tempMoves[min],
                        max == tempDots.Count - 1 ? newDot.localPosition : tempMoves[max], (t - (float)min / (tempDots.Count - 1)) / offset);
                }
                
            }, post_Action:()=> {
                // Runs the finish only if the animation completed and the new dot is still alive
                // with no extension attached.
                if(time == duration && newDot != null && !newDot.WasDestroy && newDot.Extension == null)
                {
                    PlayDestrouPartics(TargetGame, newDot.transform.position - MyVector3.forward);
                    StaticField<SoundManager>.get.OnBlastLine();
                    // The extension either attaches to the new dot at default scale, or is
                    // returned, the new dot removed, and a nine-cell explosion scored at 3 per
                    // hit.
                    if (addOnDotItem.GetNextBool())
                    {
                        eventArgs.assignAfterBlast.gameObject.SetActive(true);
                        newDot.Extension = eventArgs.assignAfterBlast;
                        eventArgs.assignAfterBlast.transform.SetParent(newDot.transform);
                        eventArgs.assignAfterBlast.transform.localPosition = Vector3.zero;
                        eventArgs.assignAfterBlast.transform.localScale = ScriptExtensions.Divider(ADD_ONDOT_ITEMS.DefaultScale, dot.transform.localScale);
                    }
                    else
                    {
                      eventArgs.puBackAssingAfterBlast(eventArgs.assignAfterBlast.TYPE);
                        Destroy(eventArgs.assignAfterBlast.gameObject);
                        if (newDot && !newDot.WasDestroy && !newDot.wasTempGet)
                        {
                            newDot.DestroyEntity();
                        }
                        UseScoredExplosion(new VectorI(newDot.x, newDot.y), ref VectorI.CROSS_DIR_9, lineCost.Length, false, false, false);
                    }
                }                          
            }, destroy_action:()=> { foreach (var item in tempDots) { item.DestroyGettedEntity(); } }, check_method:CheckType.DoubleCheck);
        }

        // The combo grows by one, up to 5, when this line is longer than the longest in the combo
        // or when it matched a target shape. checkCombo moves by the same step so the getter does
        // not reset. For example, combo 2 with longest 4 and a 5-dot line gives combo 3 and
        // longest 5.
        if ((list.Count > comboPrevLeng) || eventArgs.targetShapeVal1 != null)
        {
            Protection.intCS previousCombo = comboMulty;
            comboMulty.Set(Math.Min(comboMulty + 1, 5));
            checkCombo += comboMulty - previousCombo;
            comboPrevLeng.Set(Math.Max(list.Count, comboPrevLeng));
            ComboDownAudio.gameObject.SetActive(comboMulty > 2);
        }
        else
        {
            // A line no longer than the longest so far breaks the combo.
            if (comboMulty != 1) { comboAnimator.Play("ANIM1", 0, 0); }
            ChangeCombo = 1;
        }
        AddScore(score);
        CompleteBlast(eventArgs);
    }
    /// <summary>
    /// Resets the help timer and clears the rage extension's used point before a blast.
    /// </summary>
    internal void PrepareBlast()
    {
        lastBlastTime = TargetGame.GameTime;
        rage.UsedPoint = 0;
    }
    internal void CompleteBlast() { CompleteBlast(null); }
    /// <summary>
    /// Each completed blast counts as one move and clears the no-move timer. The rage extension is
    /// told only while it is active.
    /// </summary>
    internal void CompleteBlast(EventBlastGame eventArgs)
    {
        if(rage.gameObject.activeInHierarchy)
            rage.BlastLine(eventArgs);
        NoLifeTime = 0;
        Moves_count.Set(Moves_count + 1); cacheMoves++;
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
    }
    //SCORED BLAST

    internal void UseScoredExplosion(VectorI coord, ref VectorI[] dirs, int addScoreCount = 0, bool BoomDotEffect = false, bool onDestroyEffect = false, bool itemEffect =true)
    {
        // Hits each cell at coord plus a direction offset. It skips cells that are off the grid,
        // empty, destroyed or far, and cells that are neither bomb-affected nor, with
        // BoomDotEffect, goal-destruct dots. Cells with extensions are skipped when itemEffect is
        // false. Destroyed cells are cleared from the grid, and the flow effect then starts from
        // the centre.
        StaticField<CameraManager>.get.ShakeCamera(TargetGame.currentSession.currentPlayerIndex, 0.7f, 2f, 7f);
        SaveLastBlastTime();
        string scoreText = "+" + addScoreCount;
        BlastArgs args = BlastArgs.Args(1);
        for (int i = 0; i < dirs.Length; i++)
        {
            cell = coord + dirs[i];
            if (GameDotsBox.ValidCoordiante_AllowDots(0, cell))
            {
                if(GameDotsBox.GRID(cell.x, cell.y) == null || GameDotsBox.GRID(cell.x, cell.y).WasDestroy || GameDotsBox.GRID(cell.x, cell.y).IsFar)
                    continue;
                if ((!itemEffect && GameDotsBox.GRID(cell.x, cell.y).Extension != null) || (!GameDotsBox.GRID(cell.x, cell.y).BombEffect && (!BoomDotEffect || !(GameDotsBox.GRID(cell.x, cell.y) is Dot_GoalDestruct))))
                    continue;
                bool success = GameDotsBox.GRID(cell.x, cell.y).OnBlast(null,args);
                // Goal-destruct dots hit with BoomDotEffect score even when their OnBlast fails.
                if (success || (BoomDotEffect && GameDotsBox.GRID(cell.x, cell.y) is Dot_GoalDestruct))
                {
                    if (addScoreCount != 0)
                    {
                        GetScreenText.Enable(WorldToUI(GameDotsBox.GRID(cell.x, cell.y).transform.position), ref scoreText, GameDotsBox.GRID(cell.x, cell.y).Sr.color, 1);
                        AddScore(addScoreCount);
                    }
                }
                if (success) {
                    // The cell's OnDestroy event is raised before the entity is destroyed, while
                    // GRID still returns the dot.
                    if (onDestroyEffect)
                    {
                        GameDotsBox.map.Cells[cell.x, cell.y].OnDestroy_Call(null, DotEvent.GetArgs(GameDotsBox.GRID(cell.x, cell.y), args));
                    }
                    PlayDestrouPartics(TargetGame,GameDotsBox.GRID(cell.x, cell.y).transform.position - MyVector3.forward);
                    GameDotsBox.GRID(cell.x, cell.y).DestroyEntity();
                    GameDotsBox.ASSIGN_GRID(cell.x, cell.y, null);
                }
            }
        }
        GameDotsBox.BlastFlow(GameDotsBox.GetGridLocalPos(coord.x, coord.y), 5);
    }

    //INTERNALS
    internal void AddScore(float addScore)
    {
        // The frame cache feeds the popup, memoryScore is the real score, and for score and time
        // goals the value is also published to the multiplayer list before OnUpdateScore is
        // raised.
        cacheScore += addScore;
        memoryScore.Set(memoryScore + addScore);
        tempArgs.o1 = memoryScore;
        if(writeScore)
        {
            StaticField<GameManager>.get.MultiPlayers_values[TargetGame.currentSession.currentPlayerIndex] = memoryScore.ToString(); 
        }
        TargetGame.EVENTS.GameEvents.OnUpdateScore(this, tempArgs);
    }
    internal override void PlayDestrouPartics(GameAbstract sender, Vector3 position)
    {
        // Takes the next pooled blast and moves its parent, since the ParticleSystem sits on a
        // child.
        ParticleSystem mini_blast = GetGamePartics;
        mini_blast.transform.parent.position = position;
        mini_blast.Play();
    }
    internal void PlayDestrouPartics(VectorI v)
    {
        ParticleSystem mini_blast = GetGamePartics;
        // Same as above, but the position comes from grid coordinates at depth -1.5.
        mini_blast.transform.parent.position = TargetGame.worldGenerator.GetGridWorldPos(v.x, v.y, -1.5f);
        mini_blast.Play();
    }
    internal void PlayParticInCell(GoalParts part, VectorI v)
    {
        PlayParticInCell(part, v.x, v.y);
    }
    /// <summary>
    /// Maps the goal effect to a template from the game's particle set, creates a pooled copy in
    /// the cell rotated for the player and scaled by cellScale, then plays child 0. Unknown parts
    /// throw.
    /// </summary>
    internal void PlayParticInCell(GoalParts part, int x, int y)
    {
        Vector3 worldPosition = TargetGame.worldGenerator.GetGridWorldPos(x, y, -1.5f);
        GameObject target;
        switch (part)
        {
            case GoalParts.ClearingDest:
                target = TargetGame.GetPartics[worldPartics.CleaningDest];;break;
            case GoalParts.Destroy:
                target = TargetGame.GetPartics[worldPartics.DestroyMission];; break;
            case GoalParts.TransferComplete:
                target = TargetGame.GetPartics[worldPartics.Transfer]; break;
            case GoalParts.Bomb:
                target = TargetGame.GetPartics[worldPartics.Explosion]; break;
            case GoalParts.Ring:
                target = TargetGame.GetPartics[worldPartics.Ring]; break;
            case GoalParts.LightingHorisontal:
                target = TargetGame.GetPartics[worldPartics.LightingX]; break;
            case GoalParts.LightingVertical:
                target = TargetGame.GetPartics[worldPartics.LightingY]; break;
            default: throw new ArgumentOutOfRangeException("part", part, null);
        }
        var cloneParticSys = ScriptExtensions.GamePoolInstantiate(target, TargetGame, worldPosition, 
            GameDotsBox.PlayerRotationQuaternion, target.transform.parent, 5f);
        cloneParticSys.transform.localScale = target.transform.localScale* TargetGame.cellScale;
        cloneParticSys.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
        cloneParticSys.transform.GetChild(0).GetComponent<ParticsWorldScaler>().targetTrans = cloneParticSys.transform;
    }
    // ------------- UPDATES ---------------
    private void Update()
    {
        // Clears the alert plane once the game is lost.
        if(TargetGame.LOST && RedAlertPlane.activeInHierarchy)RedAlertPlane.SetActive(false);
        // More than 5 seconds after the last blast, NeedHelp alternates every quarter second. For
        // example, 5.1 s gives 20 (even, so true) and 5.3 s gives 21 (odd, so false).
        if (lastBlastTime != -1 && TargetGame.GameTime - lastBlastTime > 5 && ((int)((TargetGame.GameTime - lastBlastTime) * 4) % 2) == 0) { NeedHelp = true; }
        else { NeedHelp = false; }
        // While GoalManager reports LastChance, one text is shown per entry plus the time-left box
        // when TimeLeft is set; otherwise all of them are hidden.
        if (StaticField<GoalManager>.get.LastChance != null)
        {
            for (int i = 0; i < GOAL_LEFT.Length; i++)
            {
                ScriptExtensions.SetActiveFix(GOAL_LEFT[i].gameObject, i < StaticField<GoalManager>.get.LastChance.Length);
                if (!GOAL_LEFT[i].gameObject.activeInHierarchy)
                    continue;
                GOAL_LEFT[i].text = StaticField<GoalManager>.get.LastChance[i];
            }
            ScriptExtensions.SetActiveFix(TIME_LEFT.transform.parent.gameObject, StaticField<GoalManager>.get.TimeLeft != null);
            TIME_LEFT.text = StaticField<GoalManager>.get.TimeLeft; 
        }
        else
        {
            for (int i = 0; i < GOAL_LEFT.Length; i++)
            {
                ScriptExtensions.SetActiveFix(GOAL_LEFT[i].gameObject, false);
           
            }
            ScriptExtensions.SetActiveFix(TIME_LEFT.transform.parent.gameObject, false);
            
        }

        // The shown score closes gaps larger than 50 points at 600 per second, and also after a
        // loss; smaller gaps close at 60 per second.
        if (Mathf.Abs(m_screenScore - memoryScore) > 50 || TargetGame.LOST)
        {
            m_screenScore.Set(Mathf.MoveTowards(m_screenScore, memoryScore, Time.deltaTime * 600));
        }
        else
        {
            m_screenScore.Set(Mathf.MoveTowards(m_screenScore, memoryScore, Time.deltaTime * 60));
        }
        // Row values skip the current player's index. For example, with current index 1, three
        // active rows show players 0, 2 and 3.
        int ReservedPlayer = 0;
        for (int i = 0; i < MultiPlayers_lines.Length; i++)
        {
            if (!MultiPlayers_lines[i].gameObject.activeSelf)
                continue;
            if (ReservedPlayer == TargetGame.currentSession.currentPlayerIndex) { ReservedPlayer++; }
            MultiPlayers_lines[i].PlayerIDText.text = StaticField<GameManager>.get.MultiPlayers_names[ReservedPlayer];
            MultiPlayers_lines[i].FirstValueText.text = StaticField<GameManager>.get.MultiPlayers_values[ReservedPlayer];
            ReservedPlayer++;
        }
        Score_text.text = Mathf.RoundToInt(m_screenScore).ToString();
        // A null center value, before the goal checker knows this game, keeps the previous text.
        Time_text.text = GetCenterValue() ?? Time_text.text;
        Moves_text.text = GetMoveTextValue();
        if (enableBack)
        {
            if(enableBack)
            {
                // The warning shows when fewer than 10 units of the back limit remain.
                int backLeft = GetBackValue();
                BackWarning.SetActive(backLeft < 10);
            }
            if(GameDotsBox.currentSession.sessionType == SessionType.Adventure)
            {
                int backLeft = GetBackValue();
                // The star bar fill is the remaining fraction of backValue, with the second and
                // third stars lit at half of starBackBest and at the full value.
                starField.Set((float)backLeft / (float)backValue, true, backLeft >= starBackBest / 2, backLeft >= starBackBest);
            }
        }
        // Shows only the combo object whose index plus one equals the current multiplier, so index
        // 0 shows at combo 1.
        for (int i = 0; i < CombosObject.Length; i++)
        {
            CombosObject[i].SetActive(i + 1 == ChangeCombo);
        }
    }
    /// <summary>
    /// Without a back goal or a best threshold, all three stars are granted; otherwise the first
    /// star is granted and the others depend on what remains.
    /// </summary>
    internal bool[] GetStars()
    {
        if (!enableBack || starBackBest == 0) return new bool[3] { true, true, true };
        return new bool[3] { true,GetBackValue()>=starBackBest/2, GetBackValue() >= starBackBest };
    }
    /// <summary>
    /// Remaining back limit, never below 0. Moves uses Moves_count (30 with 12 used leaves 18),
    /// Time uses whole seconds of game time, and Dots uses the dots already consumed minus
    /// LazyDysplayDots.
    /// </summary>
    internal int GetBackValue()
    {
        int used = 0;
        switch (goalback)
        {

            case GoalBack.Moves: used = Moves_count; break;
            case GoalBack.Time: used = (int)TargetGame.GameTime; break;
            case GoalBack.Dots: used = Math.Max(0,backValue-GameDotsBox.DotsCount)-GameDotsBox.LazyDysplayDots; break;
        }
        return Math.Max(0, backValue - used);
    }
    /// <summary>
    /// Chooses what the moves slot shows from the back goal and main goal, matching the label set
    /// in OnLevelsPreCache. An unmatched combination throws.
    /// </summary>
    string GetMoveTextValue()
    {
        if(!enableBack)
            return Moves_count.ToString();
        if (goalback == GoalBack.Moves || goalback == GoalBack.Dots)
        {
            switch (goal)
            {
                case GoalType.Score: case GoalType.Time: 
                    return StaticField<TextManager>.get.FloatToTime( TargetGame.GameTime);
                case GoalType.Supply: return SupplyAmmount[0].ToString();
                case GoalType.Destroy: return DestrAmmount[0].ToString();
                case GoalType.Cleaning: return ClearAmmount[0].ToString();
            }
        }
        if (goalback == GoalBack.Time)
        {
            switch (goal)
            {
                case GoalType.Score: case GoalType.Time: return Moves_count.ToString();
                case GoalType.Supply: return SupplyAmmount[0].ToString();
                case GoalType.Destroy: return DestrAmmount[0].ToString();
                case GoalType.Cleaning: return ClearAmmount[0].ToString();
            }
        }
        throw new ArgumentOutOfRangeException();
    }
    /// <summary>
    /// The center slot shows the remaining back limit, as a number or as time. Without a back goal
    /// it shows elapsed time or the goal amount left.
    /// </summary>
    string GetCenterValue()
    {
        if (!StaticField<GoalManager>.get.GoalChecker.ContainsKey(TargetGame))
        {
            return null;
        }
        if (enableBack)
        {
            switch (goalback)
            {
                case GoalBack.Moves:
                case GoalBack.Dots:
                    return GetBackValue().ToString();
                case GoalBack.Time:
                    return StaticField<TextManager>.get.FloatToTime(GetBackValue());
                default:throw new ArgumentOutOfRangeException();
            }
        }
        switch (StaticField<GoalManager>.get.GoalChecker[TargetGame][0].goalType)
        {
            case GoalType.Score: case GoalType.Time: return StaticField<TextManager>.get.FloatToTime(TargetGame.GameTime);
            case GoalType.Supply: return SupplyAmmount[0].ToString();
            case GoalType.Destroy: return DestrAmmount[0].ToString();
            case GoalType.Cleaning:return ClearAmmount[0].ToString() ;
        }
        throw new ArgumentOutOfRangeException();
    }
    /// <summary>
    /// Skips the tick while the game is paused.
    /// </summary>
    internal void ManualUpdate()
    {
        if (StaticField<GameManager>.get.PAUSE)
            return;
        GameUpdate();
    }
    /// <summary>
    /// Shows the gains collected this frame as one popup each, then clears the caches.
    /// </summary>
    void LateUpdate()
    {
        if (cacheScore != 0)
        {
            ScoreAddValue.Set("▲" + Mathf.RoundToInt(cacheScore).ToString(), null);
            cacheScore = 0;
        }
        if (disableMoves) { cacheMoves = 0; }
        else if (cacheMoves != 0)
        {
            MovesAddValue.Set("▲" + Mathf.RoundToInt(cacheMoves).ToString(), null);
            cacheMoves = 0;
        }
    }
    float baseMaxLifeWait = 5.99F;
    /// <summary>
    /// The wait grows as health drops: health 4 gives 5.99 seconds and health 2 gives 5.99 + 3 =
    /// 8.99.
    /// </summary>
    float maxLifeWait { get { return baseMaxLifeWait + Mathf.RoundToInt((4-health) * 1.5f); } }
    /// <summary>
    /// Advances the no-move timer and both bomb cooldowns using game time. The timer resets when
    /// the no-life cache is clear or there are no dots, grows while NoLife is set, and shrinks
    /// otherwise.
    /// </summary>
    internal void GameUpdate()
    {
        if (!GameDotsBox.NoLifeCache || GameDotsBox.NoDots)
        {
            NoLifeTime = 0;
        }
        else if (GameDotsBox.NoLife)
        {
            NoLifeTime = Math.Min(maxLifeWait, NoLifeTime + TargetGame.GameDeltaTime);
        }
        else
        {
            NoLifeTime = Math.Max(0, NoLifeTime - TargetGame.GameDeltaTime);
        }

        if (NoLifeTime != 0)
        {
            if (!RedAlertPlane.gameObject.activeInHierarchy) { RedAlertPlane.gameObject.SetActiveFix(true); }
            AlertText.text = StaticField<TextManager>.get.FloatToTime(Math.Max(0, maxLifeWait - NoLifeTime));
            // Math.Min clamps the timer exactly to maxLifeWait, so the equality check fires. The
            // lock is raised through the event so OnLockGrid runs.
            if (NoLifeTime == maxLifeWait)
            {
                NoLifeTime = 0;
                GameDotsBox.NoLife = false;
                TargetGame.EVENTS.GameEvents.OnLockGrid(this, null);
            }
        }
        else if (RedAlertPlane.gameObject.activeInHierarchy)
        {
            RedAlertPlane.gameObject.SetActiveFix(false);
        }

        // Counts the cooldown down. An overshoot below zero is clamped to 0 and a UI update is
        // raised with the side index (0 left, 1 right).
        if (DST_L_time != 0)
        {
            DST_L_time.Set(DST_L_time - TargetGame.GameDeltaTime);
            if (DST_L_time < 0)
            {
                DST_L_time.Set(0);
                TargetGame.EVENTS.GameEvents.OnUIUpdate(this, EventsManager.GetEventArgs(0));
            }
        }
        // Drives the paused cooldown animator by normalized remaining time, from 1 after a bomb
        // down to 0 when ready.
        ButtonDestroyLeft.animators[1].Play(DST_L_time / DST_L_timeREF);
        if (DST_R_time != 0)
        {
            DST_R_time.Set(DST_R_time - TargetGame.GameDeltaTime);
            if (DST_R_time < 0)
            {
                DST_R_time.Set(0);
                TargetGame.EVENTS.GameEvents.OnUIUpdate(this, EventsManager.GetEventArgs(1));
            }
        }
        ButtonrDestroyRight.animators[1].Play(DST_R_time / DST_R_timeREF);
    }
    /// <summary>
    /// Ignored unless allowed. Limited sides spend a charge, and the cooldown restarts only while
    /// charges remain, so the last charge leaves the button disabled by its count.
    /// </summary>
    public void SendBombLeft(VectorI coord)
    {
        if (!ButtonDestroyLeft_Allow) { return; }
        if (DST_L_countREF != -1) { DST_L_count.Set(DST_L_count - 1); }
        if (DST_L_count != 0) { DST_L_time = DST_L_timeREF; }
        GameDotsBox.UseBomb(coord, ref VectorI.CROSS_DIR_5);
        StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 1f, 4f, 7f);
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
    }
    public void SendBombRight(VectorI coord)
    {
        if (!ButtonrDestroyRight_Allow) { return; }
        if (DST_R_countREF != -1) { DST_R_count.Set(DST_R_count - 1); }
        if (DST_R_count != 0) { DST_R_time = DST_R_timeREF; }
        GameDotsBox.UseBomb(coord, ref VectorI.CROSS_DIR_5);
        StaticField<CameraManager>.get.ShakeCameraWithUI(TargetGame.currentSession.currentPlayerIndex, 1f, 4f, 7f);
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
    }
    /// <summary>
    /// A charge is spent only when the rotation succeeds; unlimited sides (-1) keep their count.
    /// </summary>
    public void SendRotateLeft()
    {
        if (!ButtonrRotateLeft_Allow) { return; }
        if (!GameDotsBox.RotateLeft()) { return; }
        if (ROT_L_countREF != -1) { ROT_L_count.Set(ROT_L_count - 1); }
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
    }
    public void SendRotateRight()
    {
        if (!ButtonrRotateRight_Allow) { return; }
        if (!GameDotsBox.RotateRight()) { return; }
        if (ROT_R_countREF != -1) { ROT_R_count.Set(ROT_R_count - 1); }
        TargetGame.EVENTS.GameEvents.OnUIUpdate(this, null);
    }

    /// <summary>
    /// Moves the disabler to the given UI position and restarts its animation from the first frame.
    /// </summary>
    public void PlayTouchDisabler(Vector2 worldToUi)
    {
        PlayTouchDisablerObject.transform.position = worldToUi;
        PlayTouchDisablerObject.gameObject.SetActive(true);
        PlayTouchDisablerObject.Play("ANIM1", 0, 0);
    }
}
