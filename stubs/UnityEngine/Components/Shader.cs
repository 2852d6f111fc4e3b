// Stand-in for UnityEngine.Shader (Unity engine): a named asset and the property-name ids.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
			{
				// Sequential ids from 0 here, unlike Unity's.
				id = ids.Count;
				ids.Add(name, id);
			}
			return id;
		}
	}
}
