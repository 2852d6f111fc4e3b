// Stand-in for UnityEngine.GUILayer (old Unity API, a camera component): a type only.
namespace UnityEngine
{
	public class GUILayer : Behaviour
	{
	}
}
