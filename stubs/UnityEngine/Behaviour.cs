// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled or disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && !destroyed && m_GameObject != null && m_GameObject.activeCached && mb.awoken)
				{
					if (value)
						PlayerLoop.Activate(mb);
					else
						PlayerLoop.Deactivate(mb);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && m_GameObject != null && m_GameObject.activeCached; }
		}
	}
}
