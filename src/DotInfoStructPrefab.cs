// One skin of a dot type: the dot prefab and its effects command.
using System;
using UnityEngine;

[Serializable]
internal struct DotInfoStructPrefab
{
	[SerializeField]
	public Dot Prefab;

	/// <summary>
	/// Handed to Dot.SetEffects when a dot is built from this skin.
	/// </summary>
	[SerializeField]
	public string EffectsCOM;
}
