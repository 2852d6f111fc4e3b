/*
 * Holds the game's English UI strings as public fields on a singleton component, plus a formatter
 * that turns seconds into minutes and seconds. The fields are public on a MonoBehaviour, so Unity
 * serializes them, and values saved on the scene or prefab instance replace these initializers
 * when it loads; the literals only seed new instances. Strings come in three template styles: {0}
 * items for string.Format, bracketed [0] and [1] markers that string.Format leaves as literal
 * text, and \n line breaks.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

internal class TextManager : StaticField<TextManager>
{
    public string infinity = "∞";
    public string none = "NONE";
    public string browse = "SELECT";
    public string randomMap = "MAPS";
    public string MAPSIZE = "MAP SIZE";
    public string selectMap = "SELECT MAP";
    /// <summary>
    /// {0} is a composite-format item, so string.Format(YouWantToDeleteMap, name) puts the map name
    /// in its place.
    /// </summary>
    public string YouWantToDeleteMap = "Do you want to Delete {0} ?";

    public string Powersavemode = "Power save mode";

    public string EnterPassword = "Please enter new Password";
    public string PasswordInvalid = "Invalid Password";
    public string PasswordMustMatch = "Passwords Must Match";
    /// <summary>
    /// The \n splits the prompt across two lines in a UI Text.
    /// </summary>
    public string NoGoalSetScore = "You have not placed goal objects\nChange goal to score now?";
    public string NeedMoreStar = string.Empty;
    public string NeedMoreStars = string.Empty;
    public string GOAL = "GOAL";
    public string GoalLeft = "GOAL LEFT";
    public string GoalCOMPLETE = "COMPLETE!";
    public string MAP = "MAP";
    public string RAGE = "RAGE";

    public string MapSizeNotAwaliable = "Size of the map is not available";
    public string SkinNotAwaliable = "Environment is not available";

    public string DoStopGame = "Do you want to stop the game?";
    public string ProgressSave = "Progress has been saved";

    public string SkipLevel = "Do you want to skip a level?";
	public string W_ADS_WARNING = "Not click ads";
    /// <summary>
    /// The digits in this text are plain literal characters, not placeholders.
    /// </summary>
    public string SkipLevelMoney = "Do you want to skip a level for 2? \n You can return 1 coin if you play again";
    public string ReturnMoney = "You are returned 1 spent coin";

    public string UP_level = "LEVEL";
    public string UP_skills = "SKILL POINT";
    public string UP_catshapes = "SHAPES";
    /// <summary>
    /// [2] is literal text to string.Format; substituting it requires a plain string replace.
    /// </summary>
    public string UP_doYouWantUpgrade = "Do yopu want upgrade [2]";
    public string UP_noFreeSkills = "No Free Skills";

    public string DAILY_DAY = "DAY";
    public string DAILY_EXP = "EXP";

    public string ROUND = "ROUND";
    public string STAGE = "STAGE";

    public string CREATE_AND_CLEAR_TOURNIR = "Current Tournament data will be lost\n Create new tournament?";
    public string CREATE_NEW_TOURNIR = "Create new tournament?";

    public string PLEASE_SETUP_MAP = "Please select a map";

    public string GOAL_SUPPLY_STANDART = "STANDART";

    public string LOCK = "LOCK";

    /// <summary>
    /// These three begin with a space, so appending one to another string adds a gap between them.
    /// </summary>
    public string EASY = " EASY";
    public string NORMAL = " NORMAL";
    public string HARD = " HARD";

    public string WIN = "WIN !";
    public string ACTION = "ACTION";
    public string SCORE_TEXT = "SCORE";
    public string TIME_TEXT = "TIME";
    public string MOVES = "MOVES";
    public string AMOUNT = "AMOUNT";

    public string BUTTON_EXIT = "EXIT";
    public string BUTTON_BACK = "BACK";
    public string BUTTON_APPLY = "APPLY";
    public string SCORE = "SCORE";
    public string TIME = "TIME-OUT";
    public string SUPPLY = "BASKETDOWN";
    public string DESTROY = "DOTS-BOOM";
    public string CLEANING = "CLEANER";

    public string BEST_TIME = "BEST TIME";
    public string BEST_SCORE = "HISCORE";
    public string BEST_MOVES = "BEST MOVES";

    public string ErrorConnect = "ErrorConnect.";
    public string ErrorText = "Application session error\n It will be fixed in the near updating.";
    public string OpenURL = "Do you want to open {0}?";

    public string S_BOX = "BOX";
    public string S_FILLBOX = "FILL-BOX";
    public string S_TRIANGLE = "TRIANGLE";
    public string S_SMALLTRIANGLE = "SMALL-TRIANGLE";
    public string S_LINE = "LINE";
    public string S_LONGLINE = "LONG-LINE";
    public string S_CROSS = "CROSS";
    public string S_OCTAGON = "OCTAGON";
    public string S_ZORRO = "ZORRO";
    public string S_ZIGZAG = "ZIGZAG";
    public string S_ANGLE = "ANGLE";
    public string S_ROMB = "ROMB";
    public string S_FILLROMB = "FILL-ROMB";
    public string S_CASSIOPEIA = "CASSIOPEIA";
    public string S_HEARTBEAT = "HEARTBEAT";
    public string S_ETERNAL = "ETERNAL";
    public string S_INTEGRAL = "INTEGRAL";

    public string PLAYER1 = "1 PLAYER";
    public string PLAYER2 = "2 PLAYERS";
    public string PLAYER3 = "3 PLAYERS";
    public string PLAYER4 = "4 PLAYERS";
    public string LevelNotAwaliable = "We apologize.\nThe level will be available for free in the near updating.";

    /// <summary>
    /// Each ADV_GOAL text contains a literal 0 and no format item.
    /// </summary>
    public string ADV_GOAL_Score = "Get 0 points";
    /// <summary>
    /// These begin with ", ", so each can be appended after ADV_GOAL_Score to build one sentence.
    /// </summary>
    public string ADV_GOAL_time = ", for 0 seconds";
    public string ADV_GOAL_moves = ", for 0 moves";
    public string ADV_GOAL_dots = ", for 0 dots";
    public string ADV_GOAL_Basket = "Deliver 0 items to the right place";
    public string ADV_GOAL_Destroy = "Destroy 0 objects";
    public string ADV_GOAL_Clean = "Clean 0 cells";

    public string ADV_LEVEL = "LEVEL";
    public string ADV_LLOCK = "ACCESS";

    public string ADV_EGY_A = "DUNES";
    public string ADV_EGY_B = "THEBES";
    public string ADV_EGY_C = "VALLEY OF THE KING";
    public string ADV_EGY_D = "SACRED YARD";
    public string ADV_EGY_F = "KARNAK";
    public string ADV_EGY_G = "HATSHEPSUT";
    public string ADV_EGY_HATSYARD = "HATSHEPSUT YARD";
    public string ADV_EGY_T = "METROPOLIS";
    /// <summary>
    /// These three share the same default text as ADV_EGY_T.
    /// </summary>
    public string ADV_EGY_OVERTHEBES = "METROPOLIS";
    public string ADV_EGY_OVERCANYON = "METROPOLIS";
    public string ADV_EGY_THINIS = "METROPOLIS";
    public string ADV_EGY_BACKYARD = "BACKYARD";
    public string ADV_EGY_GREATPYR = "GREAT PYRAMID";
    public string ADV_EGY_X = "THE GREAT CANYON";
    /// <summary>
    /// The NEED_ and ICON_ texts use the bracketed [0]/[1] marker style.
    /// </summary>
    public string NEED_AT_LEAST = "YOU MUST HAVE AT LEAST [1] [0]";
    public string NEED_AT_MORE = "YOU HAVE [1] [0], ACCESS GRANTED";
    public string NEED_HAVE_NO = "YOU DON'T HAVE [1] [0]";
    public string NEED_HAVE_YES = "YOU HAVE [1] [0]";
    public string NEED_HAVE_USE = "DO YOU WANT TO USE [1] [0] NOW?";
    public string NEED_USE = "USE [0]";
    public string NEED_REQUIRED = "REQUIRED";
    public string NEED_YOU_USED = "YOU USED";
    public string ICON_STARS = "USE [0]";
    public string ICON_EXP = "USE [0]";
    public string ICON_PYRMAP = "USE [0]";
    public string ICON_PYRKEY = "USE [0]";
    public string ICON_PYRRAY = "USE [0]";
    public string ITEM_METRO_KEY = "METROPOLIS VISITOR'S KEY";

    /// <summary>
    /// Negative input returns "-". Otherwise minutes are the floor of v/60, and seconds are the
    /// truncated whole seconds mod 60, padded to two digits: 125.7 gives minutes 2 and seconds 125
    /// % 60 = 5, so "2:05".
    /// </summary>
    internal string FloatToTime(float v)
    {
        if (v < 0) return "-";
        int minutes = Mathf.FloorToInt(v / 60f);
        // The cast runs before %, so the fraction is dropped first.
        int seconds = (int) v % 60;
        return minutes + ":" + seconds.ToString("D2");
    }
}
