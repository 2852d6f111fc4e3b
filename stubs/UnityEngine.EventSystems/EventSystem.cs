// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): selection, pointers over UI, and the host's presses on UI objects.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current;

		readonly HashSet<int> pointersOverUI = new HashSet<int>();

		public GameObject currentSelectedGameObject { get; private set; }

		protected override void OnEnable()
		{
			current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		/// <summary>
		/// Here this is true only between a host press and its release for that pointer id, unlike
		/// Unity, where the input module's raycast decides.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId)
		{
			return pointersOverUI.Contains(pointerId);
		}

		public static void Tap(GameObject target, int pointerId = 0, Vector2 position = default)
		{
			PointerDown(target, pointerId, position);
			PointerUp(target, pointerId, position);
		}

		public static bool PointerDown(GameObject target, int pointerId, Vector2 position)
		{
			if (!AcceptsInput())
				return false;
			current.pointersOverUI.Add(pointerId);
			current.SetSelectedGameObject(null);
			var data = new PointerEventData { pointerId = pointerId, position = position };
			foreach (var handler in Handlers<IPointerDownHandler>(target))
				handler.OnPointerDown(data);
			return true;
		}

		public static bool PointerUp(GameObject target, int pointerId, Vector2 position)
		{
			if (current == null || !current.pointersOverUI.Remove(pointerId) || !AcceptsInput())
				return false;
			var data = new PointerEventData { pointerId = pointerId, position = position };
			foreach (var handler in Handlers<IPointerClickHandler>(target))
				handler.OnPointerClick(data);
			return true;
		}

		static bool AcceptsInput()
		{
			return current != null && (StandaloneInputModule.current == null || StandaloneInputModule.current.IsActive());
		}

		static List<T> Handlers<T>(GameObject target) where T : class
		{
			var found = new List<T>();
			for (Transform t = target.transform; t != null && found.Count == 0; t = t.parent)
				foreach (var behaviour in t.GetComponents<MonoBehaviour>())
					if (behaviour is T handler && behaviour.isActiveAndEnabled)
						found.Add(handler);
			return found;
		}
	}
}
