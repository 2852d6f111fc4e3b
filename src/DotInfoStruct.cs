/*
 * Describes one dot type by name, prefabs and availability, and derives a darker GUI colour from
 * the first prefab's sprite.
 */
using System;
using UnityEngine;

[Serializable]
internal struct DotInfoStruct
{
	[SerializeField]
	public string Name;

	[SerializeField]
	public string AbilsCOM;

	[SerializeField]
	public DotInfoStructPrefab[] Prefab;

	[SerializeField]
	internal bool Awaliable;

	[NonSerialized]
	private static float h;

	[NonSerialized]
	private static float s;

	[NonSerialized]
	private static float v;

	internal Color GetGuiColor()
	{
		Color color = Prefab[0].Prefab.Sr.color;
		// Halves brightness and raises any saturation above 0.2 to full. h, s and v are static
		// scratch fields.
		UnityEngine.Color.RGBToHSV(color, out h, out s, out v);
		v *= 0.5f;
		if (s > 0.2f)
		{
			s = 1f;
		}
		return UnityEngine.Color.HSVToRGB(h, s, v);
	}
}
