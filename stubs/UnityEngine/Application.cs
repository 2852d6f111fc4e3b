// Stand-in for UnityEngine.Application (Unity engine): the host's data folder and language, a quit request flag, log events.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");

		public static event LogCallback logMessageReceived;

		public static bool quitRequested { get; private set; }

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set { dataPath = value; }
		}

		/// <summary>
		/// Only raises a flag, unlike Unity, where Quit shuts the player down.
		/// </summary>
		public static void Quit()
		{
			quitRequested = true;
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		internal static void Reset()
		{
			quitRequested = false;
			logMessageReceived = null;
		}
	}
}
