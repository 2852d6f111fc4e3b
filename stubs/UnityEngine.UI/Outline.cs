// Stand-in for UnityEngine.UI.Outline (Unity UI): four shadows, one toward each diagonal.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Outline : Shadow
	{
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;
			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			int count = verts.Count;
			ApplyShadow(verts, 0, count, effectDistance.x, effectDistance.y);
			ApplyShadow(verts, count, count * 2, effectDistance.x, -effectDistance.y);
			ApplyShadow(verts, count * 2, count * 3, -effectDistance.x, effectDistance.y);
			ApplyShadow(verts, count * 3, count * 4, -effectDistance.x, -effectDistance.y);
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
