/*
 * Deactivates EnableOnStart whenever this component is disabled.
 */
using UnityEngine;

internal class GameSkinLink : MonoBehaviour
{
	public GameObject EnableOnStart;

	public GameObject[] Borders;

	private void OnDisable()
	{
		EnableOnStart.gameObject.SetActive(value: false);
	}
}
