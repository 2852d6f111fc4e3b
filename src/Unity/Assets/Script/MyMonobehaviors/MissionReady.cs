/*
 * Shows a mission prompt panel with a blocking button and, on tap, either plays a tutorial video
 * or closes the panel. Which videos have been shown is kept in the static videoPlayed record,
 * persisted in PlayerPrefs under "VTL". Initialize must run before any click, because it
 * subscribes to the menu event, wires the button and loads that record. Opening the menu
 * re-enables video, and close hands control back through MainManager.EventBraker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Maps a video key to the level string on which it was first shown.
/// </summary>
[Serializable]
internal class VideoPlayed
{
    [SerializeField]
    internal Dictionary<string , string> videoVas = new Dictionary<string , string>();
}

internal class MissionReady : MonoBehaviour
{
    public WindowsBackwardAnimator animator;
    public Button BlockButton;
    public Text text;
    string videoTuts;
    bool videoAllow = true;
    /// <summary>
    /// Static, so shared by every instance. It stays null until Initialize runs, and click reads
    /// it.
    /// </summary>
    static VideoPlayed videoPlayed = null;
    void AwakeManual ()
    {
        this.gameObject.SetActive (false);
    }

    internal bool USE => BlockButton.gameObject.activeInHierarchy;


    internal void Initialize (string str , string videoTuts)
    {
        // Removing before adding keeps exactly one subscription, however often Initialize is
        // called.
        StaticField<EventsManager>.get.OtherEvents.OnMenuOpen -= OnMenu;
        StaticField<EventsManager>.get.OtherEvents.OnMenuOpen += OnMenu;
        BlockButton.onClick.RemoveAllListeners ();
        BlockButton.onClick.AddListener (click);
        BlockButton.gameObject.SetActive (true);
        animator.openTime = 0;
        animator.Open ();
        text.text = str;
        this.videoTuts = videoTuts;
        // With no key given, a map bonus picks one, and a positive TO_ITEM wins over RAGE. For
        // example, TO_ITEM 0 and RAGE 3 gives "C_RAGE". With neither, the key stays empty and a
        // click just closes.
        if (string.IsNullOrEmpty (this.videoTuts)) {
            var mapBonus = StaticField<GameManager>.get.currentGame [0].map.MapParamsStruct.mapBonus;
            if (mapBonus.list.ContainsKey ("TO_ITEM") && mapBonus.list ["TO_ITEM"].CurrentValue > 0) {
                this.videoTuts = "C_ITEMS";
            }
            else if (mapBonus.list.ContainsKey ("RAGE")) {
                if (mapBonus.list ["RAGE"].CurrentValue > 0) {
                    this.videoTuts = "C_RAGE";
                }
            }
        }
        if (!PlayerPrefs.HasKey ("VTL")) {
            videoPlayed = new VideoPlayed ();
        } else {
            videoPlayed = (VideoPlayed) PlayerPrefs.GetString ("VTL").DESERIALIZE_SINGLE (ScriptExtensions.Compress.none);
        }
    }

    void OnMenu (object sender , EventArgs eventArgs)
    {
        videoAllow = true;
    }

    string getLevel => StaticField<Menu_ADVENTURE>.get.LevelsWindow.currentPoleGet + " " + StaticField<Menu_ADVENTURE>.get.LevelsWindow.CurrentLevelInd;

    void click ()
    {

        if (animator.NowOpen) {
            // A video plays only if it has never been recorded or was recorded on this same level,
            // so replaying that level shows it again. Taps while the animator is not open are
            // ignored.
            if (!string.IsNullOrEmpty (videoTuts) && videoAllow && (!videoPlayed.videoVas.ContainsKey (videoTuts) || videoPlayed.videoVas [videoTuts] == getLevel)) {
                // Only the first showing is recorded, and it is saved immediately.
                if (!videoPlayed.videoVas.ContainsKey (videoTuts)) {
                    videoPlayed.videoVas.Add (videoTuts , getLevel);
                    PlayerPrefs.SetString ("VTL" , videoPlayed.SERIALIZE_SINGLE (ScriptExtensions.Compress.none));
                    PlayerPrefs.Save ();
                }
                // Blocks further videos until the menu opens. close is passed so the panel shuts
                // once the video ends.
                videoAllow = false;
                StaticField<Video>.get.PlayVideo (StaticField<Menu_ADVENTURE>.get , videoTuts , close);
            }
            else close ();
        }
    }

    void close ()
    {
        animator.Close ();
        BlockButton.gameObject.SetActive (false);
        StaticField<MainManager>.get.EventBraker (null , null);
    }
}
