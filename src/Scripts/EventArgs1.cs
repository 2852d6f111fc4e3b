// Event arguments carrying one value (EventsManager.GetEventArgs, OnUpdateScore).
internal class EventArgs1 : System.EventArgs
{
	/// <summary>
	/// Untyped payload; receivers must cast o1 to the type they expect.
	/// </summary>
	internal object o1;
}
