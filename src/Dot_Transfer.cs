/*
 * Supply dot that cannot be selected or hit by bombs. While falling it moves one row further when
 * the cell at targetY - 1 is empty and pulls in the current map rotation. Once it sits close to a
 * pull cell's position, it reports one pushed supply and destroys itself.
 */
using UnityEngine;

internal class Dot_Transfer : Dot
{
    protected override void UpdateDropChildrens(ref int targetY)
    {
        if (WasDestroy)
            return;
        // The targetY != 0 check keeps row targetY - 1 inside the map before it is read.
        if (targetY != 0 && TargetGame.GRID(x, targetY - 1) == null && map.Cells[x, targetY - 1].MissionTransferPullHave && map.Cells[x, targetY - 1].MissionTransferPullDirection == TargetGame.map.MapRotation)
        {
            targetY = targetY - 1;
        }


    }

    internal override bool BombEffect {
        get
        {
            return false;
        }
    }
    internal override bool IsSelectable
    {
        get
        {
            return false;
        }
    } 


    internal override void _fixedUpdate()
    {
        if (WasDestroy)
            return;
        base._fixedUpdate();
        // Close means the squared distance is below cellSqr4.
        if (map.Cells[x, y].MissionTransferPullHave && MathFix.SqrDistanceTo64_FIX(_TargetLocapPosition, TargetGame.GRID(x,y).localPosition) < TargetGame.cellSqr4)
        {
            TargetGame.EVENTS.GoalEvents.OnPushTargetSupply.Invoke(this, EventCoordArgs.Args(x, y, CompareID, 1));
            DestroyEntity();
        }
    }
}
