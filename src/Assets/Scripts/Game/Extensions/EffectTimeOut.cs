/*
 * Shows a countdown panel. Set shows the text, starts from TimeOut and activates the panel; Update
 * counts down with game delta time and drains the fill image. At zero it invokes the callback once
 * and Stop hides the panel. Opening a session zeroes the timer.
 */
using System;
using Protection;
using UnityEngine;
using UnityEngine.UI;

class EffectTimeOut : MonoBehaviour
{
    public floatCS TimeOut = new floatCS(5f);

    public Image TimeOutImage;
    public Text InfoText;
    public UIDotsBox uimanager;
    public Animator appearAnimator;

    bool wasInit;
    float timeRestart;
    Action callBack;

    /// <summary>
    /// Subscribes here only if MainManager is already initialized; otherwise AwakeManual has to be
    /// called later, and wasInit prevents a second subscription.
    /// </summary>
    void Awake()
    {
        if (MainManager.wasInit && !wasInit)
            AwakeManual();
    }

    void AwakeManual()
    {
        if (wasInit)
            return;

        wasInit = true;

        EventsManager.Instance.OtherEvents.OnSessionOpen += OnSessionOpen;
    }

    void OnDestroy()
    {
        EventsManager.Instance.OtherEvents.OnSessionOpen -= OnSessionOpen;
    }

    void OnSessionOpen(object sender, SessionData sessionData)
    {
        // Zero makes the next Update, if the panel is active, fire any pending callback and hide
        // it.
        timeRestart = 0;
    }

    internal void Set(string text, Action callBack)
    {
        this.callBack = callBack;
        timeRestart = TimeOut;
        InfoText.text = text;
        gameObject.SetActive(true);
        if (appearAnimator)
            appearAnimator.Play("ANIM1", 0, 0);
    }

    internal void Stop()
    {
        gameObject.SetActive(false);
        timeRestart = 0;
        callBack = null;
    }

    void Update()
    {
        // Example: with TimeOut 5, after 2 seconds of game time the fill is 3/5 = 0.6.
        timeRestart -= uimanager.TargetGame.GameDeltaTime;
        if (timeRestart <= 0)
        {
            if (callBack != null)
                callBack();
            // Stop deactivates the object, which ends Update calls, so the callback runs at most
            // once per Set.
            Stop();
        }
        else
        {
            if (TimeOutImage != null)
                TimeOutImage.fillAmount = timeRestart / TimeOut;
        }
    }
}
