// A named group of sound clips (the object's name is the key) with the pitch and volume they play at.
using UnityEngine;

internal class SoundClipsArray : MonoBehaviour
{
    public AudioClip[] clips = new AudioClip[0];
    public float Pitch = 1f;
    public float Volume = 1f;
}
