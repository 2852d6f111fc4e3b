// Stand-in for UnityEngine.LogType (Unity engine).
namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}
}
