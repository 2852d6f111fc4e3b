// Stand-in for UnityEngine.CanvasGroup (Unity UI): keeps the group alpha; nothing is drawn.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		[SerializeField]
		float m_Alpha = 1;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}
	}
}
