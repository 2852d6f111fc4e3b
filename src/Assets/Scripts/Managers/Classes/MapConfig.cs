/*
 * Keeps the random-map settings in step between a stored state and the config controls. Both
 * Refresh overloads load a state into the private states field, run the parameterless Refresh and
 * hand the updated state back. That Refresh first seeds each control that is not yet initialized
 * from the stored state. It then compares the stored difficulty and goal with the controls to
 * adjust the TO_BRICK and TO_ITEM bonuses and copies the bonus values into the map bonus list.
 * Last, it writes the control values back into states and moves the goal value index off a
 * disabled entry.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static MapData;
using static SessionManager;
class MapConfig : MonoBehaviour
{
    public DropDownOverride DropDown_Difficul, DropDown_SizeX, DropDown_SizeY, DropDown_Goal, DropDown_GoalVals;
    public SkinSelection skinSelection;
    public BonusSequence bonusSequence;
    /// <summary>
    /// Goal dropdown index from the last rebuild of the goal value list; -1 forces a rebuild on the
    /// next Refresh, and OnDisable resets it so reopening the panel rebuilds the list.
    /// </summary>
    int oldGoalVal = -1;
    private void OnDisable()
    {
        oldGoalVal = -1;
    }
    MapConfigData states = new MapConfigData();
    /// <summary>
    /// Fields are copied one by one into states and back; FS_mapUnique passes through unchanged
    /// because Refresh never touches it.
    /// </summary>
    internal MenuStatesStrcut Refresh(MenuStatesStrcut menuState)
    {
        states.FS_skinName = menuState.FS_skinName;
        states.FSMapBonus = menuState.FSMapBonus;
        states.FS_Difficul = menuState.FS_Difficul;
        states.FS_Goal = menuState.FS_Goal;
        states.FS_SizeIndexX = menuState.FS_SizeIndexX;
        states.FS_SizeIndexY = menuState.FS_SizeIndexY;
        states.FS_GoalValIndex = menuState.FS_GoalValIndex;
        states.FS_mapUnique = menuState.FS_mapUnique;

        Refresh();

        menuState.FS_skinName = states.FS_skinName;
        menuState.FSMapBonus = states.FSMapBonus;
        menuState.FS_Difficul = states.FS_Difficul;
        menuState.FS_Goal = states.FS_Goal;
        menuState.FS_SizeIndexX = states.FS_SizeIndexX;
        menuState.FS_SizeIndexY = states.FS_SizeIndexY;
        menuState.FS_GoalValIndex = states.FS_GoalValIndex;
        menuState.FS_mapUnique = states.FS_mapUnique;
        return menuState;
    }
    internal MapConfigData Refresh(MapConfigData mapConfigData)
    {
        // The caller's data becomes the working state, and the same field is returned once Refresh
        // has updated it.
        states = mapConfigData;

        Refresh();

        return states;
    }
    void Refresh()
    {
        // Controls are seeded from the stored state only while they are uninitialized; later calls
        // leave them alone and read the user's choices from them.
        if (!DropDown_Difficul.wasInit)
        {
            DropDown_Difficul.SetDropList(new[] { StaticField<TextManager>.get.EASY, StaticField<TextManager>.get.NORMAL, StaticField<TextManager>.get.HARD }, null);
            DropDown_Difficul.SetValueIndex((int)states.FS_Difficul);
        }
        if (!DropDown_SizeX.wasInit)
        {
            DropDown_SizeX.SetValueIndex(states.FS_SizeIndexX);
        }
        if (!DropDown_SizeY.wasInit)
        {
            DropDown_SizeY.SetValueIndex(states.FS_SizeIndexY);
        }
        if (!DropDown_Goal.wasInit)
        {
            DropDown_Goal.SetDropList(Enum.GetValues(typeof(GoalType)).Cast<GoalType>().Distinct().Select(g => StaticField<GoalManager>.get.GoalToString(g)).ToArray(), StaticField<GoalManager>.get.GoalSprites);
            DropDown_Goal.SetVauleByContent(StaticField<GoalManager>.get.GoalToString(states.FS_Goal));
        }
        if (!skinSelection.wasInit)
        {
            skinSelection.Initialize(StaticField<MapDataManager>.get.GetSkinTileImages(), StaticField<MapDataManager>.get.GetSkinTileColors(), StaticField<MapDataManager>.get.GetSkinHideValue(), null);
            skinSelection.SetValue(StaticField<MapDataManager>.get.GetSkinIndex(states.FS_skinName));
        }


        // The stored skin name is replaced by the name of the skin the selector currently shows.
        states.FS_skinName = StaticField<MapDataManager>.get.GetSkin(skinSelection.Value).NameSkin;
        // With no bonus set stored yet, a default built from new MapBonus(true) and passed through
        // CheckBonusKeys is used before the bonus sequence is initialized.
        if (states.FSMapBonus == null)
        {
            states.FSMapBonus = StaticField<MapDataManager>.get.mapGenerator.CheckBonusKeys(new MapBonus(true));
        }
        if (!bonusSequence.wasInit)
        {
            bonusSequence.Initialize(states.FSMapBonus.Value, null);
        }

        // Change detection works only because states still holds the previous difficulty here; it
        // is overwritten further down. Unless WAS_TO_BRICK is set, TO_BRICK becomes 1 for dropdown
        // index 2 (HARD in the list above) and 0 otherwise.
        if (states.FS_Difficul != (Difficult)DropDown_Difficul.dropDown.value)
        {
            if (!StaticField<SessionManager>.get.MenuStates.WAS_TO_BRICK)
            {
                bonusSequence.Values["TO_BRICK"] = DropDown_Difficul.dropDown.value == 2 ? 1 : 0;
                bonusSequence.SelLoopValue("TO_BRICK");
            }
        }
        if (states.FS_Goal != StaticField<GoalManager>.get.StringToGoal(DropDown_Goal.dropDown.value))
        {
            if (!StaticField<SessionManager>.get.MenuStates.WAS_TO_ITEM)
            {
                var g = StaticField<GoalManager>.get.StringToGoal(DropDown_Goal.dropDown.value);
                // Example: switching to Time sets TO_ITEM to 0, while switching to any goal other
                // than Supply, Time or ItemCollect sets it to 2.
                bonusSequence.Values["TO_ITEM"] = g == GoalType.Supply || g == GoalType.Time || g == GoalType.ItemCollect ? 0 : 2;
                bonusSequence.SelLoopValue("TO_ITEM");
            }
        }
        bonusSequence.goalOverride = StaticField<GoalManager>.get.StringToGoal(DropDown_Goal.dropDown.value);
        bonusSequence.RefreshEnable();


        MapBonus bonuses = states.FSMapBonus.Value;
        // Each bonus item is read, changed and stored back under its key, so every key in
        // bonusSequence.Values must already exist in the bonus list.
        foreach (var v in bonusSequence.Values)
        {
            MapBonusItem item = bonuses.list[v.Key];
            item.CurrentValue = v.Value;
            bonuses.list[v.Key] = item;
        }
        states.FSMapBonus = bonuses;


        states.FS_Difficul = (Difficult)DropDown_Difficul.dropDown.value;
        states.FS_SizeIndexX = DropDown_SizeX.dropDown.value;
        states.FS_SizeIndexY = DropDown_SizeY.dropDown.value;
        states.FS_Goal = StaticField<GoalManager>.get.StringToGoal(DropDown_Goal.dropDown.value);


        // On a goal change the value list is rebuilt for the new goal, and an already initialized
        // dropdown keeps its previous unclamped index.
        if (oldGoalVal != DropDown_Goal.dropDown.value)
        {
            oldGoalVal = DropDown_Goal.dropDown.value;
            int unclampdedValue = DropDown_GoalVals.__unclampedIndex;
            DropDown_GoalVals.SetDropList(StaticField<GoalManager>.get.GetGoalValuesString(states.FS_Goal, true).Select(g => g.ToString()).ToArray(), null);
            if (DropDown_GoalVals.wasInit)
                DropDown_GoalVals.SetValueIndex(unclampdedValue);
        }
        if (!DropDown_GoalVals.wasInit)
        {
            DropDown_GoalVals.SetValueIndex(states.FS_GoalValIndex);
        }


        // Row 1 of GetGoalValues holds per-entry flags; an index past the end or on a 0 flag falls
        // back to the count of 1 flags minus one. Example: flags {1,1,1,0} with index 3 give 3 - 1
        // = 2.
        if (StaticField<GoalManager>.get.GetGoalValues(states.FS_Goal)[1].Length <= DropDown_GoalVals.__unclampedIndex || StaticField<GoalManager>.get.GetGoalValues(states.FS_Goal)[1][DropDown_GoalVals.__unclampedIndex] == 0)
        {
            states.FS_GoalValIndex = StaticField<GoalManager>.get.GetGoalValues(states.FS_Goal)[1].Count(c => c == 1) - 1;
            DropDown_GoalVals.SetValueIndex(states.FS_GoalValIndex);
        }
        states.FS_GoalValIndex = DropDown_GoalVals.__unclampedIndex;
    }
}
