/*
 * The level-up window, where experience points become skill points that upgrade the bonus of each
 * shape the player has collected. RefreshEXP loads the saved LEVELSUP_DATA on first use. It also
 * works out the level and the free points, because every upgrade level spent costs one point.
 * RefreshCATEGORY rebuilds one row per collected bonus, with shape previews and upgrade buttons,
 * and a confirmed click raises that level and rebuilds again. PutShapes records newly found
 * shapes. GetShape, ShapeWas and PutShapes need AwakeManual to have filled currentBonuses and
 * RefreshEXP to have loaded the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protection;
using UnityEngine;
using UnityEngine.UI;

internal class LEVELSUP : StaticField<LEVELSUP>, ESCAPECALLER {
    [Serializable]
    internal class LEVELSUP_DATA {
        [SerializeField]
        internal Dictionary<string, Dictionary<int, int>> upgrades = new Dictionary<string, Dictionary<int, int>>();
        [SerializeField]
        internal Dictionary<string, int[]> newShapes = new Dictionary<string, int[]>();
    }

    private LEVELSUP_DATA loadedData;
    private readonly List<LEVELSUP_item> cache = new List<LEVELSUP_item>();

    public WindowsBackwardAnimator animator;
    public LEVELSUP_item lvlitem_prefab;
    public GameObject[] LevelUpWasImage;
    public Text
        LevelText,
        ExpText,
        TargetExpText,
        SkillPointsText,
        CategNameText;

    public RectTransform XPBAR;
    public GameObject AllowNewShapeUPPER;
    public OptimizeScroll scroll;
    public GameObject[] objectDisplayIfHaveMoreSHapes;

    //##

    private bool wasAwake = false;
    private float xpBarrTarget;
    private ISubMenu sub;

    public ShapeTypes shapesTypes;

    /// <summary>
    /// For each UniqueName, the result of Bonuses.UnionThis() sorted ascending; a bonus value's
    /// position here is its index in the saved data.
    /// </summary>
    private Dictionary<string, int[]> currentBonuses = new Dictionary<string, int[]>();
    /// <summary>
    /// partUID, bonI and butI name the button just bought, so the rebuilt row plays its particles;
    /// RefreshCATEGORY clears partUID at the end.
    /// </summary>
    private string partUID;
    private int bonI, butI;
    private intCS haveSkill;
    private ulong bit = 1ul;

    public override void Awake() {
        if(wasAwake) { return; }
        wasAwake = true;
        base.Awake();
    }

    private void AwakeManual() {
        lvlitem_prefab.gameObject.SetActive(false);
        Awake();
        // The bar's width as laid out counts as 100 percent of a level.
        xpBarrTarget = XPBAR.sizeDelta.x;
        gameObject.SetActive(false);

        foreach (ShapeTypesItem i in shapesTypes.list) {
            string s = i.UniqueName;
            // First throws if no item has this name; Add below throws if two items share a
            // UniqueName.
            int ind = Array.IndexOf(shapesTypes.list, shapesTypes.list.First(l => l.UniqueName == s));
            int[] bonuses = shapesTypes.list[ind].Bonuses.UnionThis();
            Array.Sort(bonuses);
            currentBonuses.Add(i.UniqueName, bonuses);
        }
    }

    //##

    public void Open() {
        if (animator.NowOpen) { return; }
        animator.Open();
        gameObject.SetActive(true);

        StaticField<SoundManager>.get.MenuBlast();
        StaticField<MainManager>.get.EventBraker(null, null);

        sub = StaticField<MenuManager>.get.currentMenuState;
        StaticField<MainManager>.get.AddEscaper(StaticField<MenuManager>.get.currentMenuState, this);

        // RefreshEXP runs first because it loads loadedData and computes haveSkill, and
        // RefreshCATEGORY and the click handlers need both.
        RefreshEXP();
        RefreshCATEGORY();
    }

    //##

    //##
    public void BackAction() {
        // Closing is blocked while a rewarded ad is on screen.
        if (animator.NowOpen == false || StaticField<AdsManager>.get.RewardOnScree) { return; }
        // Opening the window counts as seeing the new shapes, so their marks are dropped and
        // saved; the RefreshEXP after it hides AllowNewShapeUPPER.
        loadedData.newShapes.Clear();
        StaticField<SessionManager>.get.SaveLevelUp(loadedData);
        RefreshEXP();
        animator.Close();
        StaticField<SoundManager>.get.MenuBlast();
        StaticField<MainManager>.get.EventBraker(null, null);
        StaticField<MainManager>.get.RemoveEscaper(sub, this);
    }

    //##
    private void RefreshCATEGORY() {
        foreach (LEVELSUP_item i in cache) {
            DestroyImmediate(i.gameObject);
        }
        cache.Clear();

        //CONFIRM AN OBJECTS EXIST
        foreach (KeyValuePair<string, int[]> i in loadedData.newShapes) {
            if (!loadedData.upgrades.ContainsKey(i.Key)) {
                loadedData.upgrades.Add(i.Key, new Dictionary<int, int>());
            }

            //ADD SHAPE DATA IF IT IS NOT PREXISTS IN 'BAG' DATA
            foreach (int j in i.Value) {
                if (!loadedData.upgrades[i.Key].ContainsKey(j)) {
                    loadedData.upgrades[i.Key].Add(j, 0);
                }
            }
        }

        //GET ALL THE ELEMENT COUNT
        int sumItemsCount = shapesTypes.list.Select(s => s.Bonuses.Length).Sum();

        //PRESENT ON THE SCREEN
        int haveSUM = 0;

        // Keyed by position in shapesTypes.list so rows follow that order; First throws if the
        // saved data names a type the list lacks.
        SortedDictionary<int, KeyValuePair<string, Dictionary<int, int>>> sorteddict
            = new SortedDictionary<int, KeyValuePair<string, Dictionary<int, int>>>();
        foreach (KeyValuePair<string, Dictionary<int, int>> i in loadedData.upgrades) {
            string s = i.Key;
            int ind = Array.IndexOf(shapesTypes.list, shapesTypes.list.First(l => l.UniqueName == s));
            sorteddict.Add(ind, new KeyValuePair<string, Dictionary<int, int>>(i.Key, i.Value));
        }

        foreach (KeyValuePair<int, KeyValuePair<string, Dictionary<int, int>>> dd in sorteddict) {
            var s = dd.Value;
            string uniqueName = s.Key;
            int mainI = dd.Key;
            int[] bons = currentBonuses[s.Key];

            LEVELSUP_item[] allocator = new LEVELSUP_item[bons.Length];
            for (int i = 0; i < allocator.Length; i++) {
                // Bonus indices the player has not collected get no row.
                if (!s.Value.ContainsKey(i)) { continue; }//not have it in loadedData

                LEVELSUP_item line = Instantiate(lvlitem_prefab, lvlitem_prefab.transform.parent);
                cache.Add(line);
                // The new row starts as the last child; moving it to childCount-2 keeps the
                // sibling that was last in place as the final child.
                line.transform.SetSiblingIndex(lvlitem_prefab.transform.parent.childCount - 2);
                line.gameObject.SetActive(true);
                line.CostText.text = GetShape(s.Key, bons[i]);
                line.NameText.text = SHAPE_BLAST.ConvertToName(s.Key, allocator[i] != null);

                // Copied so that the lambda below captures this iteration's index.
                int ind = i;
                line.ItIsNewObject.SetActive(loadedData.newShapes.ContainsKey(s.Key) && loadedData.newShapes[s.Key].Any(x => x == ind));
                if (line.ItIsNewObject.activeSelf) {
                    line.ItIsNewObject.GetComponentInChildren<Text>().text = StaticField<TextShop>.get.NEW;
                }

                // Each shape variant in this type whose bonus equals the row's bonus adds one
                // preview string.
                int[] shapeIndexes = ArrayUtility.IndexOfAll(shapesTypes.list[mainI].Bonuses, b => b == bons[ind]);
                haveSUM += shapeIndexes.Length;
                foreach (int j in shapeIndexes) {
                    //COLLECT BONUSES SHOW ON THE SCREEN
                    int dx = shapesTypes.list[mainI].SizeX[j];
                    int dy = shapesTypes.list[mainI].SizeY[j];
                    ulong v = shapesTypes.list[mainI].Values[j];
                    ulong val = shapesTypes.list[mainI].ValuesFillAdd[j];
                    string outPut = string.Empty;

                    for (int n = 0; n < dy; n++) {
                        for (int m = 0; m < dx; m++) {
                            // Cells are packed eight bits per row, so bit m+8n is column m of row
                            // n. For example, with dx=2, dy=2 and bits 0, 1 and 8 set, the output
                            // is "..\n. ".
                            ulong localBit = bit << (m + (n * 8));
                            // A cell counts as filled if either mask sets it.
                            if ((v & localBit) != 0 || (val & localBit) != 0) {
                                outPut += ".";
                            } else {
                                outPut += " ";
                            }
                        }
                        // No newline after the last row; UiGridCreator counts rows as newlines
                        // plus one.
                        if (n != dy - 1) {
                            outPut += '\n';
                        }
                    }
                    ArrayUtility.Add(ref line.stringSeq, outPut);
                }

                line.initialize();
                for (int k = 0; k < line.buttons.Length; k++) {
                    scroll.DragDistanceIntesect(line.buttons[k].GetComponent<OprtimizeButtons>());
                    // Replays the particles only on the button that was just bought.
                    if (!string.IsNullOrEmpty(partUID) && partUID == s.Key && i == bonI && k == butI) {
                        line.buttons[k].playParts.Play(true);
                    }

                    // Button k offers level k+1: 0 gives +10%, 1 gives +20% and 2 gives +50%, the
                    // same steps GetShape applies.
                    line.buttons[k].BonusText.text = "+" + getPercent(k + 1) + "%";
                    // With current level L, button L is the next purchase and buttons below it
                    // show complete; once L reaches the button count, none is active.
                    line.buttons[k].Active_o.SetActive(k == s.Value[i]);// показ активной кнопки
                    line.buttons[k].Complete_o.SetActive((k < s.Value[i]));

                    // Only the next-level button gets a handler; LEVELSUP_item_buttons makes the
                    // others non-interactable because their onButtonClick stays null.
                    if (k == s.Value[i]) {
                        string key = s.Key;
                        int value = ind;//& curent shape index
                        int jInd = k;//button lvl
                        line.buttons[k].onButtonClick += () => {
                            // Without free points a message is shown; otherwise a confirmation
                            // appears with the row's name put in place of "[2]".
                            if ((int)haveSkill <= 0) {
                                StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextManager>.get.UP_noFreeSkills, null);
                            } else {
                                StaticField<WindowsManager>.get.ShowConformWindow(StaticField<TextManager>.get.UP_doYouWantUpgrade.Replace("[2]", line.NameText.text),
                                    null,
                                    () => {
                                        StaticField<SoundManager>.get.ShopUpgrade();
                                        // The level goes up by one and is capped at 3, the highest
                                        // level GetShape knows.
                                        loadedData.upgrades[key][value]++;
                                        if (loadedData.upgrades[key][value] > 3) {
                                            loadedData.upgrades[key][value] = 3;
                                        }
                                        StaticField<SoundManager>.get.MULTY_Sound(0);
                                        partUID = uniqueName;
                                        bonI = value;
                                        butI = jInd;
                                        // Rebuilding picks up the new point count, the new button
                                        // states and the particle target saved just above.
                                        RefreshEXP();
                                        RefreshCATEGORY();
                                        StaticField<Menu_ADVENTURE>.get.UpdateUpper();
                                    });
                            }
                        };
                    }//###
                }//for ### BUTTONS

            }
        }

        foreach (GameObject i in objectDisplayIfHaveMoreSHapes) {
            i.SetActive(sumItemsCount != haveSUM);
        }
        // Cleared so the particles play on only one rebuild.
        partUID = null;
        scroll.Recalc();
    }

    internal void RefreshEXP() {
        // Loaded once and then kept; every later change edits this same object.
        if (loadedData == null) { loadedData = StaticField<SessionManager>.get.LoadLevelUp(); }
        AllowNewShapeUPPER.SetActive(loadedData.newShapes.Count != 0);
        //CALC
        int EXP = StaticField<Menu_ADVENTURE>.get.EXP;

        // Level 1 needs 1000 EXP, and each later level needs 120 more. EXP 2500 gives level 3 with
        // 380 of 1240 on the bar, and the target shows "<3360", the total needed for level 4.
        int level = 1;
        int toTarget = 1000;
        int spentEXP = 0;
        int adder = 120;

        while (true) {
            // The step is added before the break, so spentEXP ends as the total EXP needed for the
            // next level.
            spentEXP += toTarget;
            if ((EXP - toTarget) < 0) { break; }
            EXP -= toTarget;
            toTarget += adder;
            level++;
        }

        ExpText.text = StaticField<Menu_ADVENTURE>.get.EXP.ToString();
        TargetExpText.text = '<' + spentEXP.ToString();
        Vector2 size = XPBAR.sizeDelta;
        size.x = xpBarrTarget * (EXP / (float)toTarget);
        XPBAR.sizeDelta = size;
        LevelText.text = StaticField<TextManager>.get.UP_level + " " + level;//#lang
        // Each upgrade level spent costs one point, so free points are the level minus the sum of
        // all levels, and never fall below 0: level 3 with one upgrade leaves 2.
        int spentSkills = loadedData.upgrades.Count == 0 ? 0 : loadedData.upgrades.SelectMany(u => u.Value).Sum(v => v.Value);
        haveSkill = new intCS(level - spentSkills);
        if ((int)haveSkill < 0) { haveSkill = new intCS(0); }
        foreach (GameObject i in LevelUpWasImage) {
            i.SetActive((int)haveSkill != 0);
        }
        SkillPointsText.text = StaticField<TextManager>.get.UP_skills + " " + haveSkill;//#lang
        CategNameText.text = StaticField<TextManager>.get.UP_catshapes;//#lang
    }

    /// <summary>
    /// Returns 0 when the type or the index has no entry.
    /// </summary>
    private int GetUpgrade(string uniqueName, int ind) {
        if (!loadedData.upgrades.ContainsKey(uniqueName)) { return 0; }
        if (!loadedData.upgrades[uniqueName].ContainsKey(ind)) { return 0; }
        return loadedData.upgrades[uniqueName][ind];
    }

    /// <summary>
    /// Level 0, 1, 2 or 3 adds 0%, 10%, 20% or 50%, rounded up: bonus 15 at level 1 gives
    /// ceil(16.5) = 17. A level outside that range adds nothing.
    /// </summary>
    internal int GetShape(string uniqueName, int bonus) {
        int ind = Array.IndexOf(currentBonuses[uniqueName], bonus);
        float val = 0;
        switch (GetUpgrade(uniqueName, ind)) {
            case 0: val = 0f; break;
            case 1: val = .1f; break;
            case 2: val = .2f; break;
            case 3: val = .5f; break;
        }
        return Mathf.CeilToInt((val * bonus) + bonus);
    }

    private int getPercent(int ind) {
        switch (ind) {
            case 1: return 10;
            case 2: return 20;
            case 3: return 50;
        }
        return 0;
    }

    /// <summary>
    /// True if the bonus is already in upgrades or still waiting as a new shape.
    /// </summary>
    internal bool ShapeWas(string uniqueName, int bonus) {
        int ind = Array.IndexOf(currentBonuses[uniqueName], bonus);
        return loadedData.upgrades.ContainsKey(uniqueName) && loadedData.upgrades[uniqueName].ContainsKey(ind) || (loadedData.newShapes.ContainsKey(uniqueName) && loadedData.newShapes[uniqueName].Contains(ind));
    }

    /// <summary>
    /// Bonus values are turned into currentBonuses indices and added without duplicates, then the
    /// data is saved at once. An unknown UniqueName throws KeyNotFoundException.
    /// </summary>
    public void PutShapes(Dictionary<string, int[]> newSHapes) {
        foreach (var i in newSHapes) {
            if (!loadedData.newShapes.ContainsKey(i.Key)) {
                loadedData.newShapes.Add(i.Key, new int[0]);
            }
            int[] curInd = loadedData.newShapes[i.Key];

            foreach (int j in i.Value) {
                int ind = Array.IndexOf(currentBonuses[i.Key], j);
                if (!curInd.Contains(ind)) {
                    ArrayUtility.Add(ref curInd, ind);
                }
            }
            loadedData.newShapes[i.Key] = curInd;
        }
        StaticField<SessionManager>.get.SaveLevelUp(loadedData);
    }
}
