// One shop (or unlocked reward) tile: its texts, image, state objects, button and particles.
using UnityEngine;
using UnityEngine.UI;

internal class ShopItem : MonoBehaviour
{
    public RectTransform thisRect;
    public Text CostText;
    public Text ItemNameText;
    public Text WhatsGetText;
    public Text LatestText;
    public Image image;
    public GameObject LatestOb;
    public GameObject CompletedObjec;
    public GameObject CostObject;
    public GameObject higlightOb;
    public OprtimizeButtons button;
    public ParticleSystem partics;
    internal HorizontalItemsBar parentScroll;
    internal string UniqueID;
}
