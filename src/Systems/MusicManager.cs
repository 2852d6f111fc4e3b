/*
 * Fades between a set of music sources so that only the track whose index equals overrideMusicType
 * (or musicType when the override is null) is audible, and lowers all music while the game is
 * paused. UpdateMusic runs the one-time setup that fills the volume arrays Update reads, so it has
 * to be called before Update can work.
 */
using System;
using System.Linq;
using UnityEngine;

internal class MusicManager : StaticField<MusicManager>
{
    public AudioSource[] musics;
    internal MusicType musicType;

    private float[] mVolume;
    private float[] targetVolumeArray;
    private bool wasInit;
    private float volumeScale = (0.35f);

    private void AwakeManual()
    {
        if (wasInit) return;
        wasInit = true;

        // Stores each source's starting volume as its full-level target before every source is
        // silenced below.
        mVolume = musics.Select(m => m.volume).ToArray();
        targetVolumeArray = new float[musics.Length];

        foreach (var item in musics)
        {
            // Play followed by Pause leaves each clip started but paused, so Update can resume it
            // with UnPause.
            item.Play();
            item.Pause();
            item.volume = 0;
        }

        musics[0].volume = (0.6f);
    }

    public System.Nullable<MusicType> overrideMusicType = MusicType.Main;

    private void Update()
    {
        if (PlayerPrefs.GetInt("SET_music") != 1) return;

        // Moves the scale toward 0.35 while paused and toward 1 otherwise, at one unit per second,
        // so dropping from 1 to 0.35 takes 0.65 s.
        volumeScale = Mathf.MoveTowards(volumeScale, GameManager.get.PAUSE
            ? (0.35f)
            : 1, Time.deltaTime);

        for (int i = 0; i < musics.Length; i++)
        {
            float target = mVolume[i];
            // The enum value is the index into musics, so a type with value 1 keeps musics[1] at
            // its stored volume and fades every other source to 0.
            if ((int)(this.overrideMusicType ?? this.musicType) != i)
            {
                target = 0;
            }

            // A rate of Time.deltaTime / 20 means a full fade from 0 to 1 takes 20 seconds.
            targetVolumeArray[i] = Mathf.MoveTowards(targetVolumeArray[i], target, Time.deltaTime / (10 * 2));
            musics[i].volume = targetVolumeArray[i] * volumeScale;

            // Sources are paused once they fade to 0.01 or below, so silent tracks don't keep
            // playing.
            if (musics[i].volume > 0.01 && !musics[i].isPlaying)
            {
                musics[i].UnPause();
            }

            if (musics[i].volume <= 0.01 && musics[i].isPlaying)
            {
                musics[i].Pause();
            }
        }
    }

    public void UpdateMusic()
    {
        AwakeManual();
        if (PlayerPrefs.GetInt("SET_music") != 1)
        {
            for (int i = 0; i < musics.Length; i++)
            {
                if (musics[i].isPlaying)
                {
                    musics[i].Pause();
                }
            }
        }
    }
}
