/*
 * Tracks local achievements defined in a LocalAchiveList asset and briefly shows a banner line
 * when one completes. AwakeManual checks the list for duplicate UnityName values. It then hooks
 * each level as it is pre-cached: whenever the UI combo multiplier rises above the last value
 * seen, the matching "COMBO X<n>" achievement advances one step through полчитькомбу. On
 * completion the adapter is told, and ShowCompletedAchive starts a five-second timer that Update
 * uses to show and then hide the line. AwakeManual is not a Unity message, so code outside this
 * class has to call it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class AchivmentManager : MonoBehaviour
{
    public AchivmentScreenLine AchivmentScreenLine;
    [SerializeField] private LocalAchiveList AchiveLIST;
    private LocalAchive GetAchive(string UnityName)
    {
        // Matching ignores case, so "combo x3" finds "COMBO X3". First throws if no entry matches,
        // for example when the multiplier reaches a value that has no achievement.
        return AchiveLIST.localAchives.First(l => string.Compare(l.UnityName, UnityName, StringComparison.OrdinalIgnoreCase) == 0);
    }

    private void AwakeManual()
    {
        // Compares every pair of entries. It logs once at the first duplicate and stops, but
        // removes nothing, so GetAchive keeps returning the first match.
        foreach (var localAchive in AchiveLIST.localAchives)
        {
            if (AchiveLIST.localAchives.Any(l =>
                string.Compare(l.UnityName, localAchive.UnityName, StringComparison.OrdinalIgnoreCase) == 0 && localAchive != l))
            {
                Debug.LogError("Ачивки имеют одинаковые UnityName");
                break;
            }
        }
        // each combo that a game's UIDotsBox reaches completes a step of its achievement
        StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache += (s, level) =>
        {
            var ui = level.targetGame.uimanager;
            // The closure captures a fresh counter per level, starting at 1, so each level's
            // multiplier is tracked separately.
            int combo = 1;
            level.targetGame.EVENTS.GameEvents.OnUIUpdate += (sender, e) =>
            {
                // Only a rise triggers. A jump from 1 to 3 advances "COMBO X3" only, not X2.
                if (ui.comboMulty > combo)
                    полчитькомбу(sender, e, GetAchive("COMBO X" + ui.comboMulty));
                // Also updated when the multiplier falls, so a drop back to 1 followed by a rise
                // to 2 advances X2 again.
                combo = ui.comboMulty;
            };
        };
    }

    private void ShowCompletedAchive(LocalAchive localAchive)
    {
        AchivmentScreenLine.imageIcon.sprite = localAchive.icon;
        AchivmentScreenLine.text.text = localAchive.name;
        // Seconds for which Update keeps the banner line active.
        showLineTime = 5;
    }

    float showLineTime;
    void Update()
    {
        if (showLineTime > 0)
        {
            showLineTime -= Time.deltaTime;
            // The activity checks call SetActiveFix only when the state actually has to change,
            // not every frame.
            if (!this.AchivmentScreenLine.gameObject.activeInHierarchy)
                this.AchivmentScreenLine.gameObject.SetActiveFix(true, true);
        }
        else
        {
            if (this.AchivmentScreenLine.gameObject.activeInHierarchy)
                this.AchivmentScreenLine.gameObject.SetActiveFix(false, true);
        }
    }

    private void полчитькомбу(object sender, EventArgs e, LocalAchive localAchive)
    {
        // Completed achievements are skipped, so currentStep stops at totalStep.
        if (localAchive.IsComlpeted) return;
        localAchive.currentStep++;
        // True on exactly the call that reaches totalStep; with totalStep 3, that is the third
        // combo.
        if (localAchive.IsComlpeted)
        {
            AchivmentPlayAdaper.get.SetCompleted(localAchive);
            ShowCompletedAchive(localAchive);
        }
    }
}

[Serializable]
class LocalAchive
{
    /// <summary>
    /// Complete when the step counter equals the step total. With the default totalStep of 1, a
    /// single combo completes it.
    /// </summary>
    internal bool IsComlpeted
    {
        get { return currentStep == totalStep; }
    }

    [SerializeField]
    internal string id = "google id";
    [SerializeField]
    internal string name = "Короткое описаение";
    [SerializeField]
    internal string UnityName = "Unity Name";
    [SerializeField]
    internal int totalStep = 1;
    [SerializeField]
    internal int currentStep;
    [SerializeField]
    internal Sprite icon;
}
