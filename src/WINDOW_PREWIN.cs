/*
 * Counts two result values up from zero toward targets taken from WindowsManager's current data
 * and shows them each frame. A blocking object stays active for the first five seconds the window
 * is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

class WINDOW_PREWIN : MonoBehaviour {
    public Text FirstTitle;
    public Text FurstValue;
    public Text SecondTitle;
    public Text SecondValue;
    Dint s_CurrentFirst, TargetFirst;
    Dint s_CurrentSecond, TargetSecond;
    public GameObject Block;

    bool Init;
    /// <summary>
    /// During the first OnEnable, Init is still false so it returns early; Start runs it once by
    /// hand, and later enables run it directly.
    /// </summary>
    void Start() {
        if (!Init) {
            Init = true;
            OnEnable();
        }
        Init = true;
    }

    float openTime;
    private void OnEnable() {
        if (!Init) {
            return;
        }

        s_CurrentFirst = TargetFirst = WindowsManager.get.currentData.FirstValue;
        s_CurrentSecond = TargetSecond = WindowsManager.get.currentData.SecondValue;

        s_CurrentFirst.value = 0;
        s_CurrentSecond.value = 0;

        FirstTitle.text = WindowsManager.get.currentData.FirstValueName;
        SecondTitle.text = WindowsManager.get.currentData.SecondValueName;

        FurstValue.text = string.Empty;
        SecondValue.text = string.Empty;

        Block.gameObject.SetActive(true);
        openTime = 0f;
    }

    private void Update() {
        // Moves 1600 units per second while more than 50 away, else 60, so large values arrive
        // fast and the last stretch ticks visibly; CeilToInt rounds each step up.
        var speed = System.Math.Abs(s_CurrentFirst - TargetFirst) > 50 ? 1600 : 60;
        s_CurrentFirst.value = Mathf.CeilToInt(Mathf.MoveTowards(s_CurrentFirst, TargetFirst, Time.deltaTime * speed));
        FurstValue.text = s_CurrentFirst.ToString();

        var secondSpeed = System.Math.Abs(s_CurrentSecond - TargetSecond) > 50 ? 1600 : 60;
        s_CurrentSecond.value = Mathf.CeilToInt(Mathf.MoveTowards(s_CurrentSecond, TargetSecond, Time.deltaTime * secondSpeed));
        SecondValue.text = s_CurrentSecond.ToString();

        openTime += Time.deltaTime;
        if (openTime > 5) {
            Block.gameObject.SetActive(false);
        }
    }
}
