// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): no scene files; loading a scene destroys every root not kept by DontDestroyOnLoad.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			foreach (GameObject root in PlayerLoop.Roots)
				if (!root.dontDestroyOnLoad)
					Object.Destroy(root);
		}
	}
}
