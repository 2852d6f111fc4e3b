/*
 * Shows the details of one chosen map and lets the player pick its goal value. Fill stores the map
 * and fills the name, screenshot, goal, size, health dots, line directions, destruction stats, dot
 * diagram and a read-only bonus sequence, then calls RefreshScore for the best and second results.
 * UpdateGoalValues rebuilds the goal value dropdown and, when the dropdown is interactable, picks
 * an enabled value and writes it into the map. DropDownCall, hooked up in Awake, runs when the
 * user changes that dropdown. All of these share mapLink, so the dropdown does nothing until Fill
 * has run.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static MapData;
class MapFiller : MonoBehaviour
{
    public BonusSequence bonusSequence;
    public DiagramSequence DotsDiagram;
    public Image ScreenShot;
    public Image GoalImage;
    public Text GoalText, SizeText, PlayerNameText,
        BestCatergoryName, SecondCatergoryName, BestValue, SecondValue, GoalValue,
        RotateCount, DestroyCount, DestroyTime, MapNameText;
    public DropDownOverride DropDownGoalValue;
    public ButtonOverride EditButton;
    public LineDirSelector LineDirections;
    public HealthDots health;

    /// <summary>
    /// Goal type seen by the last interactive UpdateGoalValues; null after Fill switches maps, so
    /// no earlier dropdown position carries over.
    /// </summary>
    GoalType? lastgoalType;
    Map mapLink;
    void Awake()
    {
        if (DropDownGoalValue)
            DropDownGoalValue.dropDown.onValueChanged.AddListener(DropDownCall);
    }
    void DropDownCall(int arg0)
    {
        if (mapLink == null)
            return;
        // The chosen value is remembered for this map before the rebuild, and UpdateGoalValues
        // reads it back through lastGoalSelect because no value is passed.
        StaticField<MapDataManager>.get.lastGoalSelect(mapLink, StaticField<GoalManager>.get.GetGoalValue(mapLink.MapParamsStruct.goal[0], arg0));
        UpdateGoalValues(mapLink.MapParamsStruct.goal[0]);
        RefreshScore();
    }
    internal void UpdateGoalValues(GoalType goalType, int? newVal = null)
    {
        if (DropDownGoalValue == null || mapLink == null)
            return;

        DropDownGoalValue.SetDropList(StaticField<GoalManager>.get.GetGoalValuesString(goalType, true).Select(g => g.ToString()).ToArray(), null);

        int[] crops = StaticField<GoalManager>.get.GetGoalValuesCrop(goalType);

        DropDownGoalValue.gameObject.SetActive(true);
        // A non-interactable dropdown only displays the map's stored goal value and never changes
        // the map.
        if (!DropDownGoalValue.interactable)
            DropDownGoalValue.SetValueIndexOf(crops, mapLink.MapParamsStruct.goalValue[0]);
        else
        {
            if (newVal == null)
                newVal = StaticField<MapDataManager>.get.lastGoalSelect(mapLink);

            // When the goal type differs from the last call, the value at the current dropdown
            // index in the new goal's table replaces newVal, keeping the same position across
            // goals.
            int i = lastgoalType == null ? -1 : DropDownGoalValue.__unclampedIndex;
            if (lastgoalType != null && (lastgoalType.Value != goalType || lastgoalType == null))
                newVal = StaticField<GoalManager>.get.GetGoalValue(goalType, i);

            lastgoalType = goalType;

            // With no remembered value, the second entry of the goal's value row is used.
            // Array.IndexOf returns -1 for a value not in the row, and the clamp turns that into
            // 0.
            int val = newVal == null ? StaticField<GoalManager>.get.GetGoalValues(goalType)[0][1] : newVal.Value;

            val = Array.IndexOf(StaticField<GoalManager>.get.GetGoalValues(goalType)[0], val);
            val = MathFix.Clamp(val, 0, StaticField<GoalManager>.get.GetGoalValues(goalType)[0].Length - 1);
            // A 0 flag in row 1 marks a disabled entry, which is replaced by the last enabled
            // index; flags {1,1,0,0} give 2 - 1 = 1.
            bool valsValid = StaticField<GoalManager>.get.GetGoalValues(goalType)[1][val] == 0;
            if (valsValid)
            {
                val = StaticField<GoalManager>.get.GetGoalValues(goalType)[1].Count(c => c == 1) - 1;
            }
            // The index is turned back into an actual goal value, which SetValueIndexOf then
            // locates in crops.
            val = StaticField<GoalManager>.get.GetGoalValues(goalType)[0][val];

            DropDownGoalValue.SetValueIndexOf(crops, val);

            // The map's goal value follows the index the dropdown ended on, and the struct is
            // assigned back to the map.
            MapParamsStruct mapPs = mapLink.MapParamsStruct;
            mapPs.goalValue[0] = StaticField<GoalManager>.get.GetGoalValue(goalType, DropDownGoalValue.Index);
            mapLink.MapParamsStruct = mapPs;
        }
    }

    private void RefreshScore()
    {
        MapWinSegment mws;
        MapWinStruct mwd = mapLink.MapWinData;
        // Best and second results are looked up for the map's current goal and goal value; the
        // Dint helpers from GoalManager format them through their string conversion.
        mws = mwd.GetWinSegment(mapLink.MapParamsStruct.goal[0], mapLink.MapParamsStruct.goalValue[0]);

        Dint try_1v = StaticField<GoalManager>.get.REC_1V(null, mapLink.MapParamsStruct.goal[0]);
        Dint try_2v = StaticField<GoalManager>.get.REC_2V(null, mapLink.MapParamsStruct.goal[0]);

        try_1v.value = (int)mws.BestValue;
        try_2v.value = (int)mws.SecondValue;

        if (BestCatergoryName)
            BestCatergoryName.text = StaticField<GoalManager>.get.BEST_ValueName(mapLink.MapParamsStruct.goal[0]) + " :";
        if (SecondCatergoryName)
            SecondCatergoryName.text = try_2v.ValueName + " :";
        if (PlayerNameText)
            PlayerNameText.text = string.IsNullOrEmpty(mws.PlayerName) ? "-" : mws.PlayerName;
        if (BestValue)
            BestValue.text = (string)try_1v;
        if (SecondValue)
            SecondValue.text = (string)try_2v;
    }
    internal void Fill(Map m)
    {
        // A different map clears lastgoalType, so the next UpdateGoalValues does not reuse the
        // previous map's dropdown position.
        if (mapLink != m)
        {
            lastgoalType = null;
        }
        mapLink = m;

        if (EditButton)
            EditButton.interactable = !m.StaticMap && (string.IsNullOrEmpty(m.Lock) || !m.Lock.Equals("LOCK FOREVER"));

        if (MapNameText)
            MapNameText.text = m.DysplayName;

        if (ScreenShot)
            ScreenShot.sprite = m.ScreenShotSprite;
        if (GoalText)
            GoalText.text = StaticField<GoalManager>.get.GoalToString(m.MapParamsStruct.goal[0]);


        GoalImage.sprite = StaticField<GoalManager>.get.GoalSprites[(int)m.MapParamsStruct.goal[0]];


        if (GoalValue)
            GoalValue.text = StaticField<GoalManager>.get.GetGoalValueStringByValue(m.MapParamsStruct.goal[0], m.MapParamsStruct.goalValue[0], false);


        if (SizeText)
            SizeText.text = m.CellsWidth + "x" + m.CellsHeight;


        // Dot i is shown when health exceeds i, so a health of 3 lights dots 0, 1 and 2.
        for (int i = 0; i < health.dots.Length; i++)
        {
            health.dots[i].SetActive((int)m.MapParamsStruct.CurrentDifficult.Health > i);
        }
        RefreshScore();


        LineDirections.SetValue(m.MapParamsStruct.CurrentDifficult.MoveDirectionsTarget);
        LineDirections.interactable = false;
        LineDirections.SetLineLength((int)m.MapParamsStruct.CurrentDifficult.MinLenghtLine);

        DifficultStruct dcrt = m.MapParamsStruct.CurrentDifficult;

        if (RotateCount)
            RotateCount.text = dcrt.RotateCount_GET == -1 ? StaticField<TextManager>.get.infinity : "●" + dcrt.RotateCount_GET;
        if (DestroyCount)
            DestroyCount.text = dcrt.DestroCount_GET == -1 ? StaticField<TextManager>.get.infinity : "●" + dcrt.DestroCount_GET;
        if (DestroyTime)
        {
            // This reads the DestroyCount text set just above, so unlimited destruction shows "-"
            // for the spawn time.
            if (DestroyCount.text == StaticField<TextManager>.get.infinity)
            {
                DestroyTime.text = "-";
            }
            else
            {
                DestroyTime.text = dcrt.DestrouSpawnTime_GET == -1 ? StaticField<TextManager>.get.infinity : "≈" + dcrt.DestrouSpawnTime_GET;
            }
        }

        if (DotsDiagram)
            DotsDiagram.SetValues(dcrt.DotChance, dcrt.DotInfoList.Select(dot => dot.GetGuiColor()).ToArray());

        // The bonus buttons are disabled after initialization, so bonuses are display-only here.
        bonusSequence.Initialize(mapLink.MapParamsStruct.mapBonus, mapLink);

        foreach (var b in bonusSequence.buttons)
        {
            b.interactable = false;
        }
    }
}
