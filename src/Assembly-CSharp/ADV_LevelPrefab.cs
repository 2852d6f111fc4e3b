// One level button in the adventure levels window: number, goal icon, highlight and earned stars.
using UnityEngine;
using UnityEngine.UI;

class ADV_LevelPrefab : MonoBehaviour
{
    public OprtimizeButtons button;
    public GameObject Highlight;
    public GameObject starParent;
    public GameObject[] stars;
    public ParticleSystem[] starsParts;
    public Text LevelIndex;
    public Image goalSprite;

    internal void SetStars(int count, bool starFlash)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            bool show = i < count;
            if (show && starFlash && !stars[i].activeSelf)
                starsParts[i].Play(true);
            stars[i].SetActive(show);
        }
    }
}
