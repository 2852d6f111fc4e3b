// Stand-in for UnityEngine.UI.InputField (Unity UI): holds the typed text; the host sets text as a keyboard would.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[SerializeField]
		string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
