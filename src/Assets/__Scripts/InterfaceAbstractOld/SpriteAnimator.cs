/*
 * Flips through sprites on a SpriteRenderer, or on an Image when no renderer is set. With loop on,
 * a timer picks frames at framrate per second, running backwards for a negative rate; the timer
 * advances by Unity's frame delta or by the game manager's shared delta. With loop off, Hover
 * pushes loopTime toward 1 and its absence pulls it back to 0, mapping that fraction onto
 * spritesManual. Once loopTime reaches 1 under hover, the looping sprites take over.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

[ExecuteInEditMode]
internal class SpriteAnimator : MonoBehaviour
{
    public Image im;
    public SpriteRenderer sr;
    public Sprite[] sprites;
    public Sprite[] spritesManual;

    private float time;
    public float _waitNext;

    /// <summary>
    /// Frames per cycle: the sprite count, or more when _waitNext seconds span more frames, holding
    /// the last sprite meanwhile; 7 sprites at 7 fps with _waitNext 2 gives 14, and frames 7 to 13
    /// clamp to sprite 6.
    /// </summary>
    int waitNext
    {
        get
        {
            var fm = Math.Abs(framrate);
            if (_waitNext < (float)sprites.Length / fm) return sprites.Length;
            return (int)Math.Floor(_waitNext * fm);
        }
    }

    public int framrate = 7;
    public float startOffset;
    public bool ForeverDelta = true;
    public bool loop = true;

    void SetSprite(Sprite s)
    {
        if (sr != null) sr.sprite = s;
        else im.sprite = s;
    }

    internal float loopTime;

    float delta { get { return StaticField<GameManager>.get.CommonForeverDeltaTime / ((float)spritesManual.Length / framrate) * 2f; } }

    internal bool Hover;

    void Update()
    {
        if (loop) _Update();
        else if (Hover)
        {
            if (loopTime == 1) { _Update(); }
            else
            {
                loopTime = Math.Min(1, loopTime + delta);
                _Update(loopTime, spritesManual);
            }
        }
        else if (loopTime != 0)
        {
            loopTime = Math.Max(0, loopTime - delta);
            _Update(loopTime, spritesManual);
        }
    }

    void _Update()
    {
        if (framrate < 0) time -= ForeverDelta ? StaticField<GameManager>.get.CommonForeverDeltaTime : Time.deltaTime;
        else time += ForeverDelta ? StaticField<GameManager>.get.CommonForeverDeltaTime : Time.deltaTime;
        if (framrate < 0)
            SetSprite(sprites[Math.Max((int)Math.Floor((time - startOffset) * -framrate) % waitNext + sprites.Length - 1, 0)]);
        else
            SetSprite(sprites[Math.Min((int)Math.Floor((time + startOffset) * framrate) % waitNext, sprites.Length - 1)]);
    }

    void _Update(float normalizeTime, Sprite[] sp)
    {
        normalizeTime = Mathf.Clamp01(normalizeTime);
        var normalizeLenght = (float)sp.Length / framrate;
        var timeRs = normalizeTime * normalizeLenght;
        SetSprite(sp[Math.Min((int)Math.Floor(timeRs * framrate), sp.Length - 1)]);
    }
}
