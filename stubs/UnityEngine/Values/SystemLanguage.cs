// Stand-in for UnityEngine.SystemLanguage (Unity engine): the languages the game names, with Unity's numbers.
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Belarusian = 3,
		Catalan = 5,
		English = 10,
		French = 14,
		German = 15,
		Indonesian = 20,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Ukrainian = 38
	}
}
