/*
 * Drives a star progress bar: Initialize places star markers along it, and Set stretches the fills
 * and removes stars whose flag has turned false.
 */
using UnityEngine;

internal class ADV_starField : MonoBehaviour {
	public RectTransform barRect;
	public RectTransform[] progressRect;
	public GameObject[] stars;
	public ParticleSystem[] starsParts;
	public RectTransform[] starsRect;

	internal void Initialize(params float[] starPositions) {
		for(int i = 0; i < starPositions.Length; i++) {
			// Positions are fractions of the bar width, e.g. 0.5 on a 400-wide bar gives x 200.
			starsRect[i].anchoredPosition = starsRect[i].anchoredPosition.SetX(barRect.sizeDelta.x * starPositions[i]);
			stars[i].SetActive(true);
		}
	}

	internal void Set(float set, bool s1, bool s2, bool s3) {
		foreach(var i in progressRect) {
			i.sizeDelta = i.sizeDelta.SetX(barRect.sizeDelta.x * set);
		}
		for(int i = 0; i < 3; i++) {
			bool state = i == 0 ? s1 : //
				i == 1 ? s2 : //
					s3;
			// A hidden star is skipped, so particles and sound fire once per star; Set never shows
			// a star again.
			if(!state && stars[i].activeSelf) {
				stars[i].SetActive(false);
				starsParts[i].Play(true);
				StaticField<SoundManager>.get.StarLost();
			}
		}
	}
}
