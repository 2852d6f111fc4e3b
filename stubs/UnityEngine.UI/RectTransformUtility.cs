// Stand-in for UnityEngine.RectTransformUtility (Unity UI): maps a screen point onto a RectTransform's plane.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
			Vector3 direction = Vector3.forward;
			if (cam != null)
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				origin = ray.origin;
				direction = ray.direction;
			}
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Vector3.Dot(direction, normal);
			if (Mathf.Abs(facing) < 1e-6f)
				return false;
			float distance = Vector3.Dot(rect.position - origin, normal) / facing;
			if (distance <= 0)
				return false;
			localPoint = rect.InverseTransformPoint(origin + direction * distance);
			return true;
		}
	}
}
