// Stand-in for UnityEngine.UI.Shadow (Unity UI): adds an offset, tinted copy under the mesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Shadow : BaseMeshEffect
	{
		[SerializeField]
		Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		[SerializeField]
		Vector2 m_EffectDistance = new Vector2(1f, -1f);

		[SerializeField]
		bool m_UseGraphicAlpha = true;

		public Color effectColor
		{
			get { return m_EffectColor; }
			set { m_EffectColor = value; }
		}

		public Vector2 effectDistance
		{
			get { return m_EffectDistance; }
			// Unity's setter clamps each axis to ±600 and marks the graphic's vertices dirty; this
			// stub stores the value as given.
			set { m_EffectDistance = value; }
		}

		public bool useGraphicAlpha
		{
			get { return m_UseGraphicAlpha; }
			set { m_UseGraphicAlpha = value; }
		}

		protected void ApplyShadow(List<UIVertex> verts, int start, int end, float x, float y)
		{
			for (int i = start; i < end; i++)
			{
				UIVertex vertex = verts[i];
				verts.Add(vertex);
				Color32 shadowColor = m_EffectColor;
				if (m_UseGraphicAlpha)
					shadowColor.a = (byte)(shadowColor.a * vertex.color.a / 255);
				vertex.position.x += x;
				vertex.position.y += y;
				vertex.color = shadowColor;
				verts[i] = vertex;
			}
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;
			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			ApplyShadow(verts, 0, verts.Count, m_EffectDistance.x, m_EffectDistance.y);
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
