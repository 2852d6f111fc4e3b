// Stand-in for UnityEngine.Camera (Unity engine): headless, draws nothing; orthographic (or perspective) projections over its screen rect.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>
		/// A new camera starts orthographic here, unlike Unity, where a new Camera component starts
		/// in perspective.
		/// </summary>
		public bool orthographic = true;

		public float orthographicSize = 5f;

		public float fieldOfView = 60f;

		public float nearClipPlane = 0.3f;

		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		Rect PixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		Vector2 HalfExtent(float depth)
		{
			Rect p = PixelRect;
			float halfHeight = orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			return new Vector2(halfHeight * p.width / p.height, halfHeight);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent(local.z);
			return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect p = PixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect p = PixelRect;
			Vector2 half = HalfExtent(position.z);
			Vector3 local = new Vector3(((position.x - p.x) / p.width * 2f - 1f) * half.x, ((position.y - p.y) / p.height * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
			return new Ray(near, direction);
		}
	}
}
