// Marks the reward buttons while today's reward videos are not all watched (refreshed on load, on a new day and after each video).
using Assets.Online;
using UnityEngine;

internal class DAILYADS : StaticField<DAILYADS>
{
    public GameObject[] VideoReady;

    private int day = -1;

    internal void CallOnLoad()
    {
        Refresh();
    }

    internal void Refresh()
    {
        day = AdsManager.Day;
        bool ready = day != -1 && RewardWindow.get.VideoEnable;
        foreach (var mark in VideoReady)
            mark.SetActive(ready);
    }

    private void Update()
    {
        if (AdsManager.Day != day)
            Refresh();
    }
}
