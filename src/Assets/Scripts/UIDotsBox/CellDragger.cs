// Drag from a tool button onto the board: reports the cell under the finger each frame and sends it on release.
using System;
using UnityEngine;

internal class CellDragger : MonoBehaviour
{
    public OnDownHandler onDown;
    internal VectorI[] DIRS;
    internal Action<VectorI> OnSend, OnUpdate;
    internal Action OnPostAction;
    private GameAbstract TargetGame;
    /// <summary>
    /// Counts presses. Each new press increments it, which makes an earlier drag's stop condition
    /// true.
    /// </summary>
    private ulong touchID;

    internal void Initialize(GameAbstract targetGame)
    {
        TargetGame = targetGame;
        // Removing the handler first means repeated Initialize calls leave only one subscription.
        onDown.OnDown -= Down;
        onDown.OnDown += Down;
    }

    private void Down(object sender, OnDownHandlerArgs args)
    {
        var touch = StaticField<MainManager>.get.GetMyTouch(args.eventData.pointerId);
        ulong oldTouch = ++touchID;
        // (-1,-1) means no cell yet, and the send step skips it.
        VectorI coord = new VectorI(-1, -1);
        // The first lambda ends the drag when a newer press began, the touch ended or the dragger
        // became inactive. The second maps the finger to a cell. The third sends only on a release
        // over a cell with DIRS set. The fourth runs OnPostAction.
        StaticField<MainManager>.get.AddPredAction(TargetGame, ActionType.INPUT_EVENT,
            () => oldTouch != touchID || touch.phase == TouchPhase.Ended || !gameObject.activeInHierarchy,
            () =>
            {
                TargetGame.worldGenerator.WorldPointToCoord(TargetGame.gameCamera.ScreenToWorldPoint(touch.position), out coord);
                if (OnUpdate != null) OnUpdate(coord);
            },
            () => { if (touch.phase == TouchPhase.Ended && coord.x != -1 && DIRS != null && OnSend != null) OnSend(coord); },
            () => { if (OnPostAction != null) OnPostAction(); }, CheckType.Before);
    }
}
