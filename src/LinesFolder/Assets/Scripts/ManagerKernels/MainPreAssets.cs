/*
 * Registers each frame's touches with MainManager once its EventSystem is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

class MainPreAssets : MonoBehaviour
{
    void Update()
    {
        if (MainManager.get.UnityEventSystem == null)
            return;

        MainManager.get.RegistrateTouches();
    }
}
