// A collected dot item in the UI: flies from the blasted dot to the middle, then follows its target place and scale.
using UnityEngine;

class OnDotItemUI : MonoBehaviour
{
    public OnDotExtensionType TYPE;
    internal Vector3 TargetLocalPosition;
    internal Vector3 TargetScale = Vector3.one;
    internal float animateTime = 1;
    GameDotsBox game;
    Vector3 fromPos;
    Vector3 midPos;

    internal void AnimateFrom(GameDotsBox targetGame, Vector2 from, Vector2 mid)
    {
        game = targetGame;
        fromPos = from;
        midPos = mid;
        animateTime = 0;
        TargetLocalPosition = mid;
        transform.localPosition = fromPos;
    }

    void Update()
    {
        float dt = game ? game.GameDeltaTime : Time.deltaTime;
        if (animateTime < 1)
        {
            animateTime = Mathf.Min(1, animateTime + dt * 2);
            transform.localPosition = Vector3.Lerp(fromPos, midPos, animateTime);
        }
        else
            transform.localPosition = Vector3.Lerp(transform.localPosition, TargetLocalPosition, Mathf.Min(1, dt * 10));
        transform.localScale = Vector3.Lerp(transform.localScale, TargetScale, Mathf.Min(1, dt * 10));
    }
}
