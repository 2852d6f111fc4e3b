// Stand-in for UnityEngine.Debug (Unity engine): writes to standard output and raises Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log, null);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error, null);
		}

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
		}

		static void Write(object message, LogType type, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			if (type == LogType.Exception && Environment.GetEnvironmentVariable("UNITY_STACK") == "1")
				Console.WriteLine(stackTrace);
			Application.Log(text, stackTrace ?? new StackTrace(2, false).ToString(), type);
		}
	}
}
