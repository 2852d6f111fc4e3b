/*
 * Plays one random clip from its own list through its assigned source each time the object is
 * enabled, unless sound is globally off.
 */
using UnityEngine;

internal class SoundOnEnable : MonoBehaviour {
    public AudioSource a;
    public AudioClip[] clips;
    private void OnEnable()
    {
        if (!StaticField<SoundManager>.get.EnableSound) return;
        // An empty clips array makes Random.Range(0, 0) return 0, and indexing it throws.
        a.clip = clips[Random.Range(0, clips.Length)];
        a.Play();
    }
}
