// The game's background sprite that fills the camera view; turned with the player's screen rotation.
using UnityEngine;

internal class SpriteCameraFit : MonoBehaviour
{
    internal void SetRotation(int rotation)
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, 90 * rotation);
    }
}
