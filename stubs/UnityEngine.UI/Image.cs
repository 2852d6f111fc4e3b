// Stand-in for UnityEngine.UI.Image (Unity UI): headless, keeps sprite, type and fill amount.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		[SerializeField]
		Sprite m_Sprite;

		[SerializeField]
		Type m_Type;

		[SerializeField]
		float m_FillAmount = 1;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Type type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}
}
