// Stand-in for UnityEngine.Material (Unity engine): a shader and the property values set on it; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Shader shader;
		public Dictionary<int, float> floats = new Dictionary<int, float>();
		public Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
		public Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();

		/// <summary>
		/// Unity has no parameterless Material constructor; it needs a shader or another material.
		/// </summary>
		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			floats = new Dictionary<int, float>(source.floats);
			textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
			textureScales = new Dictionary<string, Vector2>(source.textureScales);
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(Shader.PropertyToID(name), value);
		}

		public void SetFloat(int nameID, float value)
		{
			floats[nameID] = value;
		}

		public Vector2 GetTextureOffset(string name)
		{
			Vector2 v;
			return textureOffsets.TryGetValue(name, out v) ? v : Vector2.zero;
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			textureOffsets[name] = value;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			textureScales[name] = value;
		}
	}
}
