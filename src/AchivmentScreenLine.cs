/*
 * Holds the icon image and text label of the achievement banner.
 */
using UnityEngine;
using UnityEngine.UI;

internal class AchivmentScreenLine : MonoBehaviour
{
    public Image imageIcon;
    public Text text;
}
