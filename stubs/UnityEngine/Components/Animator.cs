// Stand-in for UnityEngine.Animator (Unity engine): keeps state, parameters and normalized time; animates nothing.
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
			if (!float.IsNegativeInfinity(normalizedTime))
				this.normalizedTime = normalizedTime;
			else if (stateNameHash != stateHash)
				this.normalizedTime = 0f;
			if (stateNameHash != stateHash)
				stateName = null;
			stateHash = stateNameHash;
		}

		float CurrentLength()
		{
			if (runtimeAnimatorController != null && runtimeAnimatorController.animationClips != null)
				foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
					if (clip != null && clip.name == stateName && clip.length > 0f)
						return clip.length;
			return 1f;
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
