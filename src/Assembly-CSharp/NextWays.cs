/*
 * Gates a path. It is allowed when the player has at least needStarts stars and, if an item ID is
 * set, Menu_ADVENTURE allows that item. Awaliable checks that all linked map items are completed.
 * SetLock swaps the lock and open images, and SetColor tints the other child images red or
 * restores their colors. AwakeManual must run before SetColor, because it fills the image list and
 * the saved colors that SetColor indexes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Assets.Adventure.Sripts;

class NextWays : MonoBehaviour, ICULLER
{
    [SerializeField]
    int needStarts = 1;
    [SerializeField]
    string NeedItemID = string.Empty;

    bool m_ACTIVE;
    Image[] images;
    public Image[] ShowLock;
    public Image[] ShowOpen;

    internal int m_needStars { get { return needStarts; } }

    internal bool GetAllow(int stars)
    {
        if (stars >= needStarts)
        {
            // With an empty item ID, stars alone decide.
            if (string.IsNullOrEmpty(NeedItemID) || Menu_ADVENTURE.I.ItemAllow(NeedItemID))
                return true;
        }
        return false;
    }

    public bool ACTIVE
    {
        get { return m_ACTIVE; }
        set
        {
            m_ACTIVE = value;
            gameObject.SetActive(value);
        }
    }

    GameObject ICULLER.gameObject { get { return gameObject; } }

    internal MapItem[] mapItems;
    /// <summary>
    /// This is true when no items are linked, and also for an empty array, because All returns true
    /// when there is nothing to check.
    /// </summary>
    internal bool Awaliable { get { return mapItems == null || mapItems.All(m => m.IsCompleted); } }

    void AwakeManual()
    {
        images = GetComponentsInChildren<Image>(true);
        if (ShowLock.Length > 0)
            ArrayUtility.RemoveAll(ref images, i => ShowLock.Contains(i));
        resCols = new Color[images.Length];
        for (int i = 0; i < images.Length; i++)
            resCols[i] = images[i].color;
    }
    Color[] resCols;

    internal void SetColor(bool value)
    {
        if (value)
            for (int i = 0; i < images.Length; i++)
                images[i].color = resCols[i];
        else
            foreach (var item in images)
                item.color = Color.red;
    }

    internal void SetLock(bool value)
    {
        // SetLock(true) hides the lock images and shows the open ones.
        foreach (var item in ShowLock)
            item.gameObject.SetActive(!value);
        foreach (var item in ShowOpen)
            item.gameObject.SetActive(value);
    }
}
