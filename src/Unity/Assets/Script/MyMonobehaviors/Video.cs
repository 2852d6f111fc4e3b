// The tutorial video player: remembers which videos were played; headless, a video ends on the next frame.
using System;
using UnityEngine;

internal class Video : StaticField<Video>
{
    internal bool Open;
    private Action onEnd;

    internal bool VideoWas(string videoName)
    {
        return PlayerPrefs.GetInt("VIDEO_" + videoName) == 1;
    }

    internal void PlayVideo(ISubMenu menu, string videoName, Action onEnd = null)
    {
        PlayerPrefs.SetInt("VIDEO_" + videoName, 1);
        PlayerPrefs.Save();
        StaticField<MainManager>.get.EventBraker(null, null);
        this.onEnd = onEnd;
        Open = true;
    }

    internal void Finalizate()
    {
        if (!Open) return;
        Open = false;
        Action end = onEnd;
        onEnd = null;
        if (end != null) end();
    }

    private void Update()
    {
        if (Open)
            Finalizate();
    }
}
