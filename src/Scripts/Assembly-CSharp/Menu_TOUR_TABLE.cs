/*
 * Drives a tournament bracket screen: each stage of the bracket is a copy of a template stage,
 * laid out one canvas width apart under StageAnchor. The anchor slides sideways toward targetX,
 * which SetStage and touch drags set. OpenWindow works out the stage and round layout from the
 * player counts in tour_data and builds the stage views, and RefrasheStates redraws names, maps,
 * scores and winner links from the stored round data. StartGame checks that maps are set, fixes
 * the generated maps before the first played round and launches a session for the first unfinished
 * round, keeping it in nextRound. SetCurrentWineer must follow that call to record the result.
 * While a round's map selector is open, mapSelectOpen blocks new selections and makes the back
 * action close only the selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
internal class Menu_TOUR_TABLE : SubMenu<Menu_TOUR_TABLE>, ESCAPECALLER
    {
        public RectTransform StageAnchor;
        public RectTransform mapSelectorAnchorRect;
        public MapSelector mapSelector;
        public Button ScreenBlock;

        public STAGE_ITEM Stage_Prefab;

        public RectTransform TargetMapPlace;

        public Text startRoundText, currentRoundText;

        /// <summary>
        /// One view per stage, indexed by stage number; every OpenWindow call rebuilds the array.
        /// </summary>
        internal STAGE_ITEM[] STAGES;

        public OnDownHandler onDownHandler;

        public GameObject cat;

        Mask thisMask;

        Image thisImage;

        /// <summary>
        /// -1 means no stage is shown yet, so the next SetStage call always counts as a change and
        /// plays the move sound.
        /// </summary>
        internal int currentStage = -1;

        /// <summary>
        /// Round launched by StartGame and consumed by SetCurrentWineer, which reads it and then
        /// clears it; null whenever no session from this screen is pending.
        /// </summary>
        ROUND_DATA nextRound;

        internal TOUR_DATA tour_data;

        /// <summary>
        /// Horizontal anchor position the stage strip moves toward in Update; for stage n it is -n
        /// times the canvas width.
        /// </summary>
        float targetX;

        /// <summary>
        /// Hides the template stage so only its copies show, and parents the cat object to the
        /// stage strip so it scrolls with the stages.
        /// </summary>
        void AwakeManual()
        {
            thisMask = GetComponent<Mask>();
            thisImage = GetComponent<Image>();
            Stage_Prefab.gameObject.SetActive(false);

            mapSelector.OnMapChanged += OnMapChanged;
            cat.transform.SetParent(StageAnchor);
            cat.gameObject.SetActive(true);
            onDownHandler.OnDown += OnDown;
        }

        ROUND_ITEM selectedRound;

        ROUND_MAP selectRoundData;

        /// <summary>
        /// Lets a button on a stage start a horizontal drag: a press on it is routed to
        /// OnPointerDown together with the button itself.
        /// </summary>
        internal void RegistrateDragButton(OprtimizeButtons but)
        {
            but.onDownHandler.OnDown += (sender, args) =>
            {
                OnPointerDown(but, args);
            };
        }

        void OnPointerDown(OprtimizeButtons but, OnDownHandlerArgs onDownHandlerArgs)
        {
            Vector2 startLocal;

            MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
            // The start point is taken in the local space of the drag area so later finger
            // positions can be compared against it.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(onDownHandler.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out startLocal);

            bool end = false;

            // Tracks the touch until it ends or the drag has been handed off to OnDown.
            StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT,
                () => { return end || touch.phase == TouchPhase.Ended; },
                () => {

                    Vector2 currentLocal;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(onDownHandler.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out currentLocal);
                    // Past 20 local units of sideways movement the press becomes a stage drag: the
                    // button's touchID is bumped, tracking stops, and OnDown takes over the same
                    // pointer. For example, a start at x 100 and a current x of 125 crosses the
                    // limit.
                    if (Math.Abs(currentLocal.x - startLocal.x) > 20f)
                    {
                        but.touchID++;
                        end = true;
                        OnDown(null, OnDownHandlerArgs.GetArgs(onDownHandlerArgs.eventData));
                    }

                },
                null,
                () =>
                {

                }, CheckType.After);

        }

        void OnDown(object sender, OnDownHandlerArgs onDownHandlerArgs)
        {
            Vector2 startLocal;

            MyTouchModule.MyTouch touch = StaticField<MainManager>.get.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
            // Captured so the drag can tell whether something else, such as a move arrow, changed
            // the stage while the finger was down; such a change also ends the tracking.
            int oldStage = currentStage;

            float velocity = 0f, startTarget = targetX;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(onDownHandler.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out startLocal);
            // currentLocal.x holds the unsmoothed drag target, starting from the current targetX.
            Vector2 currentLocal = new Vector2(targetX, 0);

            StaticField<MainManager>.get.AddPredAction(null, ActionType.INPUT_EVENT,
                () => { return touch.phase == TouchPhase.Ended || oldStage != currentStage; },
                () => {
                    Vector2 someLocal;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(onDownHandler.thisRect, touch.position, StaticField<CameraManager>.get.UICamera, out someLocal);

                    // Each frame adds 1.1 times the finger's local movement since the last frame,
                    // then clamps the result to the range of stage positions, so dragging 100
                    // units moves the target 110.
                    currentLocal.x += (someLocal.x - startLocal.x) * 1.1f;
                    startLocal = someLocal;
                    currentLocal.x = Mathf.Clamp(currentLocal.x, targetMin, targetMax);

                    // targetX follows the drag target with a 0.03 second SmoothDamp; velocity
                    // lives in the closure, so damping carries on across frames.
                    targetX = Mathf.SmoothDamp(targetX, currentLocal.x, ref velocity, 0.03f);

                },
                () => {
                    // When the drag finishes without an outside stage change, the stage nearest
                    // the released position becomes current, and SetStage snaps targetX to it.
                    if (oldStage == currentStage)
                    {
                        int newStage = GetStageByPos(currentLocal.x, oldStage);
                        SetStage(newStage);
                    }
                },
                () => {
                    // The last delegate puts targetX back to its value at the press when the stage
                    // is still unchanged.
                    if (oldStage == currentStage)
                    {
                        targetX = startTarget;
                    }
                },
                CheckType.DoubleCheck);


        }

        /// <summary>
        /// Each call does one of four things: it scrolls to a stage whose map is missing, offers a
        /// new tournament when every round is finished, scrolls to the next round's stage, or
        /// starts a session for that round.
        /// </summary>
        public void StartGame()
        {
            int oldStageID = -1;

            // Only the first round met for each stage is checked, because later rounds in a stage
            // can inherit its map. The check relies on AllRounds listing a stage's rounds
            // together.
            foreach (var d in tour_data.AllRounds)
            {
                if (oldStageID != d.StageIndex)
                {
                    oldStageID = d.StageIndex;
                    if (d.roundMaps[0] == null || !d.roundMaps[0].HaveMap())
                    {
                        StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextManager>.get.PLEASE_SETUP_MAP, null);
                        SetStage(d.StageIndex);
                        return;
                    }
                }
            }

            // Before the first played round the maps are fixed once. Each round without its own
            // map takes the map of the nearest earlier round in the same stage, and the result is
            // cloned into generatedMap along with its bonuses.
            if (!tour_data.TourWasStart)
            {
                foreach (var d in tour_data.AllRounds)
                {
                    ROUND_MAP usedMap = d.roundMaps[0];

                    // Walks back from this round: for example, round 2 without a map falls back to
                    // round 1, then to round 0.
                    for (int i = d.RoundLocalIndex; i >= 0 && (usedMap == null || !usedMap.HaveMap()); i--)
                    {
                        usedMap = tour_data.stage_data[d.StageIndex].round_data[i].roundMaps[0];
                    }

                    // A round that still has no map stops the start; rounds handled before it keep
                    // their generated maps.
                    if (usedMap == null || !usedMap.HaveMap())
                    {
                        Debug.LogError("Map No Generate In Tournament");
                        return;
                    }

                    Dictionary<string, int> bonusList = new Dictionary<string, int>();

                    d.generatedMap[0] = usedMap.GetMap(this.mapSelector, ref bonusList).CloneWithSameID();
                    d.generatedBonus[0] = bonusList;
                }

                for (int i = 0; i < tour_data.activePlayerData.PlayersList.Length; i++)
                {
                    tour_data.activePlayerData.PlayersList[i].overrideName = tour_data.activePlayerData.PlayersList[i].name;
                    tour_data.activePlayerData.PlayersList[i].dotSkin = tour_data.activePlayerData.PlayersList[i].dotSkin;
                }
            }


            // The first unfinished round in AllRounds order is the one to play next.
            nextRound = tour_data.AllRounds.FirstOrDefault(r=>!r.wasComplete);

            if (nextRound == null)
            {
                StaticField<WindowsManager>.get.ShowConformWindow(StaticField<TextManager>.get.CREATE_NEW_TOURNIR, null, () =>
                {
                    // Ignored while a map selector is open; otherwise the tournament data is
                    // cleared and the tour type menu reopens.
                    if (mapSelectOpen) return;

                    StaticField<Menu_TOUR_TYPE>.get.ClearTourData();
                    tour_data = null;
                    BackAction();
                    StaticField<Menu_TOUR_TYPE>.get.OpenWindow(null, null, null);
                });
            }
            else
            {
                // When the next round is on another stage, the first press only scrolls to that
                // stage, and a second press starts the round.
                if (this.currentStage != nextRound.StageIndex)
                {
                    //JUST SET VIEW TO NEXT STAGE ROUND
                    SetStage(nextRound.StageIndex);
                    return;
                }

                Dictionary<string, int> bonusList = nextRound.generatedBonus[0];
                Map map = nextRound.generatedMap[0];


                // Seat rotations chosen in the menu for the default player count, converted to
                // bytes.
                byte[] currentSelectPlayerRotation = StaticField<SessionManager>.get.MenuStates.PLAYERRotate[StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex].Select(a => (byte)a).ToArray();

                // Extra rotations are trimmed to the round's player count. With four entries and
                // two players, index 1 is removed, leaving three, and then index 2, leaving two.
                // With three players, only index 1 is removed.
                if(currentSelectPlayerRotation.Length == 4 && currentSelectPlayerRotation.Length > nextRound.PlayersCount)
                {
                    ArrayUtility.RemoveAt(ref currentSelectPlayerRotation, 1);
                }

                if (currentSelectPlayerRotation.Length == 3 && currentSelectPlayerRotation.Length > nextRound.PlayersCount)
                {
                    ArrayUtility.RemoveAt(ref currentSelectPlayerRotation, 2);
                }

                // Players are found from the round's lines through fallBackPlayerId, limited to
                // the round's player count and reversed, because the lines show players in the
                // reverse of their PlayersList order.
                IEnumerable<ActivePlayers> playersForWin = this.STAGES[nextRound.StageIndex].Rounds[nextRound.RoundLocalIndex].PlayerLines.Select(l => tour_data.activePlayerData.PlayersList.First(p => p.PTRtoGlobal == l.fallBackPlayerId)).Take(nextRound.PlayersCount).Reverse();


                // Round is one-based, so stage index 0 becomes round 1, and finalRound marks the
                // last stage. A map without editor data gives DotsCount -1 and no precached grid.
                SessionData sd = new SessionData()
                {
                    PlayerNames = playersForWin.Select(d=> d.name).ToArray(),
                    PlayersDotSkin = playersForWin.Select(d => d.dotSkin).ToArray(),
                    PlayerRotation = currentSelectPlayerRotation.ToArray(),
                    PlayersCount = nextRound.PlayersCount,
                    sessionType = SessionType.Tournament,
                    gameType = GameType.DotsBox,
                    TimeChallangeDiff = Difficult.Normal,
                    map = map,
                    bonuses = bonusList,
                    allowLost = true,
                    DotsCount = map.editorData == null ? -1 : map.editorData.DotCount,
                    precacheGrid = map.editorData == null ? null : map.editorData.DotType == null ? null : map.editorData.DotType.To2DArray(),
                    Round =nextRound.StageIndex +1,
                    finalRound = nextRound.StageIndex == STAGES.Length-1
                };
                StaticField<SessionManager>.get.InitializeLevel(sd);
                StaticField<MenuManager>.get.isOpen = false;

            }
        }

        /// <summary>
        /// Records the session's outcome into nextRound, so StartGame must have set nextRound
        /// first. Index i of the game list maps to the same index in the value arrays and in
        /// winnerIndex.
        /// </summary>
        public void SetCurrentWineer(List<GameAbstract> currentGame, GameAbstract winner)
        {
            tour_data.TourWasStart = true;

            for (int i = 0; i< currentGame.Count; i++)
            {
                GameAbstract game = currentGame[i];

                // Each game's first goal decides which pair of values the GoalManager reports for
                // it.
                nextRound.firstValueGoal[i] = game.map.MapParamsStruct.goal[0];
                nextRound.firstValue[i] = StaticField<GoalManager>.get.MP_1V(game, nextRound.firstValueGoal[i]);
                nextRound.secondValue[i] = StaticField<GoalManager>.get.MP_2V(game, nextRound.firstValueGoal[i]);

                if (ReferenceEquals(game, winner))
                {
                    nextRound.winnerIndex = i;
                }

            }

            // Read before nextRound is cleared, so the winner screen can still use this round's
            // lines and value names.
            ROUND_ITEM currentRound = STAGES[nextRound.StageIndex].Rounds[nextRound.RoundLocalIndex];

            nextRound = null;

            StaticField<Menu_TOUR_TYPE>.get.SAVE_LAST_DATA();

            // After the last round, the bracket is redrawn and the winner screen is shown.
            if (tour_data.AllRounds.All(r => r.wasComplete))
            {
                RefrasheStates();
                StaticField<Menu_WINNERSCREEN>.get.Show(currentGame, currentRound.PlayerLines, currentRound.FirstValue_Name.text, currentRound.SecondValue_Name.text);
            }

        }

        void CheckStageData(List<int> stagesRounds)
        {
            for (int i = 0; i < stagesRounds.Count; i++)
            {
                for (int j = 0; j < stagesRounds[i]; j++)
                {
                    if (i == 0)
                    {
                        tour_data.stage_data[i].round_data[j].nextLocalRound = j / tour_data.stage_data[i].round_data[j].PlayersCount;
                        tour_data.stage_data[i].round_data[j].nextLineLocalPos = j % tour_data.stage_data[i].round_data[j].PlayersCount;
                    }
                    else if (i != stagesRounds.Count - 1)
                    {
                        tour_data.stage_data[i].round_data[j].nextLocalRound = j / tour_data.stage_data[i].round_data[j].PlayersCount;
                        tour_data.stage_data[i].round_data[j].nextLineLocalPos = j % tour_data.stage_data[i].round_data[j].PlayersCount;
                    }
                }
            }
        }

        /// <summary>
        /// Builds empty round records for every stage. Rounds in stage 0 hold ScreenPlayerCount
        /// players. In later stages, a round's player count is the previous stage's round count
        /// divided by this stage's, rounded up, except in the last stage, where the division
        /// truncates. For 12 players at 4 per screen, the stages have 3 and 1 rounds, and the final
        /// holds 3 players.
        /// </summary>
        void InitializeStagesData(List<int> stagesRounds)
        {
            tour_data.stage_data = new STAGE_DATA[stagesRounds.Count];

            for (int i = 0; i < stagesRounds.Count; i++)
            {
                tour_data.stage_data[i] = new STAGE_DATA()
                {
                    StageIndex = i,
                    round_data = new ROUND_DATA[stagesRounds[i]]
                };

                for (int j = 0; j < stagesRounds[i]; j++)
                {
                    tour_data.stage_data[i].round_data[j] = new ROUND_DATA()
                    {
                        RoundLocalIndex = j,
                        StageIndex = i
                    };
                    if (i == 0)
                    {
                        tour_data.stage_data[i].round_data[j].PlayersCount = tour_data.ScreenPlayerCount;
                    }
                    else
                    {
                        if (i == stagesRounds.Count - 1)
                        {
                            tour_data.stage_data[i].round_data[j].PlayersCount = stagesRounds[i - 1] / stagesRounds[i];
                        }
                        else
                        {
                            tour_data.stage_data[i].round_data[j].PlayersCount = Mathf.CeilToInt((float)stagesRounds[i - 1] / stagesRounds[i]);
                        }
                    }
                }
            }
        }

        public override void OpenWindow(ISubMenu callBack, ISubMenu callForward, object addParams = null)
        {
            if (STAGES != null)
            {
                // Stage views left from an earlier opening are destroyed before new ones replace
                // them.
                foreach (var s in STAGES.Where(t => t.gameObject))
                {
                    Destroy(s.gameObject);
                }
            }

            this.tour_data = (TOUR_DATA)SendData;
            nextRound = null;



            thisMask.enabled = false;
            thisImage.enabled = false;
           
            // Round counts per stage. The first stage seats ScreenPlayerCount players per round,
            // and each later stage has the previous count divided by ScreenPlayerCount, rounded
            // up, until one round remains. 16 players at 4 give [4, 1]; 8 players at 2 give [4, 2,
            // 1].
            List<int> stagesRounds = new List<int> { tour_data.TotalPlayerCount / tour_data.ScreenPlayerCount };

            while (stagesRounds.Last() != 1)
            {
                stagesRounds.Add(Mathf.CeilToInt((float)stagesRounds.Last() / tour_data.ScreenPlayerCount));
            }

            // Stored stage data is reused so results survive reopening; only a fresh tournament
            // gets new records.
            if (tour_data.stage_data == null)
            {
                InitializeStagesData(stagesRounds);
            }

            CheckStageData(stagesRounds);
            STAGES = new STAGE_ITEM[stagesRounds.Count];

            int roundsBefore = 0;

            for (int i = 0; i < stagesRounds.Count; i++)
            {
                STAGES[i] = GameObject.Instantiate(Stage_Prefab, StageAnchor);
                // Each stage is moved to a sibling index counted down from the template's, one
                // step lower per stage.
                STAGES[i].transform.SetSiblingIndex(Stage_Prefab.transform.GetSiblingIndex() - i);
                STAGES[i].gameObject.SetActive(true);
                STAGES[i].thisRect.localScale = Vector3.one;
                // Stage i sits i canvas widths to the right of the anchor, which matches the
                // -width * stage target set in SetStage.
                STAGES[i].thisRect.anchoredPosition = new Vector2(StaticField<MainManager>.get.canvasRect.rect.width * i, 0);

                STAGES[i].StageIndex = i;
                // Round numbers continue across stages: with [4, 1], stage 1 starts at round 5.
                STAGES[i].InitializeRounds(stagesRounds[i], roundsBefore + 1);
                STAGES[i].StageText.text = StaticField<TextManager>.get.STAGE + " " + (i + 1);

                // Back and forward arrows appear only where a neighbouring stage exists, and only
                // the last stage gets the highlight.
                STAGES[i].MoveState[0].gameObject.SetActive(i != 0);
                STAGES[i].MoveState[1].gameObject.SetActive(i != stagesRounds.Count - 1);
                STAGES[i].lastHightlight.SetActive(i == stagesRounds.Count - 1);

                // Copy of i for the listeners; capturing the loop variable itself would make every
                // listener see its final value.
                int ind = i;

                if (STAGES[i].MoveState[0].gameObject.activeSelf)
                {
                    STAGES[i].MoveState[0].methods.AddListener(() => {

                        SetStage(ind - 1);
                    });
                }

                if (STAGES[i].MoveState[1].gameObject.activeSelf)
                {
                    STAGES[i].MoveState[1].methods.AddListener(() => {

                        SetStage(ind + 1);
                    });
                }


                roundsBefore += stagesRounds[i];
            }

            var lastNoCompleteRound = tour_data.AllRounds.FirstOrDefault(r=>!r.wasComplete);

            // Opens on the stage of the first unfinished round, or on the last stage when every
            // round is finished.
            SetStage(lastNoCompleteRound == null ? tour_data.AllRounds.Last().StageIndex : lastNoCompleteRound.StageIndex);

            // The anchor jumps straight to the target, so the screen opens without sliding across
            // stages.
            Vector2 localpos = StageAnchor.anchoredPosition;
            localpos.x = targetX;
            StageAnchor.anchoredPosition = localpos;



            StaticField<Menu_TOUR_TYPE>.get.Pos = SubMenuPos.Left;
            Pos = SubMenuPos.Center;

        }


        /// <summary>
        /// Turns a strip position into a stage index by dividing by the canvas width: with width
        /// 1000, -1300 gives 1.3. The value passed to MathFix.RoundToInt is 0.9 when the position
        /// lies before the old stage and 0.1 otherwise, so the result depends on which way the
        /// strip was dragged. A bracket with one stage always gives 0.
        /// </summary>
        int GetStageByPos(float pos, int oldStage)
        {
            int maxStage = tour_data.AllRounds.Max(r => r.StageIndex);
            if(maxStage == 0)
                return 0;

            float stagePos = Math.Abs(pos / -StaticField<MainManager>.get.canvasRect.rect.width);

            if(stagePos < oldStage)
                return MathFix.RoundToInt(stagePos, 0.9f);
            else
                return MathFix.RoundToInt(stagePos, 0.1f);

        }

        /// <summary>
        /// Leftmost strip position, the one that shows the last stage; for example, three stages
        /// and width 1000 give -2000.
        /// </summary>
        float targetMin
        {
            get
            {
                int maxStage = tour_data.AllRounds.Max(r => r.StageIndex);

                return -StaticField<MainManager>.get.canvasRect.rect.width  * maxStage;
            }
        }

        /// <summary>
        /// Rightmost strip position, the one that shows stage 0.
        /// </summary>
        float targetMax
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets the stage and the strip's target; Update performs the move itself. The move sound
        /// plays only on a real change, while EventBraker is called every time.
        /// </summary>
        void SetStage(int stage)
        {
            if (currentStage != stage)
                StaticField<SoundManager>.get.MenuMover();

            StaticField<MainManager>.get.EventBraker(null, null);
            this.currentStage = stage;
            this.targetX = -StaticField<MainManager>.get.canvasRect.rect.width   * stage;
        }


        /// <summary>
        /// Redraws the whole bracket from tour_data. When the map selector is open, it first writes
        /// the selection into the round being edited.
        /// </summary>
        protected override void RefrasheStates()
        {

            if (mapSelectOpen && selectRoundData != null)
            {
                // A chosen saved map is stored by its unique ID along with a copy of its bonuses;
                // with no saved map chosen, the selector's generator settings are kept instead.
                if (mapSelector.mapSelected != null)
                {
                    selectRoundData.mapConfig.FSMapBonus = mapSelector.mapSelected.MapParamsStruct.mapBonus.CloneBonus();
                    selectRoundData.useCustomMap = true;
                    selectRoundData.uniqueMapID = mapSelector.mapSelected.UniqueID;

                }
                else
                {
                    selectRoundData.mapConfig = mapSelector.targetConfig.Refresh(selectRoundData.mapConfig);
                    selectRoundData.useCustomMap = false;
                    selectRoundData.uniqueMapID = null;
                }
            }



            for (int i = 0; i < tour_data.TotalPlayerCount / tour_data.ScreenPlayerCount; i++)
            {

                ActivePlayers[] array = ArrayUtility.Take(tour_data.activePlayerData.PlayersList, i * tour_data.ScreenPlayerCount, (i + 1) * tour_data.ScreenPlayerCount);

                for (int j = 0, hh = STAGES[0].Rounds[i].PlayerLines.Length; j < hh; j++)
                {
                    if (j >= array.Length)
                    {
                        STAGES[0].Rounds[i].PlayerLines[j].gameObject.SetActive(false);
                    }
                    else
                    {
                        STAGES[0].Rounds[i].PlayerLines[j].gameObject.SetActive(true);

                        STAGES[0].Rounds[i].PlayerLines[j].Name.text = array[array.Length - 1 - j].name;

                        byte ptr = array[array.Length - 1 - j].PTRtoGlobal;

                        // Player labels are one-based, so a PTRtoGlobal of 0 shows as P1.
                        STAGES[0].Rounds[i].PlayerLines[j].PlayerIndex.text = "P" + (ptr + 1);
                        STAGES[0].Rounds[i].PlayerLines[j].higlightO.gameObject.SetActive(false);
                        STAGES[0].Rounds[i].PlayerLines[j].fallBackPlayerId = ptr;

                    }
                }
            }
            ROUND_DATA[] allR = tour_data.AllRounds;

            // map carries over from round to round within a stage, so a round without its own map
            // shows the last map set before it; it resets at each new stage.
            int oldStageID = -1;
            Map map = null;
            Dictionary<string, int> bonusList = new Dictionary<string, int>();

            foreach (var r in allR)
            {
                if(oldStageID != r.StageIndex)
                {
                    map = null;
                }

                oldStageID = r.StageIndex;
                var round = STAGES[r.StageIndex].Rounds[r.RoundLocalIndex];

                if (r.roundMaps[0] != null && r.roundMaps[0].HaveMap())
                {
                    map = r.roundMaps[0].GetMap(this.mapSelector, ref bonusList);
                }
                // The copy arrow marks a round that uses an inherited map, and the remove button
                // marks a round with its own map; both are hidden once the tournament has started.
                round.ArrowCopy.gameObject.SetActive(!tour_data.TourWasStart && map != null && (r.roundMaps[0] == null || !r.roundMaps[0].HaveMap()));
                round.RemoveMAPData.gameObject.SetActive(!tour_data.TourWasStart && r.roundMaps[0] != null && r.roundMaps[0].HaveMap());
                round.FightIcon.gameObject.SetActive(false);
                round.ConnectLine.gameObject.SetActive(false);
                round.mapFiller.gameObject.SetActive(map != null);
                if(map != null)
                {
                    round.mapFiller.Fill(map);
                }

                round.CompleteIcon.gameObject.SetActive(r.wasComplete);
                // The lock shows on unfinished rounds that have no map to show.
                round.MapScreenNeedAddLock.gameObject.SetActive(map == null && !r.wasComplete);

                STAGES[r.StageIndex].Rounds[r.RoundLocalIndex].SHOW_SCORE_OBJECT.SetActive(r.wasComplete);

                // Each round is expected to have at least four player lines; score objects show
                // only for finished rounds.
                for (int i = 0; i < 4; i++)
                {
                    STAGES[r.StageIndex].Rounds[r.RoundLocalIndex].PlayerLines[i].ScoreObject.gameObject.SetActive(r.wasComplete);
                }

                if (r.wasComplete)
                {
                    round.mapFiller.gameObject.SetActive(false);
                    // Value names come from the first game's goal.
                    STAGES[r.StageIndex].Rounds[r.RoundLocalIndex].FirstValue_Name.text = StaticField<GoalManager>.get.MP_1V(null, r.firstValueGoal[0] ).ValueName;
                    STAGES[r.StageIndex].Rounds[r.RoundLocalIndex].SecondValue_Name.text = StaticField<GoalManager>.get.MP_2V(null, r.firstValueGoal[0]).ValueName;
                    for (int i = 0; i < 4; i++)
                    {
                        WIN_M_Line line = STAGES[r.StageIndex].Rounds[r.RoundLocalIndex].PlayerLines[i];

                        line.gameObject.SetActive(i < r.PlayersCount);

                        if (i < r.PlayersCount)
                        {
                            line.firstValue = r.firstValue[r.PlayersCount - 1 - i];
                            line.secondValue = r.secondValue[r.PlayersCount - 1 - i];
                        }

                    }

                    WIN_M_Line enebleLine = STAGES[r.StageIndex].Rounds[r.RoundLocalIndex].PlayerLines[r.PlayersCount - 1 - r.winnerIndex];

                    enebleLine.higlightO.SetActive(true);

                    // A finished round that feeds a later stage copies its winner's label, name
                    // and id into its slot there. That copied id is how StartGame later finds the
                    // winner as a player of the next round.
                    if (r.nextLocalRound != -1)
                    {
                        round.ConnectLine.gameObject.SetActive(true);

                        WIN_M_Line mLine = STAGES[r.StageIndex + 1].Rounds[r.nextLocalRound].PlayerLines[r.nextLineLocalPos];

                        // The first and last rounds of a stage set the connecting line's endpoints
                        // one way, and inner rounds set them the other way.
                        if(r.RoundLocalIndex == 0 || r.RoundLocalIndex == STAGES[r.StageIndex].Rounds.Length-1)
                        {
                            round.ConnectLine.OUT_POSITION = enebleLine.outPosition.transform.position;
                            round.ConnectLine.IN_POSITION = mLine.inPosition.transform.position;
                        }
                        else
                        {
                            round.ConnectLine.IN_POSITION = enebleLine.outPosition.transform.position;
                            round.ConnectLine.OUT_POSITION = mLine.inPosition.transform.position;
                        }

                        mLine.PlayerIndex.text = enebleLine.PlayerIndex.text;
                        mLine.Name.text = enebleLine.Name.text;
                        mLine.fallBackPlayerId = enebleLine.fallBackPlayerId;
                        mLine.gameObject.SetActive(true);
                        mLine.ScoreObject.SetActive(false);
                        mLine.higlightO.SetActive(false);
                    }
                }
                else if(r.nextLocalRound != -1)
                {
                    // An unfinished round hides its slot in the next stage until a winner is
                    // known.
                    STAGES[r.StageIndex + 1].Rounds[r.nextLocalRound].PlayerLines[r.nextLineLocalPos].gameObject.SetActive(false);
                }
            }

            startRoundText.gameObject.SetActive(true);
            currentRoundText.gameObject.SetActive(false);

            foreach(var sm in STAGES)
            {
                sm.EnableThenActive.SetActive(false);
            }

            // Once play has begun, the first unfinished round gets the fight icon, its title
            // replaces the start text, and its stage turns on EnableThenActive.
            if (tour_data.TourWasStart)
            {
                ROUND_DATA currentRound = allR.FirstOrDefault(r => !r.wasComplete);

                if(currentRound != null)
                {
                    STAGES[currentRound.StageIndex].Rounds[currentRound.RoundLocalIndex].FightIcon.gameObject.SetActive(true);
                    startRoundText.gameObject.SetActive(false);
                    currentRoundText.gameObject.SetActive(true);
                    currentRoundText.text = STAGES[currentRound.StageIndex].Rounds[currentRound.RoundLocalIndex].RoundText.text;
                    STAGES[currentRound.StageIndex].EnableThenActive.SetActive(true);

                }
            }

        }

        private void OnMapChanged(object sender, EventArgs eventArgs)
        {
            // Forwards every map change from the selector to a refresh of the menu windows.
            StaticField<MenuManager>.get.RefreshWindows(-1);
        }

        public void BackAction()
        {
            _BackAction();
        }

        /// <summary>
        /// With the map selector open, back only closes it, dropping the escape handler and the
        /// round being edited. Otherwise it saves, leaves the bracket with no current stage and
        /// returns to the tour type menu, swapping the two menus' positions.
        /// </summary>
        protected override void _BackAction()
        {
            if (mapSelectOpen)
            {
                StaticField<MainManager>.get.EventBraker(null, null);
                StaticField<MainManager>.get.RemoveEscaper(this, this);
                ScreenBlock.gameObject.SetActive(false);
                mapSelectOpen = false;
                selectedRound = null;
                selectRoundData = null;
                return;
            }

            currentStage = -1;
            thisMask.enabled = true;
            thisImage.enabled = true;



            nextRound = null;
            StaticField<Menu_TOUR_TYPE>.get.SAVE_LAST_DATA();
            StaticField<Menu_TOUR_TYPE>.get.OpenWindow(null, null, true);

            Pos = SubMenuPos.Right;
            StaticField<Menu_TOUR_TYPE>.get.Pos = SubMenuPos.Center;

        }

        /// <summary>
        /// True while a round's map selector is shown. It blocks new selections and the
        /// new-tournament confirm, and it drives Update's panel animation toward open.
        /// </summary>
        internal bool mapSelectOpen;

        internal void SelectRoundMap(ROUND_ITEM round)
        {
            // Only a round on the visible stage can open the selector, and only while the selector
            // is closed.
            if (mapSelectOpen || round.StageIndex != currentStage) return;

            ScreenBlock.gameObject.SetActive(true);
            mapSelectOpen = true;
            StaticField<MainManager>.get.AddEscaper(this, this);

            selectedRound = round;

            // Vertical shift that Update applies to the strip so the chosen round lines up with
            // TargetMapPlace, less half this menu's height.
            offsetStage = -StageAnchor.parent.InverseTransformPoint(selectedRound.transform.position).y + StageAnchor.parent.InverseTransformPoint(TargetMapPlace.position).y - thisRect.rect.height / 2f;

            StaticField<MainManager>.get.EventBraker(null, null);

            // Searches back from this round, including the round itself, for the nearest round in
            // the stage with map data. The round then gets a new ROUND_MAP built from that data,
            // or an empty one if nothing was found.
            ROUND_MAP rData = null;
            for (int i = round.RoundLocalIndex; i >= 0 && rData == null; i--)
            {
                rData = tour_data.stage_data[round.StageIndex].round_data[i].roundMaps[0];
            }

            if(rData == null)
            {
                rData = tour_data.stage_data[round.StageIndex].round_data[round.RoundLocalIndex].roundMaps[0] = new ROUND_MAP();
            }
            else
            {
                rData = tour_data.stage_data[round.StageIndex].round_data[round.RoundLocalIndex].roundMaps[0] = new ROUND_MAP(rData);
            }

            selectRoundData = rData;

            // A custom map's ID preselects that map in the selector; otherwise null is passed.
            string str = selectRoundData.useCustomMap ? selectRoundData.uniqueMapID : null;

            // Once the tournament has started, the selector is limited: editing is turned off and
            // the additional block is turned on.
            mapSelector.EditorEnable = !tour_data.TourWasStart;
            mapSelector.AdditionalBlock = tour_data.TourWasStart;

            // The first opening of this record seeds its map settings from the current menu
            // states.
            if (!selectRoundData.wasInit)
            {
                selectRoundData.wasInit = true;
                selectRoundData.mapConfig = new MapConfigData(StaticField<SessionManager>.get.MenuStates);
                StaticField<MenuManager>.get.RefreshWindows(-1);
            }

            mapSelector.Initialize(str);
        }


        float openTime, offsetStage;

        void Update()
        {
            if (tour_data != null)
            {
                // The cat shows only before the tournament starts and while fadeTime is below 0.1.
                cat.gameObject.SetActive(!tour_data.TourWasStart && fadeTime < 0.1f);
            }


            // openTime moves between 0 and 1 at 4 per second, so the selector opens or closes in a
            // quarter second; the panel is deactivated only once it is fully closed.
            if (!mapSelectOpen)
            {
                openTime = Math.Max(openTime - Time.deltaTime * 4f, 0);
                if (openTime == 0f && mapSelectorAnchorRect.gameObject.activeInHierarchy)
                {
                    mapSelectorAnchorRect.gameObject.SetActive(false);
                }
            }
            else
            {
                openTime = Math.Min(openTime + Time.deltaTime * 4f, 1);
                if (!mapSelectorAnchorRect.gameObject.activeInHierarchy)
                {
                    mapSelectorAnchorRect.gameObject.SetActive(true);
                }
            }

            Vector2 anchorPos = StageAnchor.anchoredPosition;
            // The strip slides at 3000 units per second, so moving across a 1000-unit canvas takes
            // a third of a second.
            anchorPos.x = Mathf.MoveTowards(anchorPos.x, targetX, Time.deltaTime * 3000f);

            // The vertical offset eases from 0 to offsetStage as the selector opens.
            anchorPos.y = Mathf.Lerp(0, offsetStage, Mathf.SmoothStep(0, 1f, openTime));

            StageAnchor.anchoredPosition = anchorPos;


            Vector2 vp = mapSelectorAnchorRect.offsetMin;
            // The selector panel's edges ease from half the canvas height down to 0, which slides
            // the panel into place.
            vp.y = Mathf.LerpUnclamped(StaticField<MainManager>.get.canvasRect.rect.height/2f, 0, Mathf.SmoothStep(0, 1f, openTime));
            mapSelectorAnchorRect.offsetMin = vp;

            vp = mapSelectorAnchorRect.offsetMax;
            vp.y = Mathf.LerpUnclamped(StaticField<MainManager>.get.canvasRect.rect.height / 2f, 0, Mathf.SmoothStep(0, 1f, openTime));
            mapSelectorAnchorRect.offsetMax = vp;
        }
    }
