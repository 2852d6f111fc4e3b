/*
 * Restart window: both start entries restart the current session, and OnClear closes the topmost
 * window.
 */
using UnityEngine;
using UnityEngine.UI;

class WINDOW_AGAIN : MonoBehaviour {

    void SilentStart() {
        OnRestart();
    }

    void InterStart() {
        OnRestart();
    }

    void OnClear() {
        WindowsManager.get.CloseLast();
    }

    void OnRestart() {
        SessionManager.get.RestartCurrent();
    }
}
