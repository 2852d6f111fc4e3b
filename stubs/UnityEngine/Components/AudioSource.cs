// Stand-in for UnityEngine.AudioSource (Unity engine): records what would play; no sound.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool playOnAwake = true;
		public bool isPlaying;
		public bool paused;

		public void Play()
		{
			// Unlike Unity, isPlaying stays true after the clip would end.
			isPlaying = true;
			paused = false;
		}

		public void Stop()
		{
			isPlaying = false;
			paused = false;
		}

		public void Pause()
		{
			if (isPlaying)
				paused = true;
			isPlaying = false;
		}

		public void UnPause()
		{
			if (paused)
				isPlaying = true;
			paused = false;
		}
	}
}
