/*
 * Fits the game camera and its UI panel into a normalized rectangle of the canvas, optionally
 * turned by quarter turns. It then shrinks chosen UI objects when the panel is smaller than the
 * reference size.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
class UIscaler : MonoBehaviour {

    [Space]
    public float TargetWidth = 450;
    public float TargetHeigh = 587;
    public UIDotsBox uimanager;

    public Transform[] ScaleObjects, ScaleY;
    public RectTransform thisRect;

    static Vector3 scale;
    internal void SetRectScreen(Rect CameraRect) { SetRectScreen(CameraRect, 0); }
    internal void SetRectScreen(Rect CameraRect, int Rotate) {

        var real = CameraRect;
        // The incoming rect measures y from the top and the camera rect from the bottom, e.g. y
        // 0.1 with height 0.4 becomes 0.5.
        real.y = (1f - real.y) - real.height;

        uimanager.TargetCamera.rect = real;

        var game = uimanager.TargetGame;
        Vector2 fixSize = new Vector2(MainManager.get.canvasRect.rect.width, MainManager.get.canvasRect.rect.height);

        // Centre of the rect in canvas units; y is negated so it runs downward from the anchor.
        Vector2 poxXy = new Vector2((CameraRect.x + CameraRect.width / 2f) * fixSize.x, -(CameraRect.y + CameraRect.height / 2f) * fixSize.y);
        Vector2 size = new Vector2(CameraRect.width * fixSize.x, CameraRect.height * fixSize.y);
        // Odd quarter turns swap width and height so the rotated panel still fills the rect.
        if (Rotate % 2 == 1) {
            ScriptExtensions.Swap(ref size.x, ref size.y);
        }

        game.uimanager.transform.rotation = Quaternion.Euler(0f, 0f, 90 * Rotate);
        game.uimanager.uiscaler.thisRect.anchoredPosition = poxXy;
        game.uimanager.uiscaler.thisRect.sizeDelta = size;

        uimanager.TargetGame.spriteCameraFit.SetRotation(Rotate);

        UpdateScreen();
    }

    public void UpdateScreen() {
        if (!thisRect)
            return;

        // The factor is capped at 1 and takes the smaller ratio, e.g. a 300x587 rect gives 300/450
        // ≈ 0.667.
        var mathed = Math.Min(1f, thisRect.rect.width / TargetWidth);

        mathed = Math.Min(mathed, thisRect.rect.height / TargetHeigh);

        scale.Set(mathed, mathed, 1f);

        foreach (var s in ScaleObjects) {
            s.localScale = scale;
        }


        // ScaleY objects keep x at 1 and scale only y; scale is static and shared by every
        // instance.
        scale.x = 1;
        foreach (var s in ScaleY) {
            s.localScale = scale;
        }
    }
}
