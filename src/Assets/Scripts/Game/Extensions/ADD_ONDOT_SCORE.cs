/*
 * Puts an X2 or X3 multiplier badge on some newly generated dots when the map's TO_MULTY bonus is
 * nonzero. When a blasted line contains a badge, its value is passed to the UI multiplier along
 * with a sound and a floating "+Xn" animation. LevelCacheCompleted must run first: it subscribes
 * to the game events, sizes the per-type counters and sets the countdown length from the number of
 * cells that can hold dots. OnDotGenerated spends that countdown, limits badges per dot type and
 * groups badges inside a short time window, and a grid lock resets both the countdown and the
 * window.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Protection;

class ADD_ONDOT_SCORE : GameExtension_Abstract
{
    public OnDotItemMAP MultyPrefab;
    public Animator UIBlast_prefab;

    GameDotsBox TargetGame;
    intCS Multy;

    /// <summary>
    /// Holds 0 to N-1 for the N dot types, so IndexOf(CompareID) returns the CompareID itself when
    /// it is a plain type and -1 otherwise.
    /// </summary>
    List<int> AllowTypes = new List<int>();

    /// <summary>
    /// Counts badges handed out per dot type; OnDotGenerated lowers all entries together once every
    /// type has one, which keeps only the differences.
    /// </summary>
    int[] TypeBalanced;
    int ToNextCount;
    float lastTime;
    int CountInOneTime;
    /// <summary>
    /// Pre-drawn results for GetNextBool, always refilled as a complementary pair.
    /// </summary>
    Queue<bool> MextBoolQueue = new Queue<bool>();
    int targetResetValues = -1;
    private void OnDestroy()
    {
        EventsManager.Instance.OtherEvents.OnSessionClose -= OnSessionClose;
    }

    internal override void LevelCacheCompleted(GameAbstract game)
    {
        var param = game.currentSession.map.MapParamsStruct.GetBonus("TO_MULTY");
        if (param == null || param.Value.CurrentValue == 0)
            return;

        TargetGame = (GameDotsBox)game;
        Multy.Set(param.Value.CurrentValue);
        game.EVENTS.GameEvents.OnDotGenerated += OnDotGenerated;
        game.EVENTS.GameEvents.OnLevelCreated += OnLevelCreated;
        game.EVENTS.GameEvents.BlastLine += BlastLine;
        game.EVENTS.GameEvents.OnLockGrid += OnLockGrid;
        // Removing before adding keeps a second level load from subscribing the handler twice.
        EventsManager.Instance.OtherEvents.OnSessionClose -= OnSessionClose;
        EventsManager.Instance.OtherEvents.OnSessionClose += OnSessionClose;

        AllowTypes.Clear();
        for (int i = 0; i < TargetGame.currentDotInfo.Count; i++)
        {
            AllowTypes.Add(i);
        }
        TypeBalanced = new int[AllowTypes.Count];

         targetResetValues = 0;
        for (int y = 0; y < TargetGame.map.CellsHeight; y++)
            for (int x = 0; x < TargetGame.map.CellsWidth; x++)
            {
                if (TargetGame.map.Cells[x, y].AllowDots)
                    targetResetValues++;
            }

        // Maps the dot-cell count to a countdown of 60 to 90: 64 cells or fewer give 60, and 260
        // cells give sqrt(196)/14 = 1, so 90; Lerp clamps anything larger to 90.
        targetResetValues = Mathf.RoundToInt(Mathf.Lerp(60, 90, Mathf.Sqrt(Mathf.Max(0f, targetResetValues - 64)) / 14f));
        // A time far in the past makes lowTime false, so the first badge opens a fresh window.
        lastTime = -999;
        ResetVals();
    }

    void OnSessionClose(object sender, System.EventArgs eventArgs)
    {
        MextBoolQueue.Clear();
    }

    internal void AttachExtension(Dot dot)
    {
        // Throws instead of stacking a second extension on the same dot.
        if (dot.Extension)
            throw new System.Exception("Dot already attached extension");
        var instance = MultyPrefab.gameObject.GamePoolInstantiate(TargetGame, Vector3.zero, default(Quaternion), dot.transform).GetComponent<OnDotItemMAP>();
        // With Multy 1 every badge is X2; otherwise X2 and X3 alternate through GetNextBool.
        if (Multy == 1)
        {
            instance.text.text = 2;
        }
        else
        {
            instance.text.text = GetNextBool() ? 2 : 3;
        }
        // Prefixes "X" to the label's current text and copies the result to each extra text
        // object.
        instance.text.textMesh.text = "X" + instance.text.textMesh.text;
        foreach (var item in instance.text.__AddtextObject)
            item.text = instance.text.textMesh.text;
        instance.transform.localPosition = Vector3.zero;
        // Divides the default scale by the dot's scale so the child badge keeps the same size
        // however the dot is scaled.
        instance.transform.localScale = ADD_ONDOT_ITEMS.DefaultScale.Divider(dot.transform.localScale);
        instance.SetColor(dot.Sr.color);

        dot.Extension = instance;
    }

    /// <summary>
    /// Each refill enqueues a random value and then its opposite, so every two calls return one
    /// true and one false in random order.
    /// </summary>
    internal bool GetNextBool()
    {
        if (MextBoolQueue.Count == 0)
        {
            bool arg = MyRandom.NextBool();
            MextBoolQueue.Enqueue(arg);
            MextBoolQueue.Enqueue(!arg);
        }
        return MextBoolQueue.Dequeue();
    }

    void OnLockGrid(object sender, System.EventArgs eventArgs)
    {
        lastTime = -999;
        ResetVals();
    }

    void OnLevelCreated(object sender, EventTargetGame eventTargetGame)
    {
    }

    void ResetVals()
    {
        ToNextCount = targetResetValues;
    }

    /// <summary>
    /// True within 3 seconds of the last window start when Multy is 3, otherwise within 5 seconds.
    /// </summary>
    bool lowTime { get { return TargetGame.GameTime - lastTime < (Multy == 3 ? 3 : 5); } }

    void OnDotGenerated(object sender, EventDotFall eventDotFall)
    {
        if (eventDotFall.DisableExtension)
            return;
        // Example: counters [2,1,3] stay as they are because one is zero, while [2,1,3] with no
        // zero, such as [3,2,4], drops to [1,0,2].
        while (TypeBalanced.All(t => t != 0))
        {
            for (int i = 0; i < TypeBalanced.Length; i++)
                TypeBalanced[i]--;
        }

        // Inside a window that has no allowance left, the dot is skipped before the countdown is
        // touched.
        if (lowTime && CountInOneTime <= 0)
            return;

        // The countdown shrinks by Multy per dot, so a target of 60 with Multy 3 reaches zero
        // after 20 dots and then stays at or below zero until reset.
        if (ToNextCount > 0)
            ToNextCount -= Multy;
        if (ToNextCount > 0)
            return;

        var index = AllowTypes.IndexOf(eventDotFall.dot.CompareID);
        if (index == -1 || eventDotFall.dot.Extension)
            return;

        // Caps badges per type at 2 when Multy is at least 2, otherwise at 1.
        if (TypeBalanced[index] >= (Multy >= 2 ? 2 : 1))
            return;

        TypeBalanced[index]++;

        // Inside the window each further badge spends one unit of allowance; outside it a new
        // window opens with Multy - 1 extra badges allowed, and the countdown restarts.
        if (lowTime)
            CountInOneTime--;
        else
        {
            CountInOneTime = Multy - 1;
            lastTime = TargetGame.GameTime;
            ResetVals();
        }
        AttachExtension(eventDotFall.dot);
    }

    /// <summary>
    /// Handles only dots that carry a Multy-type extension and are not flagged wasTempGet. The
    /// sound index is value - 2, giving 0 for X2 and 1 for X3.
    /// </summary>
    void BlastLine(object sender, EventBlastGame eventBlastGame)
    {
        for (int i = 0; i < eventBlastGame.connectList.Count; i++)
        {
            if (eventBlastGame.connectList[i].Key.Extension)
            {
                if (!(eventBlastGame.connectList[i].Key.wasTempGet))
                {
                    if (eventBlastGame.connectList[i].Key.Extension.TYPE == OnDotExtensionType.Multy)
                    {
                        var comp = (eventBlastGame.connectList[i].Key.Extension as OnDotItemMAP);
                        TargetGame.uimanager.SetAdditionalMulty(comp.text.text);
                        SoundManager.instance.MULTY_Sound(comp.text.text - 2);
                        Animator UIBlast = UIBlast_prefab.gameObject.CanvasInstantiate(TargetGame).GetComponent<Animator>();

                        UIBlast.transform.position = TargetGame.uimanager.WorldToUI(eventBlastGame.connectList[i].Key.transform.position);
                        UIBlast.Play("ANIM1", 0, 0);
                        // Writes into the first four children, so the popup prefab needs at least
                        // four Text children.
                        for (int x = 0; x < 4; x++)
                        {
                            Text t = UIBlast.transform.GetChild(x).GetComponent<Text>();
                            t.text = "+" + comp.text.textMesh.text;
                            t.color = comp.text.textMesh.color;
                        }
                    }
                }
            }
        }
    }
}
