// The map parameters window of the map editor: size, goal, goal value, rotations, destroyers and skin of the edited map.
using System;
using System.Linq;
using Assets.Online;
using UnityEngine;

/// <summary>
/// Edits a clone of the map. RefrasheStates copies the dropdowns and skin into the clone, and back
/// hands it to the apply callback.
/// </summary>
internal class Menu_MAPPARAMS : SubMenu<Menu_MAPPARAMS>
{
    public DropDownOverride DropDown_Size;
    public DropDownOverride DropDown_Goal;
    public DropDownOverride DropDown_GoalValue;
    public DropDownOverride DropDown_Rotate;
    public DropDownOverride DropDown_DestroyCount;
    public DropDownOverride DropDown_DestroyTime;
    public SkinSelection skinSelection;

    public int[] mapSize = { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
    /// <summary>
    /// Runs parallel to mapSize: 1 marks a size that must be bought, and the first one is 11x11.
    /// </summary>
    public int[] mapSizeLock = { 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1 };
    /// <summary>
    /// These arrays list the dropdown choices, and the difficulty stores the chosen index.
    /// CountText shows -1 as infinity.
    /// </summary>
    public int[] rotateCounts = { -1, 0, 1, 2, 3, 5, 10 };
    public int[] destroyCount = { -1, 1, 2, 3, 4, 6, 8 };
    public int[] destroyTimes = { -1, 20, 15, 12, 10, 8, 6, 5 };

    internal bool SETAPPLY;

    private static readonly GoalType[] goals = { GoalType.Score, GoalType.Time, GoalType.Supply, GoalType.Destroy, GoalType.Cleaning };
    private Map paramMap;
    private GoalType shownGoal;
    private ISubMenu callBackSubMenu;
    private Action<Map> OnApply;

    /// <summary>
    /// Returns the first size index that is still locked, or -1 if none is. With the first lock at
    /// 6 and 2 paid, 6+2 = 8, so 5x5 to 12x12 are offered; with 6 paid, 12 is past the end, so
    /// every size is offered.
    /// </summary>
    internal int GetLockIndex()
    {
        int first = Array.IndexOf(mapSizeLock, 1);
        if (first == -1)
            return -1;
        int index = first + Store.get.GetPaid("MapSize");
        return index >= mapSizeLock.Length ? -1 : index;
    }

    private string CountText(int count)
    {
        return count == -1 ? TextManager.get.infinity : count.ToString();
    }

    internal void OPEN(Map map, ISubMenu callBack, Action<Map> onApply)
    {
        // Changes go into a clone with the same ID, and the map that was passed in is left as it
        // is.
        paramMap = map.CloneWithSameID();
        callBackSubMenu = callBack;
        OnApply = onApply;

        int lockIndex = GetLockIndex();
        DropDown_Size.SetDropList(mapSize.Take(lockIndex == -1 ? mapSize.Length : lockIndex).Select(s => s + "x" + s).ToArray(), null);
        // A width missing from mapSize shows the first size, 5x5.
        DropDown_Size.SetValueIndex(Math.Max(0, Array.IndexOf(mapSize, paramMap.CellsWidth)));

        DropDown_Goal.SetDropList(goals.Select(g => GoalManager.get.GoalToString(g)).ToArray(), GoalManager.get.GoalSprites);
        // The goal's enum value is used directly as the dropdown index.
        DropDown_Goal.SetValueIndex((int)paramMap.MapParamsStruct.goal[0]);
        ShowGoalValues(paramMap.MapParamsStruct.goal[0]);

        DifficultStruct difficult = paramMap.MapParamsStruct.CurrentDifficult;
        DropDown_Rotate.SetDropList(rotateCounts.Select(CountText).ToArray(), null);
        DropDown_Rotate.SetValueIndex(difficult.RotateCountIndex);
        DropDown_DestroyCount.SetDropList(destroyCount.Select(CountText).ToArray(), null);
        DropDown_DestroyCount.SetValueIndex(difficult.DestroyCountIndex);
        DropDown_DestroyTime.SetDropList(destroyTimes.Select(CountText).ToArray(), null);
        DropDown_DestroyTime.SetValueIndex(difficult.DestrouSpawnTimeIndex);

        // The skins are loaded into the selector once per enable, since it clears wasInit when it
        // is disabled.
        if (!skinSelection.wasInit)
            skinSelection.Initialize(MapDataManager.get.GetSkinTileImages(), MapDataManager.get.GetSkinTileColors(), MapDataManager.get.GetSkinHideValue(), null);
        skinSelection.SetValue(MapDataManager.get.GetSkinIndex(paramMap.Skin));

        // The calling menu slides left and this one to the centre. _BackAction reverses this.
        callBack.Pos = SubMenuPos.Left;
        Pos = SubMenuPos.Center;
    }

    private void ShowGoalValues(GoalType goal)
    {
        // Remembers which goal's value list is shown, so RefrasheStates rebuilds the list only
        // when the goal changes.
        shownGoal = goal;
        DropDown_GoalValue.SetDropList(GoalManager.get.GetGoalValuesString(goal, true), null);
        DropDown_GoalValue.SetValueIndexOf(GoalManager.get.GetGoalValuesCrop(goal), paramMap.MapParamsStruct.goalValue[0]);
    }

    protected override void RefrasheStates()
    {
        // Before the first OPEN there is no map to write into.
        if (paramMap == null)
            return;

        // Maps are square: the chosen size sets both width and height, so index 3 gives 8x8.
        paramMap.CellsWidth = paramMap.CellsHeight = mapSize[DropDown_Size.dropDown.value];

        MapParamsStruct param = paramMap.MapParamsStruct;
        GoalType goal = GoalManager.get.StringToGoal(DropDown_Goal.dropDown.value);
        param.goal[0] = goal;
        paramMap.MapParamsStruct = param;
        // The rebuilt list selects the stored goal value if the new goal's list has it.
        if (goal != shownGoal)
            ShowGoalValues(goal);
        // Read after any rebuild, so the value comes from the list for the current goal.
        param.goalValue[0] = GoalManager.get.GetGoalValue(goal, DropDown_GoalValue.Index);

        DifficultStruct difficult = param.CurrentDifficult;
        // The difficulty is changed on a local copy, which is then assigned back to param, and
        // param back to the map.
        difficult.RotateCountIndex.Set(DropDown_Rotate.dropDown.value);
        difficult.DestroyCountIndex.Set(DropDown_DestroyCount.dropDown.value);
        difficult.DestrouSpawnTimeIndex.Set(DropDown_DestroyTime.dropDown.value);
        param.CurrentDifficult = difficult;
        paramMap.MapParamsStruct = param;

        // The selector's index is turned back into a skin name for the map.
        paramMap.Skin = MapDataManager.get.GetSkin(skinSelection.Value).NameSkin;
    }

    protected override void _BackAction()
    {
        // Refreshes first so the clone holds the latest dropdown values, then slides the menus
        // back and passes the clone to the apply callback.
        MainManager.get.EventBraker(this, null);
        RefrasheStates();
        Pos = SubMenuPos.Right;
        callBackSubMenu.Pos = SubMenuPos.Center;
        Action<Map> apply = OnApply;
        // Cleared before the call, so the callback runs at most once per OPEN.
        OnApply = null;
        if (apply != null)
            apply(paramMap);
    }
}
