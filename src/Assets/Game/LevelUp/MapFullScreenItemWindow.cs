/*
 * A full-screen popup showing only a sprite. Open shows it and registers it as the escaper for the
 * menu state current at that moment. BackAction closes it, removes it from that saved state and
 * refreshes the windows. Awake is guarded so base.Awake runs once.
 */
using UnityEngine;
using UnityEngine.UI;

internal class MapFullScreenItemWindow : StaticField<MapFullScreenItemWindow>, ESCAPECALLER {
    public Image fullScreenImage;
    public WindowsBackwardAnimator animator;


    //##

    private ISubMenu sub;
    private bool wasAwake = false;

    ///////////////////////////////////////////////

    public void Open(Sprite sprite) {
        // A repeated Open while the popup is showing is ignored and leaves the current sprite in
        // place.
        if (animator.NowOpen) { return; }
        fullScreenImage.sprite = sprite;
        animator.Open();
        gameObject.SetActive(true);

        StaticField<SoundManager>.get.MenuMover();
        StaticField<MainManager>.get.EventBraker(null, null);

        // Saved so RemoveEscaper uses the same state even if the menu changes.
        sub = StaticField<MenuManager>.get.currentMenuState;
        StaticField<MainManager>.get.AddEscaper(StaticField<MenuManager>.get.currentMenuState, this);
    }

    public void BackAction() {
        if (animator.NowOpen == false) { return; }
        animator.Close();
        StaticField<SoundManager>.get.MenuMover();
        StaticField<MainManager>.get.EventBraker(null, null);
        StaticField<MainManager>.get.RemoveEscaper(sub, this);
        StaticField<MenuManager>.get.RefreshWindows(-1);
    }


    //##
    public override void Awake() {
        if (wasAwake) { return; }
        wasAwake = true;
        base.Awake();
    }

    private void AwakeManual() {
        Awake();
        gameObject.SetActive(false);
    }
}
