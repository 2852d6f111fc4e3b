/*
 * Routes Unity's log callback into a per-run log file. The file is recreated at startup with a
 * start stamp. The first error, assert or exception that does not mention IsFinite is appended
 * with a time and stack trace and copied to a second file. The error text is then shown and the
 * application quits, and a static latch stops any further handling. The rest is event plumbing.
 * EventsManager owns OtherEvents and builds generic args, and game and goal event sets are
 * declared. Most Args helpers hand back one shared static instance rewritten per call, while blast
 * args are allocated fresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;
internal class DebugManager : StaticField<DebugManager>
{

	public WindowText windowText;
	public Text ConsoleText;
	static string logPath;

	private List<string> skipStrings = new List<string>();
	int prevFrame = 0;

	/// <summary>
	/// Static latch: once set, HandleLog returns at the top for every later message, so only the
	/// first failure is recorded.
	/// </summary>
	internal static bool ERROR = false;

	static LogType logType;

	void AwakeManual ()
	{
		// Fixed file under persistentDataPath; it is deleted and recreated each launch, so it
		// holds only the current run.
		logPath = Application.persistentDataPath + "/_cd0x523.db";
		Application.logMessageReceived += HandleLog;

		if (File.Exists (logPath)) {
			File.Delete (logPath);
		}
		// Creates the empty file and closes it at once; the append writer then adds a blank line
		// and the start time.
		FileStream logFile = new FileStream (logPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
		logFile.Close ();
		using (StreamWriter writer = File.AppendText(logPath)) {
			writer.WriteLine (" ");
			writer.WriteLine ("start at " + System.DateTime.Now);
		}
	}

	void WriteConsoleText (string s)
	{
	}

	void WriteConsoleErrorText(string s)
	{
		// Replaces the window text with the TextManager error text, then quits the application.
		windowText.text.text = StaticField<TextManager>.get.ErrorText;
		Application.Quit();
	} 

	private string getTime {
		get {
			// With no running game this gives e.g. "GLOB-12.35" from Time.time to two decimals;
			// otherwise it gives the first game's GameTime.
			return StaticField<GameManager>.get.currentGame.Count == 0 ? "GLOB-" + Time.time.ToString ("F2") : StaticField<GameManager>.get.currentGame [0].GameTime.ToString ();

		}
	}


	internal static string logtext = string.Empty;
	static string output = string.Empty;
	static string stack = string.Empty;
    
	public void HandleLog (string logString, string stackTrace, LogType type)
	{
		WriteConsoleText (logString);
		
		if (ERROR)
			return;
		
		output = logString;
		stack = stackTrace;
		logType = type;

		// Resets skipStrings on the first message of each new frame.
		if (prevFrame != Time.frameCount) {
			prevFrame = Time.frameCount;
			skipStrings.Clear();     
		}
	
		if (logType == LogType.Assert || logType == LogType.Error || logType == LogType.Exception) { 
		
			// Errors mentioning IsFinite in the stack or the message are ignored and do not set
			// ERROR, so the game keeps running.
			if (stackTrace.Contains ("IsFinite"))
				return;
			if (output.Contains ("IsFinite") )
				return;
		
			// Set before writing, so any later log, including ones raised while writing or
			// quitting, returns at the top.
			ERROR = true;
		
			using (StreamWriter writer = File.AppendText(logPath)) {
				writer.WriteLine (getTime + " ) " + logType + " " + output + " | stack = " + stack);
			}
		
			// Runs after the error line is appended, so the copy includes it; an existing copy is
			// overwritten.
			string copyPath = Application.persistentDataPath + "/_cd0x524.db";
				
			File.Copy (logPath, copyPath, true);
		
			WriteConsoleErrorText (logString + "\n" + stackTrace);
		}
	}
}

public class EventsManager : StaticField<EventsManager>
{
	internal OtherEvents OtherEvents = new OtherEvents ();

	/// <summary>
	/// One argument returns the shared EventArgs1 and two return the shared EventArgs2. Any other
	/// count, including zero, resizes the shared params array to fit and copies the values in.
	/// Callers always get a shared object that the next call overwrites.
	/// </summary>
	internal static System.EventArgs GetEventArgs (params object[] o)
	{
		if (o.Length == 1) {
			ea1.o1 = o [0];
			return ea1;
		}
		if (o.Length == 2) {
			ea2.o1 = o [0];
			ea2.o2 = o [1];
			return ea2;
		}
		System.Array.Resize (ref eap.o, o.Length);
		for (int i = 0; i < eap.o.Length; i++) {
			eap.o [i] = o [i];
		}
		return eap;
	} 

	/// <summary>
	/// Each is created once and reused by GetEventArgs, so a handler must read the values before
	/// the next call and must not keep the object.
	/// </summary>
	private static EventArgs1 ea1 = new EventArgs1 ();
	private static EventArgs2 ea2 = new EventArgs2 ();
	private static EventArgsParams eap = new EventArgsParams (){ o = new object[0] };
	
	void AwakeManual ()
	{
	}

	void Log (string str)
	{
		Debug.Log (Time.time + " : " + str);
	}
}

/// <summary>
/// Gives each instance its own GameEvents and GoalEvents, so subscribers of one instance do not
/// receive another's events.
/// </summary>
internal class EventSubClass
{
	internal GameEvents GameEvents = new GameEvents ();
	internal GoalEvents GoalEvents = new GoalEvents ();

	internal EventSubClass ()
	{
		this.GameEvents = new GameEvents ();
		this.GoalEvents = new GoalEvents ();
	}
}


internal class EventCoordArgs : System.EventArgs
{
	internal static EventCoordArgs m_args = new EventCoordArgs ();
	public EventCoordArgs ()
	{
	}

	internal int x, y, type, count;

	/// <summary>
	/// Rewrites and returns the single static instance, so values from an earlier call are lost
	/// once this is called again.
	/// </summary>
	internal static EventCoordArgs Args (int x, int y, int type, int count)
	{
		m_args.x = x;
		m_args.y = y;
		m_args.type = type;
		m_args.count = count;
		
		return m_args;
	}
}

internal class GoalEvents
{
	internal System.EventHandler<EventCoordArgs> OnPushTargetSupply;
	internal System.EventHandler<EventCoordArgs> OnDamageTargetDot;
	internal System.EventHandler<EventCoordArgs> OnCleanTargetBG;
}

internal class GameEvents
{
	internal System.EventHandler<EventTargetGame> OnLevelCreated;
	internal System.EventHandler<EventBlastGame> BlastLine;
	internal System.EventHandler<EventArgs1> OnUpdateScore;
	internal System.EventHandler OnLockGrid;
	internal System.EventHandler OnGridRotate;
	internal System.EventHandler OnBombLine_USE;
	internal System.EventHandler OnUIUpdate;
	internal System.EventHandler OnGRIDBlockCellsChange;
	internal System.EventHandler LineIsShort;
	internal System.EventHandler<EventDotFall> OnDotFalled;
	internal System.EventHandler<EventDotFall> OnDotGenerated;
	internal System.EventHandler<EventInt> OnCacheGridCreated;
	internal System.EventHandler OnLocalGameEnd;
	internal System.Collections.Generic.Dictionary<System.Func<bool>, System.Action> OnLevelPostProcessor = new System.Collections.Generic.Dictionary<System.Func<bool>, System.Action>();
}

internal class EventInt : System.EventArgs
{
	internal int val;
	private static EventInt args = new EventInt ();

	/// <summary>
	/// Same reuse as EventCoordArgs: one static instance is rewritten on every call.
	/// </summary>
	internal static EventInt Args (int val)
	{
		args.val = val;
		return args;
	}
}
internal class BlastArgs : System.EventArgs
{
	internal static uint globalID;
	
	internal uint blastID;
	internal int Power;
	internal EventBlastGame eventBlastGame;
	
	/// <summary>
	/// Unlike most Args helpers, this allocates a new object per call. globalID is incremented
	/// first, so the first blast gets id 1 and ids keep rising for the whole process.
	/// </summary>
	internal static BlastArgs Args (int Power) { return Args (Power, null); }

	internal static BlastArgs Args (int Power, EventBlastGame eventBlastGame)
	{
		BlastArgs args = new BlastArgs ();
		args.Power = Power;
		args.eventBlastGame = eventBlastGame;
		globalID++;
		args.blastID = globalID;
		
		return args;
	}
}

internal class EventDotFall : System.EventArgs
{
	internal Dot dot;
	internal bool DisableExtension;
	private static EventDotFall args = new EventDotFall ();

	/// <summary>
	/// Shared static instance, rewritten per call like EventInt.
	/// </summary>
	internal static EventDotFall Args (Dot dot, bool DisableExtension)
	{
		args.DisableExtension = DisableExtension;
		args.dot = dot;
		return args;
	}
}

internal class EventBlastGame : System.EventArgs
{
	public System.Nullable<ulong> targetShapeVal1;
	public System.Nullable<ulong> targetShapeValAdd2;
	internal Protection.intCS additionalMulty;
	internal MyDoubleList<Dot, ConnectionLine> connectList;
	internal System.Collections.Generic.SortedDictionary<VectorI, int> Coords = new System.Collections.Generic.SortedDictionary<VectorI, int> ();
	internal System.Collections.Generic.List<UnityEngine.Vector3> TargetToMove = new System.Collections.Generic.List<UnityEngine.Vector3> ();
	internal OnDotExtensionAbstract assignAfterBlast;
	public System.Action<OnDotExtensionType> puBackAssingAfterBlast;
	
	/// <summary>
	/// Allocated fresh per call. Coords maps each dot's coordinate to its index in connectList, and
	/// SortedDictionary.Add throws ArgumentException if a coordinate appears twice.
	/// </summary>
	internal static EventBlastGame Args (MyDoubleList<Dot, ConnectionLine> connectList)
	{
		EventBlastGame args = new EventBlastGame ();
		args.connectList = connectList;
		args.additionalMulty.Set (1);
		
		for (int i = 0; i < connectList.Count; i++) {
			args.Coords.Add (new VectorI (connectList.listKeys [i].x, connectList.listKeys [i].y), i);
		}
		return args;
	}
}

internal class EventTargetGame : System.EventArgs
{
	private static EventTargetGame args = new EventTargetGame ();
	internal bool AllowLost;
	internal GameAbstract targetGame;

	/// <summary>
	/// Shared static instance; the game and AllowLost flag are overwritten on each call.
	/// </summary>
	internal static EventTargetGame Args (GameAbstract game, bool AllowLost)
	{
		args.AllowLost = AllowLost;
		args.targetGame = game;
		return args;
	}
}

internal class EventArgsParams : System.EventArgs
{
	internal object[] o;
}
