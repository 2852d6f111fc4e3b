// Global session, menu and level events of EventsManager; each starts with an empty handler so invoking is always safe.
internal class OtherEvents
{
	internal System.EventHandler<SessionData> OnSessionOpen = delegate { };
	internal System.EventHandler OnSessionClose = delegate { };
	internal System.EventHandler OnMenuOpen = delegate { };
	internal System.EventHandler OnMenuClose = delegate { };
	internal System.EventHandler OnAllLevelsLoaded = delegate { };
	internal System.EventHandler OnAllLevelsReady = delegate { };
	internal System.EventHandler OnAllLevelsStartPlay = delegate { };
	internal System.EventHandler<EventTargetGame> OnLevelPreCache = delegate { };
	internal System.EventHandler GameManagerUpdate = delegate { };
	internal System.EventHandler OnWin = delegate { };
	internal System.EventHandler OnAnyLocalGameEnd = delegate { };
	internal System.EventHandler OnEditorOpen = delegate { };
	internal System.EventHandler OnEditorClose = delegate { };
	internal System.EventHandler OnShowPREWIN = delegate { };
}
