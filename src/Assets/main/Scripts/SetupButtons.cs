// The settings panel: sound and music flags (PlayerPrefs SET_sound / SET_music) and the performance level.
using UnityEngine;

internal class SetupButtons : StaticField<SetupButtons>
{
    public WindowsBackwardAnimator animator;
    public GameObject SoundOff;
    public GameObject MusicOff;
    public GameObject[] PerfomanceLevels;

    internal Vector2 RawResolution;

    /// <summary>
    /// Both are false until the key exists. Level 0 is low, 2 is high, and 1, the default Refresh
    /// writes, is neither.
    /// </summary>
    internal static bool LowPerfomance { get { return PlayerPrefs.HasKey("SET_perf") && PlayerPrefs.GetInt("SET_perf") == 0; } }
    internal static bool HiPerfomance { get { return PlayerPrefs.HasKey("SET_perf") && PlayerPrefs.GetInt("SET_perf") == 2; } }

    internal bool open { get { return animator.NowOpen; } }

    public override void Awake()
    {
        // The screen size is captured before base.Awake runs.
        RawResolution = new Vector2(Screen.width, Screen.height);
        base.Awake();
    }

    public void Open()
    {
        if (animator.NowOpen) return;
        MainManager.get.EventBraker(null, null);
        animator.Open();
        Refresh();
    }

    public void Close()
    {
        if (!animator.NowOpen) return;
        MainManager.get.EventBraker(null, null);
        animator.Close();
    }

    public void SwitchSound()
    {
        // A missing key reads 0, so the first toggle stores 1.
        PlayerPrefs.SetInt("SET_sound", PlayerPrefs.GetInt("SET_sound") == 1 ? 0 : 1);
        PlayerPrefs.Save();
        Refresh();
    }

    public void SwitchMusic()
    {
        PlayerPrefs.SetInt("SET_music", PlayerPrefs.GetInt("SET_music") == 1 ? 0 : 1);
        PlayerPrefs.Save();
        Refresh();
    }

    public void SwitchPerfomance()
    {
        // The level cycles 0→1→2→0. A missing key reads 0, so the first press gives 1.
        PlayerPrefs.SetInt("SET_perf", (PlayerPrefs.GetInt("SET_perf") + 1) % 3);
        PlayerPrefs.Save();
        Refresh();
    }

    internal void Refresh()
    {
        // Defaults are sound on, music on and performance level 1. Each is written only when its
        // key is absent.
        if (!PlayerPrefs.HasKey("SET_sound")) PlayerPrefs.SetInt("SET_sound", 1);
        if (!PlayerPrefs.HasKey("SET_music")) PlayerPrefs.SetInt("SET_music", 1);
        if (!PlayerPrefs.HasKey("SET_perf")) PlayerPrefs.SetInt("SET_perf", 1);
        PlayerPrefs.Save();

        SoundManager.get.EnableSound = PlayerPrefs.GetInt("SET_sound") == 1;
        // The sound flag is set on SoundManager, and the music state is applied through
        // MusicManager.UpdateMusic.
        MusicManager.get.UpdateMusic();

        SoundOff.SetActive(!SoundManager.get.EnableSound);
        MusicOff.SetActive(PlayerPrefs.GetInt("SET_music") != 1);
        // Only the marker whose index equals the stored level is shown. With fewer than 3 markers,
        // some levels show none.
        for (int i = 0; i < PerfomanceLevels.Length; i++)
            PerfomanceLevels[i].SetActive(i == PlayerPrefs.GetInt("SET_perf"));
    }
}
