/*
 * Collects the analytics calls in static methods; SendLevelLoad forwards its dictionary to Unity
 * Analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

internal class Analytics : MonoBehaviour {

	private void Start() {

	}

	internal static void StartAnalytics() {
	}

	/// <summary>
	/// Sends the dictionary as a custom event named LevelLoad.
	/// </summary>
	internal static void SendLevelLoad(Dictionary<string, object> dataParams) {
		UnityEngine.Analytics.Analytics.CustomEvent("LevelLoad", dataParams);
	}
	internal static void SendGameOver(bool GameOver_B) {
	}

	internal static void SendSaverUse(int count) {
	}

	internal static void SendError(string errstr) {
	}

	internal static void SendWin(Dictionary<string, object> dataParams) {
	}
}
