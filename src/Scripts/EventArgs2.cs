// Event arguments carrying two values (EventsManager.GetEventArgs).
internal class EventArgs2 : System.EventArgs
{
	/// <summary>
	/// Both payloads are untyped; receivers cast each to what they expect.
	/// </summary>
	internal object o1, o2;
}
