// Stand-in for UnityEngine.UI.Text (Unity UI): headless, keeps the string and font.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		string m_Text = "";

		[SerializeField]
		Font m_Font;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}
	}
}
