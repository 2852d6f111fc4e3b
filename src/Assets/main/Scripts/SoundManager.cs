/*
 * Plays the game's sound effects from pools of audio sources built at startup, and wires those
 * sounds to global menu events and to each level's game and goal events. AwakeManual must run
 * before any play method, because every method looks its group up by name in _dicAudio and a
 * missing key throws KeyNotFoundException. Each play method first checks EnableSound, then picks a
 * random source from its named group and plays it. Some methods change a source's pitch or volume
 * just before playing, and those values stay on the source for later plays. lastTime is shared
 * state used only to throttle dot-drop sounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// <summary>
/// Serializable pairing of a name with a set of clips, so it can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class SoundParie{
    public string name;
    public AudioClip[] clip;
}

internal class SoundManager : StaticField<SoundManager>
{
    /// <summary>
    /// Holds scene audio sources outside this manager's hierarchy that have playOnAwake set;
    /// AwakeManual fills it and does not clear it, so a second run adds every source again.
    /// </summary>
    internal List<AudioSource> worldAudio = new List<AudioSource>();
    /// <summary>
    /// Key is the name of a SoundClipsArray object; the array holds one pooled source per clip, in
    /// the same order as that object's clips.
    /// </summary>
    internal Dictionary<string, AudioSource[]> _dicAudio = new Dictionary<string, AudioSource[]>();
    /// <summary>
    /// The prefab must carry an AudioSource, otherwise GetComponent returns null and the clip
    /// assignment after it throws.
    /// </summary>
    public GameObject Audio_prefab;
    /// <summary>
    /// When false, every play method here returns at once, and SoundOnEnable reads it too.
    /// </summary>
    internal bool EnableSound = true;

    /// <summary>
    /// Runs in this order: subscribe to global events, build the per-group source pools, collect
    /// scene sources, then refresh SetupButtons once the pools exist.
    /// </summary>
    private void AwakeManual()
    {
        StaticField<EventsManager>.get.OtherEvents.OnMenuClose += OnMenuClose;
        StaticField<EventsManager>.get.OtherEvents.OnMenuOpen += OnMenuOpen;
        StaticField<EventsManager>.get.OtherEvents.OnSessionOpen += OnLockGrid;
        StaticField<EventsManager>.get.OtherEvents.OnWin += OnGoalScore;
        // This runs on every level pre-cache, so passing the same targetGame twice attaches each
        // handler twice and doubles each sound.
        StaticField<EventsManager>.get.OtherEvents.OnLevelPreCache += (animation1, b) =>
        {
            EventSubClass events = b.targetGame.EVENTS;
            events.GameEvents.OnUpdateScore += OnUpdateScore;
            events.GameEvents.OnGridRotate += OnGridRotate;
            events.GameEvents.OnBombLine_USE += OnBombLineUse;
            events.GameEvents.LineIsShort += LineIsShort;
            events.GameEvents.OnLockGrid += OnLockGrid;
            events.GameEvents.OnDotFalled += OnDotFalled;
            events.GameEvents.OnDotGenerated += OnDotGenerated;
            events.GoalEvents.OnCleanTargetBG += OnCleanTargetBg;
            events.GoalEvents.OnPushTargetSupply += OnPushTargetSupply;
        };
        // Clearing first keeps Add from failing with a duplicate key if this runs again.
        _dicAudio.Clear();
        // Only the first child's subtree is searched, and GetComponentsInChildren with no argument
        // skips inactive objects.
        foreach (SoundClipsArray scpa in transform.GetChild(0).GetComponentsInChildren<SoundClipsArray>())
        {
            // Add throws ArgumentException if two SoundClipsArray objects share a name.
            _dicAudio.Add(scpa.name, new AudioSource[scpa.clips.Length]);
            for (int i = 0; i < scpa.clips.Length; i++)
            {
                // Pooled sources are parented to the manager, so the GetComponentInParent filter
                // below excludes them from worldAudio.
                _dicAudio[scpa.name][i] =
                    Instantiate(Audio_prefab, transform.position, transform.rotation, transform).GetComponent<AudioSource>();
                _dicAudio[scpa.name][i].clip = scpa.clips[i];
                _dicAudio[scpa.name][i].pitch = scpa.Pitch;
                _dicAudio[scpa.name][i].volume = scpa.Volume;
            }
        }
        // A source is kept only when no SoundManager exists on it or on any of its parents.
        foreach (AudioSource source in
            ScriptExtensions.FindObjectsOfTypeAll<AudioSource>().Where(a => a.GetComponentInParent<SoundManager>() == null))
        {
            if (!source.playOnAwake) continue;
            worldAudio.Add(source);
        }
        StaticField<SetupButtons>.get.Refresh();
    }

    /// <summary>
    /// Only checks the flag and plays nothing.
    /// </summary>
    private void OnDotGenerated(object sender, EventDotFall eventDotFall)
    {
        if (!EnableSound) return;
    }

    private void LineIsShort(object sender, System.EventArgs eventArgs)
    {
        if (!EnableSound) return;
        // Random.Range with int arguments excludes the maximum, so a group of 3 yields index 0, 1
        // or 2; an empty group gives Range(0,0) = 0 and the index throws.
        _dicAudio["Line Short"][Random.Range(0, _dicAudio["Line Short"].Length)].Play();
    }

    internal void VICTORY()
    {
        if (!EnableSound) return;
        _dicAudio["VICTORY"][Random.Range(0, _dicAudio["VICTORY"].Length)].Play();
    }

    internal void MONEY_GET()
    {
        if (!EnableSound) return;
        _dicAudio["MONEY GET"][Random.Range(0, _dicAudio["MONEY GET"].Length)].Play();
    }
    internal void AUDIO_MONEY()
	{
        if (!EnableSound) return;
        _dicAudio["AUDIO_MONEY"][Random.Range(0, _dicAudio["AUDIO_MONEY"].Length)].Play();
    }
    internal void WinRewardOpen()
    {
        if (!EnableSound) return;
        _dicAudio["WIN OPEN"][Random.Range(0, _dicAudio["WIN OPEN"].Length)].Play();
    }
    internal void MenuMover()
	{
        if (!EnableSound) return;
        _dicAudio["MenuMover"][Random.Range(0, _dicAudio["MenuMover"].Length)].Play();
    }
    internal void MenuBlast()
	{
        if (!EnableSound) return;
        _dicAudio["WIN_BLUST"][Random.Range(0, _dicAudio["WIN_BLUST"].Length)].Play();
    }
    private void OnDotFalled(object sender, EventDotFall eventDotFall)
    {
        if (!EnableSound) return;
        // Goes through the singleton instead of this; a dot without BombEffect passes true and
        // gets "Dot Fall Extension", a bomb dot gets "Dot Fall".
        StaticField<SoundManager>.get.PlayDotDrop(!eventDotFall.dot.BombEffect);
    }

    internal void ShopUpgrade()
    {
        if (!EnableSound) return;
        // Two layers play together: one random "Upgrade" source and one random "Upgrade Melodic"
        // source.
        AudioSource source = _dicAudio["Upgrade"][Random.Range(0, _dicAudio["Upgrade"].Length)];
        source.Play();
        source = _dicAudio["Upgrade Melodic"][Random.Range(0, _dicAudio["Upgrade Melodic"].Length)];
        source.Play();
    }
    internal void ShopDenay()
    {
        if (!EnableSound) return;
        AudioSource source = _dicAudio["Denay"][Random.Range(0, _dicAudio["Denay"].Length)];
        source.Play();
    }

    internal void PlayDotDrop(bool extensionSound)
    {
        if (!EnableSound) return;
        // Throttle: drops at 1.00, 1.02 and 1.04 s play the first, skip the second (0.02 < 0.03,
        // so lastTime stays 1.00) and play the third (0.04). lastTime starts at 0, so a call
        // before 0.03 s is skipped.
        if (Time.time - lastTime < 0.03) return;
        lastTime = Time.time;
        if (extensionSound)
        {
            _dicAudio["Dot Fall Extension"][Random.Range(0, _dicAudio["Dot Fall Extension"].Length)].Play();
        }
        else
        {
            _dicAudio["Dot Fall"][Random.Range(0, _dicAudio["Dot Fall"].Length)].Play();
        }
    }

    private void OnGridRotate(object sender, System.EventArgs eventArgs)
    {
        if (!EnableSound) return;
        _dicAudio["Grid Rotate"][Random.Range(0, _dicAudio["Grid Rotate"].Length)].Play();
    }

    internal void ButtonUpSound()
    {
        if (!EnableSound) return;
        AudioSource source = _dicAudio["Button Up"][Random.Range(0, _dicAudio["Button Up"].Length)];
        // Float Random.Range includes both ends, and the random volume and pitch stay on this
        // pooled source.
        source.volume = Random.Range(0.12f, 0.15f);
        source.pitch = Random.Range(0.94f, 1);
        source.Play();
    }

    internal void ButtonDownSound()
    {
        if (!EnableSound) return;
        AudioSource source = _dicAudio["Button Down"][Random.Range(0, _dicAudio["Button Down"].Length)];
        source.volume = Random.Range(0.62f, 0.65f);
        source.pitch = Random.Range(0.84f, 0.9f);
        source.Play();
    }
	public void StarLost()
	{
        if (!EnableSound) return;
        _dicAudio["StarLost"][Random.Range(0, _dicAudio["StarLost"].Length)].Play();
        // Also plays the "ABIL mag" group, the same one ABIL_Sound(1) uses.
        _dicAudio["ABIL mag"][Random.Range(0, _dicAudio["ABIL mag"].Length)].Play();
    }
    internal void OnSwapToBricks()
    {
        if (!EnableSound) return;
        _dicAudio["To Brick"][Random.Range(0, _dicAudio["To Brick"].Length)].Play();
    }

    private void OnBombLineUse(object sender, System.EventArgs eventArgs)
    {
        if (!EnableSound) return;
        // The `as` cast gives null for any other args type, and reading val then throws; val 1
        // adds the extension layer, and the explosion plays in every case.
        if ((eventArgs as EventInt).val == 1)
        {
            _dicAudio["Bomb Extension"][Random.Range(0, _dicAudio["Bomb Extension"].Length)].Play();
        }
        _dicAudio["Bomb Explode"][Random.Range(0, _dicAudio["Bomb Explode"].Length)].Play();
    }
    private float lastTime;
    internal void RAGE_Sound(int index)
    {
        if (!EnableSound) return;
        // 0 plays "RAGE use", 1 plays "RAGE overflow", and any other index is silent.
        switch (index)
        {
            case 0:
                _dicAudio["RAGE use"][Random.Range(0, _dicAudio["RAGE use"].Length)].Play();
                break;
            case 1:
                _dicAudio["RAGE overflow"][Random.Range(0, _dicAudio["RAGE overflow"].Length)].Play();
                break;
            default: break;
        }
    }
    internal void ABIL_Sound(int index)
    {
        if (!EnableSound) return;
        switch (index)
        {
            case 0:
                _dicAudio["ABIL el"][Random.Range(0, _dicAudio["ABIL el"].Length)].Play();
                break;
            case 1:
                _dicAudio["ABIL mag"][Random.Range(0, _dicAudio["ABIL mag"].Length)].Play();
                break;
            default: break;
        }
    }

    internal void MULTY_Sound(int index)
    {
        if (!EnableSound) return;
        switch (index)
        {
            case 0:
                _dicAudio["MULTY x2"][Random.Range(0, _dicAudio["MULTY x2"].Length)].Play();
                break;
            case 1:
                _dicAudio["MULTY x3"][Random.Range(0, _dicAudio["MULTY x3"].Length)].Play();
                break;
            default: break;
        }
    }
    internal void LockMap_Sound(bool lockMap)
    {
        if (!EnableSound) return;
        if (lockMap)
        {
            _dicAudio["Lock Map"][Random.Range(0, _dicAudio["Lock Map"].Length)].Play();
        }
        else
        {
            _dicAudio["Unlock Map"][Random.Range(0, _dicAudio["Unlock Map"].Length)].Play();
        }
    }

    internal void HealthUseSound()
    {
        if (!EnableSound) return;
        _dicAudio["HealthUse"][Random.Range(0, _dicAudio["HealthUse"].Length)].Play();
    }
    private void OnLockGrid(object sender, System.EventArgs eventArgs)
    {
        if (!EnableSound) return;
        _dicAudio["LevelStart"][Random.Range(0, _dicAudio["LevelStart"].Length)].Play();
    }

    private void OnMenuOpen(object sender, System.EventArgs eventArgs)
    {
        if (!EnableSound) return;
        // Open uses slot 0 and close uses slot 1 of "WinWipe", so that group needs at least two
        // clips, in that order.
        _dicAudio["WinWipe"][0].Play();
    }
    private void OnMenuClose(object sender, System.EventArgs eventArgs)
    {
        if (!EnableSound) return;
        _dicAudio["WinWipe"][1].Play();
    }

    private void OnGoalScore(object sender, System.EventArgs e)
    {
        if (!EnableSound) return;
        _dicAudio["OnGoal"][0].Play();
    }

    private void OnUpdateScore(object sender, EventArgs1 eventArgs1)
    {
        if (!EnableSound) return;
        AudioSource source = _dicAudio["ScoreAdd"][Random.Range(0, _dicAudio["ScoreAdd"].Length)];
        // Only pitch is randomized; the group's configured volume is kept.
        source.pitch = Random.Range(0.94f, 1f);
        source.Play();
    }

    internal void OnCollabseLine()
    {
        if (!EnableSound) return;
        _dicAudio["Collabse Line"][Random.Range(0, _dicAudio["Collabse Line"].Length)].Play();
    }
    internal void OnBlastLine()
    {
    }
    private void OnPushTargetSupply(object sender, EventCoordArgs eventCoordArgs)
    {
        if (!EnableSound) return;
        // Always plays the first source in the group, without randomizing.
        _dicAudio["GoalBasket"][0].Play();
    }

    private void OnCleanTargetBg(object sender, EventCoordArgs eventCoordArgs)
    {
        if (!EnableSound) return;
        AudioSource source = _dicAudio["GoalClear"][0];
        // Pitch is randomized between 0.9 and 1 before each play and stays on the source.
        source.pitch = Random.Range(0.9f, 1);
        source.Play();
    }

    internal void OnDestroyTargetDot()
    {
        if (!EnableSound) return;
        _dicAudio["GoalBoom"][0].Play();
    }

    internal void OnDamageTargetDot()
    {
        if (!EnableSound) return;
        AudioSource source = _dicAudio["GoalBoomPre"][0];
        source.pitch = Random.Range(0.9f, 1);
        source.Play();
    }
    internal void ItemPushSound()
    {
        if (!EnableSound) return;
        _dicAudio["Item Push"][Random.Range(0, _dicAudio["Item Push"].Length)].Play();
    }
    internal void DisableTemMulty()
    {
        if (!EnableSound) return;
        _dicAudio["DisableTemMulty"][Random.Range(0, _dicAudio["DisableTemMulty"].Length)].Play();
    }
    internal void EnableTemMulty()
    {
        if (!EnableSound) return;
        _dicAudio["EnableTemMulty"][Random.Range(0, _dicAudio["EnableTemMulty"].Length)].Play();
    }
    internal void EDITOR_wall()
	{
        if (!EnableSound) return;
        _dicAudio["EDITOR Wall"][Random.Range(0, _dicAudio["EDITOR Wall"].Length)].Play();
    }
    internal void EDITOR_erase()
    {
        if (!EnableSound) return;
        _dicAudio["EDITOR Erase"][Random.Range(0, _dicAudio["EDITOR Erase"].Length)].Play();
    }
    internal void EDITOR_place()
    {
        if (!EnableSound) return;
        _dicAudio["EDITOR ElPlace"][Random.Range(0, _dicAudio["EDITOR ElPlace"].Length)].Play();
    }

	public void NEED_unlock()
    {
        if (!EnableSound) return;
        _dicAudio["NEED_unlock"][Random.Range(0, _dicAudio["NEED_unlock"].Length)].Play();
	}
	
	public void NEED_lock()
    {
        if (!EnableSound) return;
        _dicAudio["NEED_lock"][Random.Range(0, _dicAudio["NEED_lock"].Length)].Play();
	}
}
