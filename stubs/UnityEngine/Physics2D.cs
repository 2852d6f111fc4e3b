// Stand-in for UnityEngine.Physics2D (Unity engine): raycasts against the boxes of enabled BoxCollider2Ds on active objects of the masked layers.
using System;

namespace UnityEngine
{
	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			RaycastHit2D best = default(RaycastHit2D);
			float bestDistance = float.PositiveInfinity;
			Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
			foreach (GameObject go in PlayerLoop.gameObjects)
			{
				if (go.destroyed || !go.activeCached || (layerMask & (1 << go.layer)) == 0)
					continue;
				// Only BoxCollider2D shapes are tested here, while Unity's raycast hits every kind
				// of Collider2D.
				foreach (BoxCollider2D box in go.GetComponents<BoxCollider2D>())
				{
					float hit;
					if (box.enabled && Hit(box, origin, dir, distance, out hit) && hit < bestDistance)
					{
						bestDistance = hit;
						best = new RaycastHit2D { collider = box, point = origin + dir * hit, distance = hit };
					}
				}
			}
			return best;
		}

		static bool Hit(BoxCollider2D box, Vector2 origin, Vector2 dir, float distance, out float hit)
		{
			Transform t = box.transform;
			float z = t.position.z;
			Vector3 a = t.InverseTransformPoint(new Vector3(origin.x, origin.y, z));
			Vector3 b = t.InverseTransformPoint(new Vector3(origin.x + dir.x, origin.y + dir.y, z));
			float[] from = { a.x - box.offset.x, a.y - box.offset.y };
			float[] step = { b.x - a.x, b.y - a.y };
			float[] half = { Math.Abs(box.size.x) / 2f, Math.Abs(box.size.y) / 2f };
			float enter = 0f, exit = distance;
			for (int i = 0; i < 2; i++)
			{
				if (Math.Abs(step[i]) < 1e-12f)
				{
					if (Math.Abs(from[i]) > half[i])
					{
						hit = 0f;
						return false;
					}
					continue;
				}
				float t1 = (-half[i] - from[i]) / step[i], t2 = (half[i] - from[i]) / step[i];
				enter = Math.Max(enter, Math.Min(t1, t2));
				exit = Math.Min(exit, Math.Max(t1, t2));
			}
			hit = enter;
			return enter <= exit;
		}
	}
}
