using UnityEngine;
using UnityEngine.UI;

class WINDOW_AGAIN : MonoBehaviour {

    void SilentStart() {

    }

    void InterStart() {

    }

    void OnClear() {
    }

    void OnRestart() {

    }
}
