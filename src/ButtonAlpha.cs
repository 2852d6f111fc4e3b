/*
 * A Button that reacts to the pointer only where the sprite pixel under it has alpha above 0.01.
 * Awake copies the sprite texture, and Validate maps the pointer to a texel in that copy. When
 * UseAlphaCast is on, Update turns the raw enter and exit events into base hover calls as the
 * stored pointer data moves over opaque or transparent pixels. Press, click and release reach the
 * base only when Validate accepts the stored pointer data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

class ButtonAlpha : Button
{
    public bool UseAlphaCast = true;
    RectTransform thisRect;
    Texture2D texCopy;

    protected override void Awake()
    {
        thisRect = GetComponent<RectTransform>();
        // The copy is built from raw data and is what Validate reads with GetPixel; image and its
        // sprite must be set when Awake runs.
        var tex = image.sprite.texture;
        texCopy = new Texture2D(tex.width, tex.height, tex.format, tex.mipmapCount > 1);
        texCopy.LoadRawTextureData(tex.GetRawTextureData());
        texCopy.Apply();
        base.Awake();
    }

    static Vector2 localPos;
    bool Validate(PointerEventData eventData)
    {
        if (!UseAlphaCast)
            return true;

        if (eventData == null)
            return false;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(thisRect, eventData.position, eventData.enterEventCamera, out localPos);
        // Gives a normalized position from the rect's lower left corner: width 200, pivot 0.5 and
        // local x 50 give 0.25 + 0.5 = 0.75.
        float pivotX = (localPos.x / thisRect.rect.width) + thisRect.pivot.x;
        float pivotY = (localPos.y / thisRect.rect.height) + thisRect.pivot.y;

        var sprite = image.sprite;
        float IX = thisRect.rect.width * pivotX;
        float IY = thisRect.rect.height * pivotY;
        float TX = sprite.textureRect.width * pivotX;
        float TY = sprite.textureRect.height * pivotY;

        // For sliced images, points inside a border map one to one onto texture pixels, counted
        // from the nearer edge, and the middle part is scaled into the sprite's centre between the
        // borders.
        if (image.type == Image.Type.Sliced)
        {
            Vector4 border = sprite.border;

            if (IX < border.x)
                TX = IX;
            else if (IX > thisRect.rect.width - border.z)
                TX = IX - thisRect.rect.width + sprite.textureRect.width;
            else
                TX = (sprite.textureRect.width - border.x - border.z) * pivotX + border.x;

            if (IY < border.w)
                TY = IY;
            else if (IY > thisRect.rect.height - border.y)
                TY = IY - thisRect.rect.height + sprite.textureRect.height;
            else
                TY = (sprite.textureRect.height - border.y - border.w) * pivotY + border.w;
        }

        // Adding textureRect.x and y moves the point to the sprite's place in the texture, and
        // clamping keeps the texel index in bounds.
        float texX = Mathf.Clamp((sprite.textureRect.x + TX), 0, texCopy.width - 1);
        float texY = Mathf.Clamp((sprite.textureRect.y + TY), 0, texCopy.height - 1);

        return texCopy.GetPixel((int)texX, (int)texY).a > 0.01f;
    }

    bool pointInside;
    bool pointHover;
    PointerEventData pd;

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!UseAlphaCast)
        {
            base.OnPointerEnter(eventData);
            return;
        }

        // The base enter is held back here; Update calls it once the stored point passes Validate.
        pointInside = true;
        pd = eventData;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        pointInside = false;
        base.OnPointerExit(eventData);
    }

    protected override void OnDisable()
    {
        pointInside = false;
        base.OnDisable();
    }

    void Update()
    {
        if (!UseAlphaCast)
            return;

        if (pd == null)
        {
            pointHover = false;
            pointInside = false;
            return;
        }

        // After an exit, a hover that Update had reported is closed with a base exit.
        if (!pointInside)
        {
            if (pointHover)
            {
                pointHover = false;
                base.OnPointerExit(pd);
            }
            return;
        }

        if (!pointHover && Validate(pd))
        {
            pointHover = true;
            base.OnPointerEnter(pd);
        }
        if (pointHover && !Validate(pd))
        {
            pointHover = false;
            base.OnPointerExit(pd);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!Validate(pd)) return;
        base.OnPointerDown(eventData);
    }
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!Validate(pd)) return;
        base.OnPointerClick(eventData);
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        if (!Validate(pd)) return;
        base.OnPointerUp(eventData);
    }
}
