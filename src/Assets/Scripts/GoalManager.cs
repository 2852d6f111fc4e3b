/*
 * Tracks each running game's level goals, decides when a multiplayer or single session ends and
 * who wins, and serves the goal tables and labels used to display and record results. Event
 * handlers drive it in order: pre-cache resets state and waits for each level to be created;
 * InitializeGoal builds that game's goal list in GoalChecker and hooks score and goal events that
 * raise currentVal; all-levels-loaded computes differentGoals; session open starts
 * GameManagerUpdate, which checks for a winner every update until SetWinner sets GameOver. Session
 * close stops the checks and clears GoalChecker. MP_1V, MP_2V, REC_1V and REC_2V all write into
 * the one shared result field and return it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Protection;
using UnityEngine;

internal class GoalManager : StaticField<GoalManager>, ISnapShotData
{
    /// <summary>
    /// One goal of one game. Complete is true for a Time goal once the game's time passes the
    /// stored seconds; for any other goal it is true once currentVal reaches target, e.g. a Destroy
    /// goal with target 3 completes when its count hits 3. The target getter returns int.MaxValue
    /// for Time goals, so any code that compares currentVal with target never treats a Time goal as
    /// reached that way. TimeTarget returns the raw seconds and throws for other goal types.
    /// Ordering compares currentVal.
    /// </summary>
    [Serializable]
    internal class GoalTargetStruct : IComparer<GoalTargetStruct>, IComparable<GoalTargetStruct>
    {
        internal GameAbstract targetGame;
        [SerializeField]internal GoalType goalType;
        [SerializeField] private intCS _currentVal;
        [SerializeField] private int _target;
        internal GoalTargetStruct(GameAbstract game, GoalType goalType, int goalValue)
        {
            targetGame = game;
            this.goalType = goalType;
            this._currentVal.Set(0);
            target = goalValue;
        }
        internal int currentVal
        {
            get { return _currentVal;}
            set
            {
                _currentVal.Set(value);
            }
        }
        internal int TimeTarget
        {
            get
            {
                if (goalType != GoalType.Time)
                    throw new NullReferenceException();
                return _target;
            }
        }
        internal int target
        {
            get { return goalType==GoalType.Time? int.MaxValue: _target; }
            set { _target = value; }
        }
        internal bool Complete
        {
            get
            {
                if (goalType==GoalType.Time)
                    return targetGame.GameTime > _target;
                return currentVal>=target;
            }
        }
        public int Compare(GoalTargetStruct x, GoalTargetStruct y)
        {
            return x.currentVal - y.currentVal;
        }
        public int CompareTo(GoalTargetStruct other)
        {
            return Compare(this, other);
        }
    }
    public Sprite[] GoalSprites;
    [SerializeField] internal GoalCleaning goalCleaning;
    private bool differentGoals;
    /// <summary>
    /// Countdown text shown while the last remaining game has its last chance; it is null when no
    /// countdown applies.
    /// </summary>
    internal string TimeLeft;
    /// <summary>
    /// One progress line per goal for the last remaining game, rebuilt on each update during the
    /// last-chance phase and set to null otherwise.
    /// </summary>
    internal string[] LastChance;
    /// <summary>
    /// Seconds left in the last-chance countdown; it is reset to 20 on each level pre-cache and
    /// reduced by the game's delta time on each update.
    /// </summary>
    internal floatCS timeToGoal;
    private Dint result;
    /// <summary>
    /// Maps each game to its goals, in the same order as the map's goal and goalValue arrays. Score
    /// and goal event handlers, as well as the win checks, index into these lists by that position.
    /// </summary>
    internal Dictionary<GameAbstract, List<GoalTargetStruct>> GoalChecker = new Dictionary<GameAbstract, List<GoalTargetStruct>>();

    public List<object> Save()
    {
        return null;
    }
    public void Load(List<object> loadLine)
    {
    }

    public void Refresh()
    {
    }
    private void AwakeManual()
    {
        StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache += OnLevelsPreCache;
        StaticField<EventsManager>.get.OtherEvents.OnSessionClose += OnSessionClose;
        StaticField<EventsManager>.get.OtherEvents.OnSessionOpen += OnSessionOpen;
        StaticField<EventsManager>.get.OtherEvents.OnAllLevelsLoaded += OnAllLevelsLoaded;
        
    }

    private void OnAllLevelsLoaded(object sender, EventArgs eventArgs)
    {
        // True when any two games differ in their goal types or goal values. With a single game
        // there is no pair, so it stays false. When false, every goal list has the same length and
        // order, so index i refers to the same goal in every game.
        differentGoals = StaticField<GameManager>.get.currentGame.Any(
            game1 => StaticField<GameManager>.get.currentGame.Any(
                game2 => game1 != game2 && (!game1.currentSession.ref_Map.MapParamsStruct.goal.SequenceEqual(game2.currentSession.ref_Map.MapParamsStruct.goal) ||
                                           !game1.currentSession.ref_Map.MapParamsStruct.goalValue.SequenceEqual(
                                               game2.currentSession.ref_Map.MapParamsStruct.goalValue))));
    }

    private void OnSessionOpen(object sender, SessionData sessionData)
    {
        StaticField<EventsManager>.get.OtherEvents.GameManagerUpdate += GameManagerUpdate;
    }
    private void OnSessionClose(object sender, EventArgs eventArgs)
    {
        StaticField<EventsManager>.get.OtherEvents.GameManagerUpdate -= GameManagerUpdate;
        GoalChecker.Clear();
    }
    /// <summary>
    /// Resets the countdown, the texts and the goal lists, then builds the goals once the level
    /// exists, because InitializeGoal reads the map and the UI amounts of the created level.
    /// </summary>
    private void OnLevelsPreCache(object preCacheSender, EventTargetGame preCacheLevel)
    {
        TimeLeft = null;
        timeToGoal.Set(20);
        GoalChecker.Clear();
        preCacheLevel.targetGame.EVENTS.GameEvents.OnLevelCreated += (gameManger, loadLevel) =>
        {
            InitializeGoal((GameDotsBox) loadLevel.targetGame);
        };
    }

    /// <summary>
    /// Ranks games for the first goal type of the first current game, used for every game, and
    /// returns those tied at the top. Sorting uses MP_1V, then MP_2V, with the direction taken from
    /// the LowerBest flag of the first candidate. The result keeps the games equal on the first
    /// value; with useTime it then narrows to games equal on the second value and, among those, the
    /// lowest GameTime. Example: scores 900, 900 and 400 keep the two 900 games; with useTime,
    /// moves and then time break the tie.
    /// </summary>
    private GameAbstract[] GetCandidates(GameAbstract[] games, bool useTime = true)
    {
        var goal = StaticField<GameManager>.get.currentGame[0].map.MapParamsStruct.goal[0];
        var candidates = games.Select(
            game =>
            {
                return new 
                {
                    Game = game,
                    PlayerName = game.currentSession.PlayerNames[game.currentSession.currentPlayerIndex],
                    firstValue = MP_1V(game, goal),
                    secondValue = MP_2V(game, goal),
                    thirdValue = MP_2V(game, goal).ValueName,
                    fourthValue = MP_2V(game, goal),
                };
            }).ToArray();
        candidates = candidates.OrderByWithDirection(v => v.firstValue.value, !candidates.First().firstValue.LowerBest)
            .ThenByWithDirection(v => v.secondValue.value, !candidates.First().secondValue.LowerBest).ToArray();
        var first = candidates.First();
        var candidatesFirst = candidates.Where(l => l.firstValue.value == first.firstValue.value).ToArray();
        if (useTime)
        {
            candidatesFirst = candidatesFirst.Where(l => l.secondValue.value == first.secondValue.value).ToArray();
            var minTime = candidatesFirst.Min(c => c.Game.GameTime);
            candidatesFirst = candidatesFirst.Where(c => c.Game.GameTime == minTime).ToArray();
        }
        
        return candidatesFirst.Select(c => c.Game).ToArray();
    }

    /// <summary>
    /// Once GameOver is set, no further win checks run.
    /// </summary>
    private void GameManagerUpdate(object sender, EventArgs eventArgs)
    {
        if(StaticField<SessionManager>.get.GameOver)
            return;
        // A game that finishes all its goals ends the match first. Finished games are ranked, and
        // one is picked at random among exact ties.
        if (GoalChecker.Values.Any(v=>v.All(g=>g.Complete)))
        {
    
            var winners = GetCandidates(GoalChecker.Where(g=>g.Value.All(v=>v.Complete)).Select(s=>s.Key).ToArray());
            SetWinner(winners.ElementAt(MyRandom.Range(0,winners.Length)));
            return;
        }
        // Only games that both allow losing and have lost are counted here. The branch below
        // applies when exactly one such game is still missing.
        var lostCount = GoalChecker.Keys.Count(k => k.uimanager.allowLost && k.LOST);
        if (lostCount== GoalChecker.Count-1&& lostCount!=0)
        {
            // The first game not yet lost is treated as the last one standing.
            var lastLost = GoalChecker.First(k => !k.Key.LOST);
            // When goals differ, the games can't be compared, so the survivor wins outright.
            if (differentGoals)
            {
                SetWinner(lastLost.Key);
                return;
            }
            // Ranks without the time tiebreak. If the survivor alone leads, it wins at once;
            // otherwise it gets a countdown to overtake the leader.
            var activeGames = GetCandidates(GoalChecker.Select(s => s.Key).ToArray(),false);
            if (activeGames.Count()==1 && activeGames.First()==lastLost.Key)
            {
                SetWinner(lastLost.Key);
                return;
            }
            var targets = GoalChecker[activeGames.First()];
            
            if (LastChance == null || LastChance.Length != targets.Count)
                LastChance = new string[targets.Count];
            for (var i = 0; i < LastChance.Length; i++)
            {
                // The survivor must exceed the leader's current value plus one, capped at the
                // goal's target. Example: the leader has 7 of a target of 10, so 8 is needed; a
                // survivor at 5 shows "5 / 8", and a survivor at 9 shows the complete text. For
                // Time goals target is int.MaxValue, so the cap is just the leader's value plus
                // one.
                if (lastLost.Value[i].Complete  || lastLost.Value[i].currentVal > Math.Min(targets[i].currentVal + 1,targets[i].target))
                    LastChance[i] = StaticField<TextManager>.get.GoalLeft + " " + StaticField<TextManager>.get.GoalCOMPLETE;
                else
                    LastChance[i] = StaticField<TextManager>.get.GoalLeft + " : " +
                                    lastLost.Value[i].currentVal + " / " +
                                    Math.Min(targets[i].currentVal + 1,targets[i].target);
            }
            // Math.Max keeps the countdown from going below zero, so the zero check below can
            // match.
            timeToGoal.Set(Math.Max(0,timeToGoal-lastLost.Key.GameDeltaTime));
            // For a Time goal, the countdown is shown only while the goal's own deadline is
            // further away than the countdown.
            if (lastLost.Value[0].goalType != GoalType.Time ||lastLost.Value[0].TimeTarget - lastLost.Key.GameTime > timeToGoal)
                TimeLeft = ((int)timeToGoal.Get()).ToString();
            // When the countdown runs out or the back counter reaches zero, the survivor is marked
            // lost. The next update then sees every game lost and picks a winner in the all-lost
            // branch.
            if (timeToGoal == 0 || (lastLost.Key.uimanager.enableBack &&lastLost.Key.uimanager.GetBackValue() == 0) )
            {
                lastLost.Key.LOST = true;
                LastChance = null;
                TimeLeft = null;
            }
        }
        else
        {
            LastChance = null;
            TimeLeft = null;
        }

        // Any game whose back counter has reached zero is blocked and marked lost, even when it
        // does not count toward lostCount.
        foreach (var game in StaticField<GameManager>.get.currentGame)
        {
            if (!game.uimanager.enableBack || game.uimanager.GetBackValue() != 0 || game.LOST) continue;
            game.uimanager.LOST.SetActive(true);
            game.uimanager.BLOCK.SetActive(true);
            game.uimanager.TargetGame.LOST = true;
        }

        // A solo game never gets a winner here; losing, or using up the back counter, opens the
        // retry window instead.
        if (GoalChecker.Count == 1)
        {
            if (StaticField<GameManager>.get.currentGame[0].uimanager.allowLost)
            {
                if(StaticField<GameManager>.get.currentGame[0].LOST)
                    StaticField<WindowsManager>.get.SHOW_AGAIN();
            }
            else if (StaticField<GameManager>.get.currentGame[0].uimanager.enableBack && StaticField<GameManager>.get.currentGame[0].uimanager.GetBackValue() == 0)
            {
                StaticField<WindowsManager>.get.SHOW_AGAIN();
            }
        }
        else if (lostCount == GoalChecker.Count)
        {
            // With differing goals, the game that lost last wins. Otherwise the usual ranking
            // applies, with a random pick among ties.
            if (differentGoals)
            {
                var lastLostTime = GoalChecker.Keys.Max(k => k.LastLostTime);
                SetWinner(GoalChecker.Keys.First(k => k.LastLostTime == lastLostTime));
            }
            else
            {
                var winners = GetCandidates(GoalChecker.Select(s => s.Key).ToArray());
                SetWinner(winners.ElementAt(MyRandom.Range(0, winners.Length)));
            }
            
        }
        
    }

    /// <summary>
    /// Ends the match for every game. m_Win is true only if the winner finished all its goals, so a
    /// win by elimination is not a goal win. Setting GameOver stops later GameManagerUpdate calls
    /// from acting.
    /// </summary>
    private void SetWinner(GameAbstract winner)
    {
        print("SetWinner "+winner.currentSession.PlayerNames[winner.currentSession.currentPlayerIndex]);
        winner.m_Win = GoalChecker[winner].All(g => g.Complete);
        StaticField<SessionManager>.get.GameOver = true;
        StaticField<WindowsManager>.get.WIN.HISCOREAUDIO.gameObject.SetActive(false);
        // A record is written only for goal wins outside custom sessions, and only when the
        // registered map under the session map's UniqueID equals that map.
        if (winner.currentSession.sessionType!= SessionType.Custom && winner.m_Win && StaticField<MapDataManager>.get.UniqueIDToMap.ContainsKey(winner.currentSession.ref_Map.UniqueID) && StaticField<MapDataManager>.get.UniqueIDToMap[winner.currentSession.ref_Map.UniqueID].Equals(winner.currentSession.ref_Map))
        {
            var map = StaticField<MapDataManager>.get.UniqueIDToMap[winner.currentSession.ref_Map.UniqueID];
            var mapWin = map.MapWinData;
            // The record is keyed by the first goal and the first goal value. REC_1V and REC_2V
            // provide the two stored values; a true result means the segment was stored, and only
            // then is the map saved and the high-score audio enabled by the sound setting.
            var setWinResult = mapWin.SetWinSegment(winner.currentSession.ref_Map.MapParamsStruct.goal[0], winner.currentSession.ref_Map.MapParamsStruct.goalValue[0],
                new MapWinSegment(true)
                {
                    PlayerName = winner.currentSession.PlayerNames[winner.currentSession.currentPlayerIndex],
                    BestValue = new intCS((int)REC_1V(winner, winner.currentSession.ref_Map.MapParamsStruct.goal[0])),
                    SecondValue = new intCS((int)REC_2V(winner, winner.currentSession.ref_Map.MapParamsStruct.goal[0])),
                });
            if(setWinResult)
            {
                StaticField<WindowsManager>.get.WIN.HISCOREAUDIO.gameObject.SetActive(StaticField<SoundManager>.get.EnableSound);
                map.MapWinData= mapWin;
                StaticField<MapDataManager>.get.SaveMap(map, map.loadFileUniqueName);
            }
        }
        // Every game is blocked; only the winner shows the win panel and all others show the lost
        // panel.
        foreach (var game in StaticField<GameManager>.get.currentGame)
        {
            game.uimanager.BLOCK.SetActive(true);
            game.uimanager.LOST.SetActive(game!= winner);
            game.uimanager.WIN.SetActive(game == winner);
        }

        StaticField<EventsManager>.get.OtherEvents.OnWin.Invoke(winner,null);
        LastChance = null;
    }
    /// <summary>
    /// Builds one GoalTargetStruct per goalValue entry and hooks the matching event, so that
    /// entry's currentVal follows play. Dictionary.Add throws if the same level is initialized
    /// twice. An unknown goal type throws.
    /// </summary>
    private void InitializeGoal(GameDotsBox level)
    {
        GoalChecker.Add(level, new List<GoalTargetStruct>());
        var goalValues = level.map.MapParamsStruct.goalValue;
        var goalType = level.map.MapParamsStruct.goal;
        for (var i = 0; i < goalValues.Length; i++)
        {
            var goalTargetStruct = new GoalTargetStruct(level, goalType[i], goalValues[i]);
            GoalChecker[level].Add(goalTargetStruct);
            // The loop variable is copied so that each handler updates its own entry; capturing i
            // directly would make every handler use its final value.
            var index = i;
            switch (goalType[i])
            {
                case GoalType.Score:
                    // Every handler returns early once the level is lost, so a lost game's
                    // progress freezes.
                    level.EVENTS.GameEvents.OnUpdateScore += (sender, score) =>
                    {
                        if (level.LOST)
                            return;
                        GoalChecker[level][index].currentVal = (int)((floatCS)score.o1).Get();
                    };
                    break;
                case GoalType.Time:
                    // Time goals also record the score, but Complete for a Time goal checks game
                    // time, not this value.
                    level.EVENTS.GameEvents.OnUpdateScore += (sender, score) =>
                    {
                        if (level.LOST)
                            return;
                        GoalChecker[level][index].currentVal = (int)((floatCS)score.o1).Get();
                    };
                    break;
                case GoalType.Supply:
                    // Supply, Destroy and Cleaning replace the map's goal value with the first
                    // amount from the level's UI, and their currentVal adds up the event counts.
                    goalTargetStruct.target = level.uimanager.SupplyAmmount[0];
                    level.EVENTS.GoalEvents.OnPushTargetSupply += (sender, coordArgs) =>
                    {
                        if (level.LOST)
                            return;
                        GoalChecker[level][index].currentVal += coordArgs.count;
                    };
                    break;
                case GoalType.Destroy:
                    goalTargetStruct.target = level.uimanager.DestrAmmount[0];
                    level.EVENTS.GoalEvents.OnDamageTargetDot += (sender, coordArgs) =>
                    {
                        if (level.LOST)
                            return;
                        GoalChecker[level][index].currentVal += coordArgs.count;
                    };
                    break;
                case GoalType.Cleaning:
                    goalTargetStruct.target = level.uimanager.ClearAmmount[0];
                    level.EVENTS.GoalEvents.OnCleanTargetBG += (sender, coordArgs) =>
                    {
                        // Only background cleared with the GOALCLEAR type counts toward the goal.
                        if (level.LOST || coordArgs.type != BG_TYPE.GOALCLEAR)
                            return;
                        GoalChecker[level][index].currentVal += coordArgs.count;
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// The count of unlocked entries, those whose flag is 1, is passed to Take together with the
    /// value array.
    /// </summary>
    internal int[] GetGoalValuesCrop(GoalType type)
    {
        var result = GetGoalValues(type)[0].ToArray();
        var count = GetGoalValues(type)[1].Count(g => g == 1);
        return result.Take(0, count);
    }

    /// <summary>
    /// Returns the clean table, with extra entries unlocked by the store's paid count for this goal
    /// type. Each paid unit flips the next 0 flag to 1, starting at the first 0. Example: the Score
    /// flags {1,0,0,0,0} with a count of 2 become {1,1,1,0,0}. The loop stops at the array end if
    /// the count is larger.
    /// </summary>
    internal int[][] GetGoalValues(GoalType type)
    {
        var goalValues =  GetGoalValuesClean(type);
        int lucky;
        switch (type)
        {
            case GoalType.Score:
                lucky = StaticField<Assets.Online.Store>.get.GetPaid("GoalScore");
                break;
            case GoalType.Time:
                lucky = StaticField<Assets.Online.Store>.get.GetPaid("GoalTime");
                break;
            case GoalType.Supply:
                lucky = StaticField<Assets.Online.Store>.get.GetPaid("GoalSupply");
                break;
            case GoalType.Destroy:
                lucky = StaticField<Assets.Online.Store>.get.GetPaid("GoalDestroy");
                break;
            case GoalType.Cleaning:
                lucky = StaticField<Assets.Online.Store>.get.GetPaid("GoalCleaning");
                break;
            default: throw new ArgumentOutOfRangeException("type", type, null);
        }

        var val1 = goalValues[1].ToArray();
        var index = val1.IndexOf(f => f== 0);
        if (index != -1)
        {
            for (var i = 0; i < lucky && index<val1.Length; i++)
            {
                val1[index++] = 1;
            }
        }
        goalValues[1] = val1;
        return goalValues;
    }

    /// <summary>
    /// Row 0 holds the selectable goal values and row 1 the unlock flags. Only the first entry
    /// starts unlocked. A new array is built on every call, so callers can change the result.
    /// </summary>
    internal int[][] GetGoalValuesClean(GoalType type)
    {
        switch (type)
            {
                case GoalType.Score: return new [] { new []{500, 1000, 2000, 4000, 8000} , new[] {1, 0, 0,0,0} };
                case GoalType.Time: return new [] { new []{ 30, 60, 120, 180, 300} , new[] {1, 0, 0,0,0} };
                case GoalType.Supply: return new[] { new[] { 0, 1, 2 }, new[]{1, 0, 0 } };
                case GoalType.Destroy: return new [] { new []{ 1, 2, 3, 5, 8}, new[]{1, 0, 0,0,0} };
                case GoalType.Cleaning:return new [] { new [] { 1, 3, 5, 9, 15}, new[]{1, 0, 0,0,0} };
                default: throw new ArgumentOutOfRangeException("type", type, null);
            }
    }

    /// <summary>
    /// Values missing from the table are shown as plain numbers. Locked values show the lock text
    /// unless useLock is false. Example: Score 2000 with two paid unlocks returns "2000"; with none
    /// it returns the lock text.
    /// </summary>
    internal string GetGoalValueStringByValue(GoalType type, int Value, bool useLock = true)
    {
        var index = GetGoalValues(type)[0].IndexOf(Value);
        if (index == -1) 
            return Value.ToString();
        index = index.Clamp(0, GetGoalValues(type)[0].Length - 1);
        if(useLock && GetGoalValues(type)[1][index]==0)
            return StaticField<TextManager>.get.LOCK;
        return GetGoalValuesString(type, useLock)[index];
    }
    /// <summary>
    /// Formats each value by goal type: Destroy as "x3", Cleaning as "1-5", and Supply always as
    /// the standard supply text. With useLock, locked entries are replaced by the lock text.
    /// </summary>
    internal string[] GetGoalValuesString(GoalType type, bool useLock = true)
    {
        var result = GetGoalValues(type)[0].Select(g=>g.ToString()).ToArray();
        switch (type)
        {

            case GoalType.Supply:
                for (var i = 0; i < result.Length; i++)
                    result[i] = StaticField<TextManager>.get.GOAL_SUPPLY_STANDART;
                break;
            case GoalType.Destroy:
                for (var i = 0; i < result.Length; i++)
                    result[i] ="x"+ result[i];
                break;
            case GoalType.Cleaning:
                for (var i = 0; i < result.Length; i++)
                    result[i] = "1-" + result[i];
                break;
        }

        if (useLock)
        {
            for (var i = 0; i < result.Length; i++)
            {
                if (GetGoalValues(type)[1][i]==0)
                    result[i]= StaticField<TextManager>.get.LOCK;
            }
        }

        return result;
    }

    /// <summary>
    /// The index is clamped to the unlocked range. Example: with two Destroy entries unlocked,
    /// index 4 becomes 1 and returns 2. The first entry always starts unlocked, so the range is
    /// never empty.
    /// </summary>
    internal int GetGoalValue(GoalType type, int index)
    {
        var values = GetGoalValues(type)[0];
        index = index.Clamp(0, GetGoalValues(type)[1].Count(t=>t==1) - 1);
        return values[index];
    }
    internal string GoalToStringAndValue(GoalType goal, int Value)
    {
        // Passes useLock as false, so a locked value still shows its number.
        return GoalToString(goal)+" : "+ GetGoalValueStringByValue(goal, Value, false);
    }
    internal string GoalToString(GoalType goal)
    {
        switch (goal)
        {
            case GoalType.Score: return StaticField<TextManager>.get.SCORE;
            case GoalType.Time: return StaticField<TextManager>.get.TIME;
            case GoalType.Destroy: return StaticField<TextManager>.get.DESTROY;
            case GoalType.Supply: return StaticField<TextManager>.get.SUPPLY;
            case GoalType.Cleaning: return StaticField<TextManager>.get.CLEANING;
            default: throw new ArgumentOutOfRangeException("goal", goal, null);
        }
    }
    /// <summary>
    /// Casts any int to GoalType without checking. Values outside the enum reach the switch
    /// defaults in the methods here, which throw.
    /// </summary>
    internal GoalType StringToGoal(int index)
    {
        return (GoalType)index;
    }

    /// <summary>
    /// Label for the first record value: a Score goal records time, a Time goal records score, and
    /// the other goals record moves, matching REC_1V.
    /// </summary>
    internal string BEST_ValueName(GoalType goal)
    {
        switch (goal)
        {
            case GoalType.Score:return StaticField<TextManager>.get.BEST_TIME;
            case GoalType.Time:return StaticField<TextManager>.get.BEST_SCORE;
            case GoalType.Supply:return StaticField<TextManager>.get.BEST_MOVES;
            case GoalType.Destroy:return StaticField<TextManager>.get.BEST_MOVES;
            case GoalType.Cleaning:return StaticField<TextManager>.get.BEST_MOVES;
            default:throw new ArgumentOutOfRangeException("goal", goal, null);
        }
    }
    /// <summary>
    /// The first value stored in a win record for the goal type: time for Score, score for Time,
    /// and moves for the rest. When !game is true the value is -1. The call rewrites the shared
    /// result field.
    /// </summary>
    internal Dint REC_1V(GameAbstract game, GoalType goal)
    {
        switch (goal)
        {
            case GoalType.Score:
                result.Set(StaticField<TextManager>.get.TIME_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.GameTime, 
                    true, true);
                return result;
            case GoalType.Time:
                result.Set(StaticField<TextManager>.get.SCORE_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.uimanager.memoryScore.Get(), 
                    false, false);
                return result;
            case GoalType.Supply:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Destroy:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Cleaning:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            default:
                throw new ArgumentOutOfRangeException("goal", goal, null);
        }
    }

    /// <summary>
    /// The second record value: moves for Score and Time, and game time for Supply, Destroy and
    /// Cleaning. The same -1 and shared-field rules as REC_1V apply.
    /// </summary>
    internal Dint REC_2V(GameAbstract game, GoalType goal)
    {
        switch (goal)
        {
            case GoalType.Score:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Time:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Supply:
                result.Set(StaticField<TextManager>.get.TIME_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.GameTime, 
                    true, true);
                return result;
            case GoalType.Destroy:
                result.Set(StaticField<TextManager>.get.TIME_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.GameTime, 
                    true, true);
                return result;
            case GoalType.Cleaning:
                result.Set(StaticField<TextManager>.get.TIME_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.GameTime, 
                    true, true);
                return result;
            default:
                throw new ArgumentOutOfRangeException("goal", goal, null);
        }
    }

    /// <summary>
    /// The primary ranking value in GetCandidates: the score for Score and Time goals, and
    /// otherwise the sum of currentVal over the game's non-Score and non-Time goals. Example:
    /// Supply at 3 plus Destroy at 2 gives 5. GoalChecker must already hold the game, or the lookup
    /// throws.
    /// </summary>
    internal Dint MP_1V(GameAbstract game, GoalType goal)
    {
         switch (goal)
        {
            case GoalType.Score:
                result.Set(StaticField<TextManager>.get.SCORE_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.uimanager.memoryScore.Get(), 
                    false, false);
                return result;
            case GoalType.Time:
                result.Set(StaticField<TextManager>.get.SCORE_TEXT, 
                    !game ? 
                        -1 : 
                        (int)game.uimanager.memoryScore.Get(), 
                    false, false);
                return result;
            case GoalType.Supply:
                result.Set(StaticField<TextManager>.get.AMOUNT,
                    !game
                        ? -1
                        : GoalChecker[game].Select(
                                c => c.goalType == GoalType.Score || c.goalType == GoalType.Time ? 0 : c.currentVal)
                            .Sum(), 
                    false, false);
                return result;
            case GoalType.Destroy:
                result.Set(StaticField<TextManager>.get.AMOUNT, 
                    !game ? 
                        -1 : 
                        GoalChecker[game].Select(c=>c.goalType == GoalType.Score || c.goalType == GoalType.Time? 0 : c.currentVal).Sum(), 
                    false, false);
                return result;
            case GoalType.Cleaning:
                result.Set(StaticField<TextManager>.get.AMOUNT, 
                    !game ? 
                        -1 : 
                        GoalChecker[game].Select(c=>c.goalType == GoalType.Score || c.goalType == GoalType.Time? 0 : c.currentVal).Sum(), 
                    false, false);
                return result;
            default:
                throw new AccessViolationException();
        }
    }
    /// <summary>
    /// The secondary ranking value is the move count for every goal type, or -1 when !game is true.
    /// </summary>
    internal Dint MP_2V(GameAbstract game, GoalType goal)
    {
        switch (goal)
        {
            case GoalType.Score:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Time:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Supply:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Destroy:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            case GoalType.Cleaning:
                result.Set(StaticField<TextManager>.get.MOVES, 
                    !game ? 
                        -1 : 
                        game.uimanager.Moves, 
                    false, true);
                return result;
            default:
                throw new ArgumentOutOfRangeException("goal", goal, null);
        }
    }
}
