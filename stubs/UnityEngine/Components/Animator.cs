// Stand-in for UnityEngine.Animator (Unity engine): keeps state, parameters and normalized time; animates nothing. A played
// state's clip (the one named as the state, or the controller's only clip) runs on with the frames, and each of its events
// calls its method on the scripts of the animator's object (here, where none has it, of the nearest parent that does).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;
		public string stateName;
		public int stateHash;
		public float normalizedTime;
		public Dictionary<int, float> floats = new Dictionary<int, float>();
		float time;

		static readonly List<Animator> playing = new List<Animator>();

		static uint[] crcTable;

		public static int StringToHash(string name)
		{
			if (crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint i = 0; i < 256; i++)
				{
					uint c = i;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[i] = c;
				}
				crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (char ch in name)
				crc = crcTable[(crc ^ (byte)ch) & 0xFF] ^ (crc >> 8);
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
			this.stateName = stateName;
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			bool restart = !float.IsNegativeInfinity(normalizedTime) || stateNameHash != stateHash;
			if (!float.IsNegativeInfinity(normalizedTime))
				this.normalizedTime = normalizedTime;
			else if (stateNameHash != stateHash)
				this.normalizedTime = 0f;
			if (stateNameHash != stateHash)
				stateName = null;
			stateHash = stateNameHash;
			if (restart)
				time = this.normalizedTime * CurrentLength();
			if (Clip() is AnimationClip clip && clip.events.Length > 0 && !playing.Contains(this))
				playing.Add(this);
		}

		AnimationClip Clip()
		{
			AnimationClip[] clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
			if (clips == null)
				return null;
			foreach (AnimationClip clip in clips)
				if (clip != null && StringToHash(clip.name) == stateHash)
					return clip;
			return clips.Length == 1 ? clips[0] : null;
		}

		float CurrentLength()
		{
			AnimationClip clip = Clip();
			return clip != null && clip.length > 0f ? clip.length : 1f;
		}

		// After the frame's Update: the playing clips run on by the frame's time and send the events they pass, once.
		internal static void Advance()
		{
			foreach (Animator a in playing.ToArray())
			{
				AnimationClip clip = a.Clip();
				if (!a.isActiveAndEnabled || clip == null || a.time > clip.length)
				{
					playing.Remove(a);
					continue;
				}
				float from = a.time;
				a.time += Time.deltaTime * a.speed;
				foreach (AnimationEvent e in clip.events)
					if (e.time >= from && e.time < a.time)
						a.Fire(e.functionName);
			}
		}

		void Fire(string function)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool heard = false;
				foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
					heard |= PlayerLoop.Send(mb, function);
				if (heard)
					return;
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { length = CurrentLength() };
		}

		public void SetFloat(string name, float value)
		{
			floats[StringToHash(name)] = value;
		}
	}
}
