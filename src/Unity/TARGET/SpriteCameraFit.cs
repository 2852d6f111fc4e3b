// On the game camera: turns the view of the board with the player's screen rotation, the way the player's UI is turned.
using UnityEngine;

internal class SpriteCameraFit : MonoBehaviour
{
    internal void SetRotation(int rotation)
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, -90 * rotation);
    }
}
