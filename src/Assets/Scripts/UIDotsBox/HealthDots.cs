// Shows health as a row of dots: the first `health` dots are on.
using UnityEngine;

internal class HealthDots : MonoBehaviour
{
    public GameObject[] dots = new GameObject[0];

    internal void SetHealth(int health)
    {
        for (int i = 0; i < dots.Length; i++)
            dots[i].SetActive(i < health);
    }
}
