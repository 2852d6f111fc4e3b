/*
 * Switches a spawn marker between visual states by turning groups of child objects on and off.
 * Each state setter shows one group, hides the other groups and turns off render. The arrow
 * properties choose the up or down drag arrow according to rotate.
 */
using UnityEngine;

internal class SpawnMarker : MonoBehaviour
{
	public GameObject[] Allow, NotAllow, Hide, Disable;
	public GameObject DragArrowsUp, DragArrowsDown, render;
	internal int rotate = 0;
	/// <summary>
	/// Rotate 0 and 1 map the plus arrow to DragArrowsDown, and 2 and 3 map it to DragArrowsUp; any
	/// other rotate reads false and sets nothing.
	/// </summary>
	internal bool PlusArrow {
		get {
			switch (rotate) {
				case 0:
					return DragArrowsDown.activeInHierarchy;
				case 1:
					return DragArrowsDown.activeInHierarchy;
				case 2:
					return DragArrowsUp.activeInHierarchy;
				case 3:
					return DragArrowsUp.activeInHierarchy;
			}
			return false;
		}
		set {
			switch (rotate) {
				case 0:
					DragArrowsDown.SetActiveFix (value, true);
					break;
				case 1:
					DragArrowsDown.SetActiveFix (value, true);
					break;
				case 2:
					DragArrowsUp.SetActiveFix (value, true);
					break;
				case 3:
					DragArrowsUp.SetActiveFix (value, true);
					break;	
			}
		}
	}
	/// <summary>
	/// Mirror of PlusArrow: rotate 0 and 1 use DragArrowsUp, and 2 and 3 use DragArrowsDown.
	/// </summary>
	internal bool MinusArrow {
		get {
			switch (rotate) {
				case 0:
					return DragArrowsUp.activeInHierarchy;
				case 1:
					return DragArrowsUp.activeInHierarchy;
				case 2:
					return DragArrowsDown.activeInHierarchy;
				case 3:
					return DragArrowsDown.activeInHierarchy;
			}
			return false;
		}
		set {
			switch (rotate) {
				case 0:
					DragArrowsUp.SetActiveFix (value, true);
					break;
				case 1:
					DragArrowsUp.SetActiveFix (value, true);
					break;
				case 2:
					DragArrowsDown.SetActiveFix (value, true);
					break;
				case 3:
					DragArrowsDown.SetActiveFix (value, true);
					break;
					
			}
		}
	}
	internal bool IsHide {
		get {
			// Needs a non-empty Hide array; it checks activeSelf, so parent state does not matter
			// here.
			return Hide [0].activeSelf || render.activeSelf;
		}
		// The assigned value is ignored: setting true or false both show the Hide group and turn
		// off Allow, NotAllow, Disable and render.
		set {
			foreach (GameObject go in Hide) {
				go.gameObject.SetActiveFix (true, true);
			}
			
			foreach (GameObject go in Allow) {
				go.gameObject.SetActiveFix (false, true);
			}
			
			foreach (GameObject go in NotAllow) {
				go.gameObject.SetActiveFix (false, true);
			}
			
			foreach (GameObject go in Disable) {
				go.gameObject.SetActiveFix (false, true);
			}
			
			render.SetActiveFix (false, true);
		}
	}
	internal bool IsAllow {
		get {
			// Reads only the first Allow object and uses activeInHierarchy, so an inactive parent
			// makes this false.
			return Allow [0].gameObject.activeInHierarchy;
		}
		// True shows Allow and hides NotAllow, and false does the reverse; Disable, Hide and
		// render are off either way.
		set {
			foreach (GameObject go in Allow) {
		
				go.gameObject.SetActiveFix (value, true);
			}
		
			foreach (GameObject go in NotAllow) {
				go.gameObject.SetActiveFix (!value, true);
			}

			foreach (GameObject go in Disable) {
				go.gameObject.SetActiveFix (false, true);
			}
			foreach (GameObject go in Hide) {
				go.gameObject.SetActiveFix (false, true);
			}
			render.SetActiveFix (false, true);
		}
	}
	internal bool IsDisable {
		// Any assigned value shows the Disable group and turns everything else off.
		set {
			foreach (GameObject go in Disable) {
				go.gameObject.SetActiveFix (true, true);
			}
		
			foreach (GameObject go in Allow) {
				go.gameObject.SetActiveFix (false, true);
			}
		
			foreach (GameObject go in NotAllow) {
				go.gameObject.SetActiveFix (false, true);
			}
			foreach (GameObject go in Hide) {
				go.gameObject.SetActiveFix (false, true);
			}
			render.SetActiveFix (false, true);
		}
	}

}
