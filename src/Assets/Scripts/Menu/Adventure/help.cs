// The adventure hint pointing at the skip button: shown until closed once, then remembered in PlayerPrefs "help".
using UnityEngine;

internal class help : MonoBehaviour
{
    public void ShopHelp()
    {
        gameObject.SetActive(true);
    }

    public void CloseHelp()
    {
        PlayerPrefs.SetInt("help", 1);
        PlayerPrefs.Save();
        gameObject.SetActive(false);
    }
}
