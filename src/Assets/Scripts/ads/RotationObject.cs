// Spins its transform around z by Speed degrees a second, on the game's time or, with NoGameMan, on Unity time.
using UnityEngine;

internal class RotationObject : MonoBehaviour
{
    public float Speed;
    public bool NoGameMan;

    private void Update()
    {
        float delta = NoGameMan ? Time.deltaTime : StaticField<GameManager>.get.CommonForeverDeltaTime;
        transform.Rotate(MyVector3.forward, Speed * delta);
    }
}
