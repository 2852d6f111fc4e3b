// Stand-in for UnityEngine.UI.BaseMeshEffect (Unity UI): a component that rewrites its Graphic's mesh.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class BaseMeshEffect : UIBehaviour
	{
		Graphic m_Graphic;

		protected Graphic graphic
		{
			get
			{
				if (m_Graphic == null)
					m_Graphic = GetComponent<Graphic>();
				return m_Graphic;
			}
		}

		public abstract void ModifyMesh(VertexHelper vh);
	}
}
