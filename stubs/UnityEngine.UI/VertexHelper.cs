// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): the vertices and triangle indices of a UI mesh being built.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		readonly List<UIVertex> vertices = new List<UIVertex>();
		readonly List<int> indices = new List<int>();

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int index in indices)
				stream.Add(vertices[index]);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			foreach (var vertex in verts)
			{
				indices.Add(vertices.Count);
				vertices.Add(vertex);
			}
		}
	}
}
