// Stand-in for UnityEngine.ParticleSystem (Unity engine): keeps play state and emitted counts; draws nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool isPlaying;
		public int particleCount;
		public float duration = 5f;
		public MinMaxGradient startColor = new MinMaxGradient(Color.white);

		public MainModule main { get { return new MainModule(this); } }

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
				ps.isPlaying = true;
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
				ps.isPlaying = false;
		}

		/// <summary>
		/// Only adds to the count, which never falls here, unlike Unity, where particles live out
		/// their lifetime and particleCount drops as they die.
		/// </summary>
		public void Emit(int count)
		{
			particleCount += count;
		}

		public void Emit(EmitParams emitParams, int count)
		{
			particleCount += count;
		}

		ParticleSystem[] Targets(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
		}

		public struct MainModule
		{
			readonly ParticleSystem system;

			public MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float duration { get { return system.duration; } }
			public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
		}

		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}

		public struct EmitParams
		{
			public Vector3 startSize3D { get; set; }
			public Color32 startColor { get; set; }
		}
	}
}
