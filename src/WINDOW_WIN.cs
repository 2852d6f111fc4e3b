/*
 * Fills the end-of-game window variants from the winning game. WIN_M ranks every current game by
 * two goal values and lists the winner first. WIN_T merges the winner's time and move count into
 * the stored time-challenge records and shows the top rows. WIN_F shows the player's values beside
 * the map's stored best, and WIN_A keeps the results and, once enabled, opens the adventure
 * victory window instead. WIN_M_Line is the row these variants fill.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
class WINDOW_WIN : MonoBehaviour {
    public WIN_Abstract[] WIN_Windows;
    public AudioSource HISCOREAUDIO;

    internal WIN_Abstract currentWin;
}

abstract class WIN_Abstract : MonoBehaviour {
    /// <summary>
    /// Receives the finished winning game; each variant reads its session, map or UI manager to
    /// fill its texts.
    /// </summary>
    internal abstract void SetValues(GameAbstract winner);
}

class WIN_M : WIN_Abstract {
    public Text GoalText;
    public WIN_M_Line[] winLines;
    public Text ActionO;
    public Text TimeText;
    public Text playerWinName;
    public Text FirstColumnName;
    public Text SecondColumnName;

    internal override void SetValues(GameAbstract winner) {
        // Round -1 hides the stage label; any other round is shown after the STAGE text.
        if (winner.currentSession.Round == -1) {
            ActionO.gameObject.SetActive(false);
        } else {
            ActionO.gameObject.SetActive(true);
            ActionO.text = TextManager.get.STAGE + " " + winner.currentSession.Round;
        }

        // Only the first goal type and goal value of the map are used here.
        GoalType type = winner.currentSession.ref_Map.MapParamsStruct.goal[0];
        int goalValue = winner.currentSession.ref_Map.MapParamsStruct.goalValue[0];

        playerWinName.text = winner.currentSession.PlayerNames[winner.currentSession.currentPlayerIndex] + " " + TextManager.get.WIN;

        TimeText.text = "" + winner.GameTimeString;

        // Whether this is a tournament is read from the first current game, not from the winner.
        if (GameManager.get.currentGame[0].currentSession.sessionType == SessionType.Tournament) {
            Menu_TOUR_TABLE.get.SetCurrentWineer(GameManager.get.currentGame, winner);
        }

        // Builds one row per current game with its player name and both goal values, then unwraps
        // the outer object.
        var lined = GameManager.get.currentGame.Select((GameAbstract game) => {
            return new {
                game,
                result = new { 
                    Game = game,
                    name = game.currentSession.PlayerNames[game.currentSession.currentPlayerIndex],
                    firstName = GoalManager.get.MP_1V(game, type).ValueName,
                    firstValue = GoalManager.get.MP_1V(game, type),
                    secondName = GoalManager.get.MP_2V(game, type).ValueName,
                    secondValue = GoalManager.get.MP_2V(game, type),
                }
            };
        }).Select(a => a.result).ToArray();

        // The sort directions come from the first row's LowerBest flags; the second value only
        // breaks ties in the first.
        lined = lined.OrderByWithDirection(a => a.firstValue.value, !lined.First().firstValue.LowerBest).ThenByWithDirection(a => a.secondValue.value, !lined.First().secondValue.LowerBest).ToArray();

        var winnerLine = lined.First(l => l.Game == winner);

        // The winner is moved to the front whatever its rank, so row 0, the highlighted one, is
        // always the winner.
        ArrayUtility.Remove(ref lined, winnerLine);
        ArrayUtility.Insert(ref lined, 0, winnerLine);

        GoalText.text = TextManager.get.GOAL + " " + GoalManager.get.GoalToStringAndValue(type, goalValue);

        FirstColumnName.text = lined[0].firstName;
        SecondColumnName.text = lined[0].secondName;

        for (int i = 0; i < winLines.Length; i++) {
            // Rows past the number of games are hidden and left unfilled.
            winLines[i].gameObject.SetActive(i < lined.Length);
            if (!winLines[i].gameObject.activeSelf)
                continue;
            winLines[i].higlightO.SetActive(i == 0);
            winLines[i].Name.text = lined[i].name;
            winLines[i].firstValue = lined[i].firstValue;
            winLines[i].secondValue = lined[i].secondValue;
        }
    }
}

class WIN_T : WIN_Abstract {
    public Text GoalText;
    public WIN_M_Line[] winLines;

    internal override void SetValues(GameAbstract winner) {

        GoalType type = winner.currentSession.ref_Map.MapParamsStruct.goal[0];
        int goalValue = winner.currentSession.ref_Map.MapParamsStruct.goalValue[0];

        GoalText.text = TextManager.get.GOAL + " " + GoalManager.get.GoalToStringAndValue(type, goalValue);

        // Records are grouped by board size minus two in each direction, e.g. a 7x9 map is stored
        // as 5x7, plus difficulty and goal value.
        var Timer_Records = SessionManager.get.GetGroupTimeChallangeRecord(GameType.DotsBox, winner.currentSession.TimeChallangeDiff, winner.currentSession.ref_Map.CellsHeight - 2, winner.currentSession.ref_Map.CellsWidth - 2, goalValue);

        SessionManager.SessionDotBoxTimeChallangeLevelData current = new SessionManager.SessionDotBoxTimeChallangeLevelData {
            m_Time = new Protection.intCS((int)winner.GameTime),
            PlayerName = winner.currentSession.GetPlayerName,
            m_Moves = new Protection.intCS(winner.uimanager.Moves),
            SizeX = winner.currentSession.ref_Map.CellsWidth - 2,
            SizeY = winner.currentSession.ref_Map.CellsHeight - 2,
            goalTarget = goalValue,
            m_Win = winner.m_Win,
            m_Score = new Protection.intCS((int)winner.uimanager.memoryScore.Get()),
        };

        // Position of this player's stored record, or -1 when the player has none.
        int exist = Array.IndexOf(Timer_Records, Timer_Records.FirstOrDefault(b => b.PlayerName == current.PlayerName));


        // The first record ever stored for this group counts as a personal best.
        bool isPersonalBest = Timer_Records.Length == 0;
        if (exist != -1) {
            // Better means a lower time, or the same time with fewer moves, e.g. 40 s and 12 moves
            // beats 40 s and 15; only time and moves are overwritten.
            if ((int)current.m_Time < (int)Timer_Records[exist].m_Time || ((int)current.m_Time == (int)Timer_Records[exist].m_Time && (int)current.m_Moves < (int)Timer_Records[exist].m_Moves)) {
                isPersonalBest = true;
                Timer_Records[exist].m_Time = current.m_Time;
                Timer_Records[exist].m_Moves = current.m_Moves;
            }
        } else {
            // A player without a record is added as a new entry.
            ArrayUtility.Add(ref Timer_Records, current);
        }

        Timer_Records = Timer_Records.OrderBy(r => r.m_Time.Get()).ThenBy(r => r.m_Moves.Get()).ToArray();

        // The high-score sound plays only when this player tops the sorted list with a new or
        // improved record, and only if sound is enabled.
        if (Timer_Records[0].PlayerName == current.PlayerName) {
            if (exist == -1 || isPersonalBest)
                WindowsManager.get.WIN.HISCOREAUDIO.gameObject.SetActive(SoundManager.get.EnableSound);
        }


        // Pads to four entries with "-" placeholders whose time and moves are -1, so rows 0 to 3
        // can be indexed.
        if (Timer_Records.Length < 4) {
            int count = Timer_Records.Length;

            Array.Resize(ref Timer_Records, 4);

            for (int i = count; i < 4; i++) {
                Timer_Records[i] = new SessionManager.SessionDotBoxTimeChallangeLevelData {
                    PlayerName = "-",
                    m_Time = new Protection.intCS(-1),
                    m_Moves = new Protection.intCS(-1),
                };
            }
        }

        for (int j = 0; j < winLines.Length; j++) {
            // The fourth row appears only when it holds this player, so a player outside the top
            // three still sees their own line.
            winLines[j].gameObject.SetActive(j != 3 || current.PlayerName == Timer_Records[j].PlayerName);
            winLines[j].higlightO.SetActive(current.PlayerName == Timer_Records[j].PlayerName);
            winLines[j].Name.text = Timer_Records[j].PlayerName;
            // A -1 time or move count, from a placeholder, is shown as "-".
            winLines[j].SetFV((int)Timer_Records[j].m_Time == -1 ? "-" : TextManager.get.FloatToTime((int)Timer_Records[j].m_Time));
            winLines[j].SetSV((int)Timer_Records[j].m_Moves == -1 ? "-" : Timer_Records[j].m_Moves.ToString());
        }
        // Placeholders are dropped before saving; all real records are saved, even beyond four.
        SessionManager.get.SetGroupTimeChallangeRecord(GameType.DotsBox, winner.currentSession.TimeChallangeDiff, Timer_Records.Where(b => !(b.m_Time.Get() == -1)).ToArray());
    }

}

class WIN_F : WIN_Abstract {
    public Text GoalText;
    public Text BestFirstName;
    public Text BestFirstValue;
    public Text BetSecondName;
    public Text BestSecondValue;

    public Text YourFirstName;
    public Text YourFirstValue;
    public Text YourecondName;
    public Text YourSecondValue;

    public GameObject NOMAP, HAVEMAP;
    public Text MapOnlySize;
    public Text MapNameANdBest;

    internal override void SetValues(GameAbstract winner) {
        GoalType type = winner.map.MapParamsStruct.goal[0];
        int goalValue = winner.map.MapParamsStruct.goalValue[0];
        GoalText.text = TextManager.get.GOAL + " " + GoalManager.get.GoalToStringAndValue(type, goalValue);

        // Goal values come from winner.map here, while the map-best block below reads
        // currentSession.ref_Map.
        var your_1V = GoalManager.get.REC_1V(winner, type);
        YourFirstName.text = your_1V.ValueName;
        YourFirstValue.text = (string)your_1V;

        var your_2V = GoalManager.get.REC_2V(winner, type);
        YourecondName.text = your_2V.ValueName;
        YourSecondValue.text = (string)your_2V;

        // A UniqueID of "-1" shows only the board size; other maps show their stored best for this
        // goal.
        if (winner.currentSession.ref_Map.UniqueID != "-1") {
            NOMAP.SetActive(false);
            HAVEMAP.SetActive(true);
            MapNameANdBest.text = winner.currentSession.ref_Map.DysplayName + " - " + TextManager.get.MAP;
            MapWinSegment lastBest = winner.currentSession.ref_Map.MapWinData.GetWinSegment(type, goalValue);
            BestFirstName.text = GoalManager.get.BEST_ValueName(type);
            // your_1V and your_2V are reused to format the stored best values the same way, so
            // after this they no longer hold the player's values.
            your_1V.value = (int)lastBest.BestValue;
            BestFirstValue.text = (string)your_1V;
            your_2V.value = (int)lastBest.SecondValue;
            BetSecondName.text = your_2V.ValueName;
            BestSecondValue.text = (string)your_2V;
        } else {
            NOMAP.SetActive(true);
            HAVEMAP.SetActive(false);

            // Size is shown as height x width.
            MapOnlySize.text = winner.currentSession.ref_Map.CellsHeight + "x" + winner.currentSession.ref_Map.CellsWidth;
        }

    }

}
class WIN_A : WIN_Abstract {
    /// <summary>
    /// Filled by SetValues and read later by OnEnable.
    /// </summary>
    bool[] stars;
    bool win;
    Protection.intCS scores;
    string lvl;

    internal override void SetValues(GameAbstract winner) {
        stars = winner.uimanager.GetStars();
        win = winner.m_Win;
        scores = new Protection.intCS((int)winner.uimanager.memoryScore.Get());
        lvl = winner.map.DysplayName;
    }
    void OnEnable() {
        // The object turns itself off at once; being enabled only triggers the hand-off to the
        // adventure menu.
        gameObject.SetActive(false);

        SessionManager.get.EscapeCloseLevels();
        if (win) {
            // Each star becomes "969" if earned or "696" if not, joined in order, e.g. [true,
            // false] gives "969696".
            Menu_ADVENTURE.get.VictoryWindow.Show(stars.Select(s => s ? "969" : "696").Aggregate((a, b) => a + b), scores, lvl);
        }
    }
}

class WIN_M_Line : MonoBehaviour {
    public Text Name, PlayerIndex;
    [SerializeField]
    private Text FirstValue, SecondValue;
    public GameObject higlightO;
    public RectTransform inPosition, outPosition;
    internal int fallBackPlayerId;
    public GameObject ScoreObject;
    public Text FirstValueName, SecondValueName;
    public OprtimizeButtons TouchButton;

    /// <summary>
    /// The property setters store the Dint and write its text, while SetFV and SetSV write text
    /// only.
    /// </summary>
    Dint _firstValue;
    Dint _secondValue;
    internal void SetFV(string fv) {
        FirstValue.text = fv;
    }
    internal void SetSV(string sv) {
        SecondValue.text = sv;
    }

    internal Dint firstValue {
        get { return _firstValue; }
        set {
            _firstValue = value;
            FirstValue.text = value.ToString();
        }
    }
    internal Dint secondValue {
        get { return _secondValue; }
        set {
            _secondValue = value;
            SecondValue.text = value.ToString();
        }
    }
}
