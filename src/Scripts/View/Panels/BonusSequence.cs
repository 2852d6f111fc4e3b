/*
 * Drives a row of bonus buttons keyed by button name, where each button holds a level from zero up
 * to the generator's MaxValue for that key. Initialize loads the levels from a MapBonus. OnClicked
 * advances a level cyclically, records TO_ITEM and TO_BRICK use in the session menu states, plays
 * a matching video if VideoWas reports false, and passes the whole dictionary to OnClickedAction.
 * The static GetValues overloads build a filtered copy in which BLAST_SHAPE is zeroed when
 * ShapeAllow rejects the map, and SelLoopValue draws each button from that copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class BonusSequence : MonoBehaviour
{
    public ButtonOverride[] buttons;
    internal Action<Dictionary<string, int>> OnClickedAction;
    internal Dictionary<string, int> Values = new Dictionary<string, int>();
    private bool wasAwake;
    internal bool wasInit;
    private Map TargetMap;

    internal GoalType? goalOverride;

    public static Dictionary<string, int> GetValues(MapBonus fsMapBonus, GoalType? goalOverride) { return GetValues(fsMapBonus, goalOverride, null); }

    public static Dictionary<string, int> GetValues(MapBonus fsMapBonus, GoalType? goalOverride, Map map)
    {
        // Flattens the bonus list to key and CurrentValue before filtering. ToDictionary throws if
        // the list holds a duplicate key.
        var Values = fsMapBonus.list.ToDictionary(v => v.Key, v => v.Value.CurrentValue);
        return GetValues(Values, goalOverride, map);
    }

    internal static Dictionary<string, int> GetValues(Dictionary<string, int> Values, GoalType? goalOverride,
        Map map)
    {
        // The result is a new dictionary, so zeroing a bonus never alters the caller's Values.
        // With a null map ShapeAllow passes, and RageAllow returns true for any input, so nothing
        // is zeroed.
        var ret = new Dictionary<string, int>(); // dont ref changed 

        foreach (var bonus in Values)
        {
            ret.Add(bonus.Key, bonus.Value);
            if (bonus.Key == "BLAST_SHAPE" && !ShapeAllow(map)) ret[bonus.Key] = 0;
            if (bonus.Key == "RAGE" && !RageAllow(goalOverride, map)) ret[bonus.Key] = 0;
        }

        return ret;
    }

    #region Awake

    internal void Awake()
    {
        // Handlers are wired here only once MainManager.wasInit is set; otherwise AwakeManual has
        // to be called later. wasAwake stops a second call from attaching the handlers twice.
        if (MainManager.wasInit) AwakeManual();
    }

    internal void AwakeManual()
    {
        if (wasAwake) return;
        wasAwake = true;
        for (var i = 0; i < buttons.Length; i++)
        {
            var ind = i;
            if (buttons[i].DisableButtons) continue;
            buttons[i].onClick += () => { OnClicked(ind); };
        }
    }

    internal static bool ShapeAllow(Map map)
    {
        // Shapes are allowed only when the difficulty's MoveDirectionsTarget includes the Line
        // flag. A null map allows them.
        return map != null ? (map.MapParamsStruct.CurrentDifficult.MoveDirectionsTarget & MoveDirections.Line) != 0 : true;
    }

    internal static bool RageAllow(GoalType? goalOverride, Map map)
    {
        return true;
    }

    private static GoalType GetGoal(GoalType? goalOverride, Map map)
    {
        // An explicit override wins. Without one, the map's first goal is used, or Score when
        // there is no map.
        return goalOverride != null ? goalOverride.Value : map == null ? GoalType.Score : map.MapParamsStruct.goal[0];
    }

    #endregion

    internal void Initialize(MapBonus bonus, Map map)
    {
        TargetMap = map;
        wasInit = true;
        // Keys are normalised by the generator before Values is rebuilt. Each key then needs a
        // button of the same name, because SelLoopValue finds it with First, which throws when
        // nothing matches.
        bonus = MapDataManager.instance.mapGenerator.CheckBonusKeys(bonus);
        Values.Clear();

        foreach (var bonusItem in bonus.list)
        {
            Values.Add(bonusItem.Key, bonusItem.Value.CurrentValue);
            SelLoopValue(bonusItem.Key);
        }
    }

    private void OnDisable()
    {
        wasInit = false;
    }

    private void OnClicked(int i)
    {
        // Levels cycle from 0 to MaxValue; with MaxValue 3 the sequence is 0, 1, 2, 3, 0. A button
        // name missing from Values makes the indexer throw.
        Values[buttons[i].name] = (Values[buttons[i].name] + 1) %
                                  (MapDataManager.instance.mapGenerator._BONUS_MAX[buttons[i].name].MaxValue + 1);
        if (buttons[i].name == "TO_ITEM" || buttons[i].name == "TO_BRICK")
        {
            // The menu states are read, changed and written back as a whole. The assignment after
            // the change is what stores the flag.
            var menuStates = SessionManager.instance.MenuStates;
            if (buttons[i].name == "TO_ITEM") menuStates.WAS_TO_ITEM = true;
            if (buttons[i].name == "TO_BRICK") menuStates.WAS_TO_BRICK = true;
            SessionManager.instance.MenuStates = menuStates;
        }

        // The button is redrawn before the video check and the callback, so it already shows the
        // new level.
        SelLoopValue(buttons[i].name);

        // VIDEO
        switch (buttons[i].name)
        {
            case "TO_BRICK":
                if (!Video.instance.VideoWas("BLOCK"))
                    Video.instance.PlayVideo(MenuManager.instance.currentMenuState, "BLOCK");
                break;
            case "TO_MULTY":
                if (!Video.instance.VideoWas("X2")) Video.instance.PlayVideo(MenuManager.instance.currentMenuState, "X2");
                break;
            case "BLAST_SHAPE":
                if (!Video.instance.VideoWas("SHAPES"))
                    Video.instance.PlayVideo(MenuManager.instance.currentMenuState, "SHAPES");
                break;
            case "TO_ITEM":
                if (!Video.instance.VideoWas("KITS")) Video.instance.PlayVideo(MenuManager.instance.currentMenuState, "KITS");
                break;
            case "RAGE":
                if (!Video.instance.VideoWas("RAGE")) Video.instance.PlayVideo(MenuManager.instance.currentMenuState, "RAGE");
                break;
        }

        // Listeners receive the live Values rather than the filtered copy, so a BLAST_SHAPE level
        // arrives unchanged even when the map disallows shapes.
        if (OnClickedAction != null) OnClickedAction(Values);
    }

    internal void SelLoopValue(string key)
    {
        var mapBonus = GetValues(Values, goalOverride, TargetMap);
        var buttonOverride = buttons.First(b => b.name == key);

        // param[0] is shown at level zero and param[1] otherwise. param[2]'s fill is the level
        // divided by MaxValue, so 2 of 4 gives 0.5.
        buttonOverride.param[0].SetActive(mapBonus[key] == 0);
        buttonOverride.param[1].SetActive(!(mapBonus[key] == 0));
        buttonOverride.param[2].GetComponent<UnityEngine.UI.Image>().fillAmount = (float) mapBonus[key] /
                                                                                  MapDataManager.instance.mapGenerator
                                                                                      ._BONUS_MAX[key].MaxValue;

        // A disallowed BLAST_SHAPE button is hidden entirely. Every redraw also makes the button
        // interactable again.
        if (buttonOverride.name == "BLAST_SHAPE") buttonOverride.gameObject.SetActive(ShapeAllow(TargetMap));
        if (buttonOverride.name == "RAGE") buttonOverride.gameObject.SetActive(RageAllow(goalOverride, TargetMap));
        buttonOverride.interactable = true;
    }

    internal void RefreshEnable()
    {
        // Every button name must be present in Values, or the lookup in SelLoopValue throws.
        foreach (var buttonOverride in buttons)
            SelLoopValue(buttonOverride.name);
    }
}
