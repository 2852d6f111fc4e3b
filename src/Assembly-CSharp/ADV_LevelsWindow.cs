/*
 * Shows the levels of one map pole, chosen by name, in one of several sub-panels: a scrollable
 * list of level buttons, a plain locked panel, or a requirement panel for stars, an item or a
 * payment. Open picks the panel from whether the name contains "NEED" or "LOCK". For normal poles
 * it rebuilds the level buttons from a hidden template, then RefreshItems decides which buttons
 * are playable and SelecItem fills the goal and difficulty texts and scrolls to the choice. Touch
 * drags and selections only set targetAnchor; Update eases the content towards it and scrubs the
 * open/close animation from openTime, with BlockButton's active state serving as the closed flag.
 * StartGame builds a one-player session for the selected level and subscribes to session-close and
 * menu-open events to total play time and show a banner afterwards.
 */
using Assets.Adventure.Sripts;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// Registered as an escaper with MainManager in Open and removed again in BackAction.
/// </summary>
class ADV_LevelsWindow : MonoBehaviour, ESCAPECALLER
{
    public AnimatorOverride animator;
    public ADV_LevelPrefab lvlprefab;
    public ADV_LevelsWindow_Sub[] subs;
    public Text RotateCount;
    public Text DestrCount;
    public Text DestrTime;
    public Text GoalText;
    public Text goalName;
    public Text goalValue;
    public LineDirSelector lineSelector;
    /// <summary>
    /// Open deactivates BlockButton and BackAction reactivates it, so its inactive state means
    /// open; Update uses this to drive openTime towards 1 or 0.
    /// </summary>
    internal bool NowOpen { get { return !BlockButton.gameObject.activeSelf; } }
    internal string currentPoleGet { get { return currentPole == null ? string.Empty : currentPole.PoleName; } }
    /// <summary>
    /// True when the selected index is the last map of the pole.
    /// </summary>
    internal bool lastSelect { get { return currentPole != null && currentLvl == currentPole.Maps.Count - 1; } }
    /// <summary>
    /// True only when buttons have been built and every one is interactable; an empty array counts
    /// as all unlocked.
    /// </summary>
    internal bool unlockAll { get { return lvls != null && lvls.All(l => l.button.interactable); } }
    /// <summary>
    /// Animation progress from 0 (closed) to 1 (open); Update moves it by 2 per second, so a full
    /// open or close takes half a second.
    /// </summary>
    internal float openTime;
    public OnDownHandler LevelDrag;
    public RectTransform ContentRect;
    public GameObject BlockButton;
    private ADV_LevelPrefab[] lvls;
    private PoleData currentPole;
    private ADV_LevelsWindow_Sub currentWin;
    private Action useItem;
    /// <summary>
    /// Raised on each new drag; a running drag action compares its captured copy and stops once a
    /// newer drag has started.
    /// </summary>
    private ulong dragindex = 0;
    /// <summary>
    /// Desired scroll position: Update eases ContentRect towards it, and ClampTargetAnchor keeps y
    /// within the scrollable range.
    /// </summary>
    private Vector2 targetAnchor;
    /// <summary>
    /// Requirement completed while this window was open; BackAction uses it to play door animations
    /// and refresh the menus.
    /// </summary>
    MapItem needRefresh;
    /// <summary>
    /// -1 means no level selected, and StartGame refuses to start in that state.
    /// </summary>
    private int currentLvl = -1;

    /// <summary>
    /// Removes AnimBeh so only Update drives the animator, hides the template button that Open
    /// clones, starts in the closed state and routes presses on the drag area to Drag.
    /// </summary>
    void AwakeManual()
    {
        AnimBeh animBeh = animator.GetComponent<AnimBeh>();
        if (animBeh)
            Destroy(animBeh);
        lvlprefab.gameObject.SetActive(false);
        BlockButton.gameObject.SetActive(true);
        LevelDrag.OnDown += Drag;
    }
    /// <summary>
    /// Last openTime sent to the animator; -1 until the first play, so the animator is not switched
    /// off before it has played once.
    /// </summary>
    private float cacheFade = -1f;

    /// <summary>
    /// Hides every sub-panel and shows the one for the requirement type (2 stars, 3 item, 4
    /// payment). Images 2/3 switch between the unmet and met look of the requirement. Texts use [0]
    /// for the icon, [1] for the count and [2] for the name. The item and payment branches store in
    /// useItem the action that the panel's button runs through UseItem.
    /// </summary>
    void RefreshNeed(string plename, MapNeed need)
    {
        foreach (var obj in subs)
            obj.gameObject.SetActive(false);

        if (need.type == NeedType.Star)
        {
            // The lock sound plays only while the star requirement is still unmet.
            if (!Menu_ADVENTURE.Instance.GetComple(need.name))
                SoundManager.Instance.NEED_lock();
            currentWin = subs[2];
            currentWin.images[2].gameObject.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[3].gameObject.SetActive(Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.gameObject.SetActive(true);
            currentWin.PoleName_text.text = TextManager.Instance.ADV_LLOCK;
            currentWin.ButtonOb.SetActive(false);

            currentWin.Question_text.Initialize(new TextPic.IconName
            { name = "[0]", sprite = ShopWindow.Instance.StarSprite });
            // The wording depends on whether the pole itself is marked complete; [1] becomes the
            // required count, e.g. 30.
            currentWin.Question_text.text = (Menu_ADVENTURE.Instance.GetComple(plename) ? TextManager.Instance.NEED_AT_MORE : TextManager.Instance.NEED_AT_LEAST).
                Replace("[1]", need.itemCount.ToString()).
                Replace("[2]", TextManager.Instance.ICON_STARS);

        }
        else if (need.type == NeedType.Item)
        {
            // Unlike the star panel, this panel shows its action button while the requirement is
            // unmet.
            currentWin = subs[3];
            currentWin.images[0].gameObject.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[1].gameObject.SetActive(Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[2].gameObject.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[3].gameObject.SetActive(Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.gameObject.SetActive(true);
            currentWin.PoleName_text.text = TextManager.Instance.ADV_LLOCK;
            currentWin.ButtonOb.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            var item = Menu_ADVENTURE.Instance.GetItem(need.ItemNameID);

            currentWin.Question_text.Initialize(new TextPic.IconName { name = "[0]", sprite = item.showSprite });
            // An item requirement has no count, so [1] is blanked.
            currentWin.Question_text.text = (Menu_ADVENTURE.Instance.GetComple(plename) ? TextManager.Instance.NEED_YOU_USED : TextManager.Instance.NEED_REQUIRED).
                Replace("[1]", string.Empty).
                Replace("[2]", item.GetName);

            // The label under images[2] says either "use" or "have none", depending on whether the
            // player may use the item now.
            TextPic item_2 = currentWin.images[2].transform.GetChild(0).GetComponent<TextPic>();
            item_2.Initialize(new TextPic.IconName { name = "[0]", sprite = item.showSprite });
            item_2.text = (Menu_ADVENTURE.Instance.ItemAllow(item.ItemID) ? TextManager.Instance.NEED_USE : TextManager.Instance.NEED_HAVE_NO).
                Replace("[1]", string.Empty).
                Replace("[2]", item.GetName);

            // Completion is checked again when the button is pressed, because state may have
            // changed since the panel was drawn. Without the item, only a message is shown.
            // Otherwise a confirm dialog appears, and on confirmation the requirement is marked
            // done, remembered for BackAction and redrawn.
            useItem = () =>
            {
                if (Menu_ADVENTURE.Instance.GetComple(need.name))
                    return;
                if (!Menu_ADVENTURE.Instance.ItemAllow(item.ItemID))
                {
                    WindowsManager.Instance.ShowMessageWindow(TextManager.Instance.NEED_HAVE_NO.
                        Replace("[1]", string.Empty).
                        Replace("[2]", item.GetName), new string[1] { "0" }, new Sprite[] { item.showSprite }, null);
                    SoundManager.Instance.NEED_lock();
                }
                else if (!Menu_ADVENTURE.Instance.GetComple(need.name))
                {
                    WindowsManager.Instance.ShowConformWindow(TextManager.Instance.NEED_HAVE_USE.
                        Replace("[1]", string.Empty).
                        Replace("[2]", item.GetName), new string[1] { "0" }, new Sprite[] { item.showSprite }, null, () =>
                    {
                        needRefresh = need;
                        Menu_ADVENTURE.Instance.SetNeedComp(need.name);
                        SoundManager.Instance.NEED_unlock();
                        RefreshNeed(plename, need);
                    });
                }
            };
        }
        else if (need.type == NeedType.Pay)
        {
            currentWin = subs[4];
            currentWin.images[0].gameObject.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[1].gameObject.SetActive(Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[2].gameObject.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.images[3].gameObject.SetActive(Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.gameObject.SetActive(true);
            currentWin.PoleName_text.text = TextManager.Instance.ADV_LLOCK;
            currentWin.ButtonOb.SetActive(!Menu_ADVENTURE.Instance.GetComple(need.name));
            currentWin.Question_text.Initialize(new TextPic.IconName { name = "[0]", sprite = ShopWindow.Instance.MoneySprite });
            currentWin.Question_text.text = (Menu_ADVENTURE.Instance.GetComple(plename) ? TextManager.Instance.NEED_YOU_USED : TextManager.Instance.NEED_REQUIRED).
                Replace("[1]", need.itemCount.ToString()).
                Replace("[2]", TextShop.Instance.MONEY);

            TextPic item_2 = currentWin.images[2].transform.GetChild(0).GetComponent<TextPic>();
            item_2.Initialize(new TextPic.IconName { name = "[0]", sprite = ShopWindow.Instance.MoneySprite });
            item_2.text = TextManager.Instance.NEED_USE.
                Replace("[1]", need.itemCount.ToString()).
                Replace("[2]", TextShop.Instance.MONEY);
            // The payment goes through ShopWindow.upgrade with the required amount; the callback
            // passed to it marks the requirement done and redraws the panel, as in the item
            // branch.
            useItem = () =>
            {
                if (Menu_ADVENTURE.Instance.GetComple(need.name))
                    return;
                ShopWindow.Instance.upgrade(need.itemCount, () =>
                {
                    needRefresh = need;
                    Menu_ADVENTURE.Instance.SetNeedComp(need.name);
                    SoundManager.Instance.NEED_unlock();
                    RefreshNeed(plename, need);
                });
            };
        }
        // Requirement panels have no level list; the last map is selected, and RefreshItems then
        // only switches images 0/1 for LOCK/NEED poles.
        currentLvl = currentPole.Maps.Count - 1;
        RefreshItems();
    }
    /// <summary>
    /// Does nothing unless RefreshNeed stored an action; Open clears the action, so only item and
    /// payment panels respond.
    /// </summary>
    public void UseItem()
    {
        if (useItem != null)
        {
            MainManager.Instance.EventBraker(null, null);
            useItem();
        }
    }
    /// <summary>
    /// Ignored while already open. A name containing "NEED" is checked before "LOCK", so a name
    /// holding both is treated as a requirement.
    /// </summary>
    internal void Open (string plename)
    {
        if (!BlockButton.gameObject.activeSelf)
            return;

        useItem = null;
        needRefresh = null;
        gameObject.SetActive(true);
        MainManager.Instance.EventBraker(null, null);
        BlockButton.gameObject.SetActive(false);
        currentPole = Menu_ADVENTURE.Instance.Maps.GetPole(plename);
        SoundManager.Instance.MenuMover();
        MainManager.Instance.EventBraker(null, null);
        MainManager.Instance.AddEscaper(Menu_ADVENTURE.Instance, this);
        foreach (var obj in subs)
            obj.gameObject.SetActive(false);
        if (plename.Contains("NEED"))
        {
            // Star-type requirements complete themselves on opening once the total stars or EXP
            // reach itemCount. For example, itemCount 30 with sumStars 30 completes, because the
            // test is >=. Item and payment requirements wait for UseItem, and an unknown itemType
            // throws.
            var need = Menu_ADVENTURE.Instance.GetNeed(currentPole.PoleName);
            if (!Menu_ADVENTURE.Instance.GetComple(need.name))
            {
                var completeAble = false;
                switch (need.type)
                {
                    case NeedType.Star:
                        switch (need.itemType)
                        {
                            case NeedItem.Star:
                                if (Menu_ADVENTURE.Instance.sumStars >= need.itemCount)
                                    completeAble = true;
                                break;
                            case NeedItem.Exp:
                                if (Menu_ADVENTURE.Instance.EXP >= need.itemCount)
                                    completeAble = true;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                }
                if (completeAble)
                {
                    needRefresh = need;
                    Menu_ADVENTURE.Instance.SetNeedComp(need.name);
                    SoundManager.Instance.NEED_unlock();
                }
            }
            RefreshNeed(plename, need);
        }
        else if (plename.Contains("LOCK"))
        {
            // A locked pole gets subs[1], which shows only the locked title.
            currentWin = subs[1];

            currentWin.gameObject.SetActive(true);
            currentWin.PoleName_text.text = TextManager.Instance.ADV_LLOCK;
            currentLvl = currentPole.Maps.Count - 1;
            RefreshItems();
        }
        else
        {
            currentWin = subs[0];

            currentWin.gameObject.SetActive(true);
            // Buttons are rebuilt on every open; DestroyImmediate removes the old clones at once,
            // before the new ones are laid out.
            if (lvls != null)
                foreach (var obj in lvls)
                    DestroyImmediate(obj.gameObject);
            lvls = new ADV_LevelPrefab[Menu_ADVENTURE.Instance.Maps.GetPole(plename).Maps.Count];
            for (int i = 0; i < lvls.Length; i++)
            {
                // A per-iteration copy, because a lambda capturing the loop variable i would see
                // its final value, lvls.Length.
                var index = i;
                lvls[i] = Instantiate<ADV_LevelPrefab>(lvlprefab, lvlprefab.transform.parent);
                lvls[i].gameObject.SetActive(true);
                lvls[i].button.methods.AddListener(() => SelecItem(index));

                var item = lvls[i];
                // Each press raises this counter; the per-frame watcher stops when the touch ends
                // or a newer press on this button starts.
                int touchID = 0;
                lvls[i].button.onDownHandler.OnDown += (sender, args) =>
                {
                    int oldTouch = ++touchID;
                    var touch = MainManager.Instance.GetMyTouch(args.eventData.pointerId);
                    Vector2 localPos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(LevelDrag.thisRect, touch.position,
                        CameraManager.Instance.UICamera, out localPos);
                    Vector2 startPos = localPos;
                    MainManager.Instance.AddPredAction(null, ActionType.INPUT_EVENT,
                        () => touch.phase == TouchPhase.Ended || oldTouch != touchID, () =>
                        {
                            RectTransformUtility.ScreenPointToLocalPointInRectangle(LevelDrag.thisRect, touch.position,
                                CameraManager.Instance.UICamera, out localPos);
                            // Moving more than 20 local units from the press point turns the press
                            // into a scroll. Bumping both counters ends this watcher, and Drag
                            // takes over the same pointer.
                            if (MathFix.DistanceTo32_FIX(localPos, startPos) > 20f)
                            {
                                touchID++;
                                item.button.touchID++;
                                Drag(null, OnDownHandlerArgs.GetArgs(args.eventData));
                            }
                        }, null, () => { }, CheckType.Before);
                };
            }
            if (!Menu_ADVENTURE.Instance.gameObject.activeSelf)
            {
                Menu_ADVENTURE.Instance.gameObject.SetActive(true);
                Menu_ADVENTURE.Instance.gameObject.SetActive(false);
            }
            // Runs one easing and animation step at once. RefreshItems then selects a level, which
            // sets targetAnchor, and the direct assignment makes the list jump to it without
            // easing.
            Update();
            RefreshItems();
            ContentRect.anchoredPosition = targetAnchor;
        }
    }
    /// <summary>
    /// LOCK/NEED poles get the locked title. Other names lose a trailing numeric suffix, whose
    /// length comes from LastCount with IsNumeric. The base name maps to a localized title, and the
    /// suffix is appended after a space. If the suffix length is 2, "EGY_POLE_A12" gives ADV_EGY_A
    /// + " 12". An unknown base logs an error and leaves only the suffix.
    /// </summary>
    internal string GetPoleNameText(string plename)
    {
        string ext = string.Empty;
        if (plename.Contains("LOCK") || plename.Contains("NEED"))
            return TextManager.Instance.ADV_LLOCK;
        else
        {
            var index = plename.LastCount(ScriptExtensions.IsNumeric);
            switch (index == 0 ? plename : plename.Remove(plename.Length - index))
            {
                case "EGY_POLE_A":
                    ext = TextManager.Instance.ADV_EGY_A;
                    break;
                case "EGY_POLE_B":
                    ext = TextManager.Instance.ADV_EGY_B;
                    break;
                case "EGY_POLE_C":
                    ext = TextManager.Instance.ADV_EGY_C;
                    break;
                case "EGY_POLE_D":
                    ext = TextManager.Instance.ADV_EGY_D;
                    break;
                case "EGY_POLE_E":
                    ext = TextManager.Instance.ADV_EGY_BACKYARD;
                    break;
                case "EGY_POLE_Es":
                    ext = TextManager.Instance.ADV_EGY_OVERCANYON;
                    break;
                case "EGY_POLE_F":
                    ext = TextManager.Instance.ADV_EGY_F;
                    break;
                case "EGY_POLE_H":
                    ext = TextManager.Instance.ADV_EGY_HATSYARD;
                    break;
                case "EGY_POLE_J":
                    ext = TextManager.Instance.ADV_EGY_G;
                    break;
                case "EGY_POLE_P":
                    ext = TextManager.Instance.ADV_EGY_OVERTHEBES;
                    break;
                case "EGY_POLE_Q":
                    ext = TextManager.Instance.ADV_EGY_T;
                    break;
                case "EGY_POLE_W":
                    ext = TextManager.Instance.ADV_EGY_THINIS;
                    break;
                case "EGY_POLE_X":
                    ext = TextManager.Instance.ADV_EGY_X;
                    break;
                case "EGY_POLE_Z":
                    ext = TextManager.Instance.ADV_EGY_GREATPYR;
                    break;
                default:
                    Debug.LogError("Error name " + index + " / " + (index == 0 ? plename : plename.Remove(plename.Length - index)));
                    break;
            }
            if (index != 0)
                ext = ext + " " + plename.Substring(plename.Length - index);
        }
        return ext;
    }

    /// <summary>
    /// Each frame until the touch ends or another drag starts, the previous and the current screen
    /// positions are converted to local points. Their difference is added to targetAnchor, and the
    /// current position is stored so the next frame counts only new movement. A finger moving up 15
    /// local units adds 15 to y before clamping.
    /// </summary>
    private void Drag(object sender, OnDownHandlerArgs onDownHandlerArgs)
    {
        Vector2 localPos;
        var oldindex = ++dragindex;
        var touch = MainManager.Instance.GetMyTouch(onDownHandlerArgs.eventData.pointerId);
        var startTouchPos = touch.position;
        MainManager.Instance.AddPredAction(null, ActionType.INPUT_EVENT, () => oldindex != dragindex || touch.phase == TouchPhase.Ended, () =>
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(LevelDrag.thisRect, startTouchPos,
                CameraManager.Instance.UICamera, out localPos);
            var startTouchPos2 = localPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(LevelDrag.thisRect, touch.position,
                CameraManager.Instance.UICamera, out localPos);
            var distance = localPos - startTouchPos2;
            startTouchPos = touch.position;
            SetMapDrag(targetAnchor + distance);
        }, null, () => { }, CheckType.Before);
    }
    private Vector2 vel = new Vector2();

    /// <summary>
    /// Every scroll request passes through the clamp.
    /// </summary>
    private void SetMapDrag(Vector2 ancPos)
    {
        targetAnchor = ancPos;
        ClampTargetAnchor();
    }
    /// <summary>
    /// Scrolls so the selected button sits a third of the viewport height below its top. A button
    /// at y -900 in a 600-high viewport gives a target of 900 - 200 = 700, then clamped. The first
    /// clamp only syncs x.
    /// </summary>
    private void OnSelectScrollChange(int index)
    {
        ClampTargetAnchor();
        var anchY = -lvls[index].GetComponent<RectTransform>().anchoredPosition.y;
        targetAnchor.y = anchY - LevelDrag.thisRect.rect.height / 3;
        ClampTargetAnchor();
    }
    /// <summary>
    /// x is pinned to the content's current x, so only vertical scrolling happens. y stays in [0,
    /// content height - viewport height]; when the content is shorter than the viewport, the range
    /// collapses to 0.
    /// </summary>
    private void ClampTargetAnchor()
    {
        targetAnchor.x = ContentRect.anchoredPosition.x;
        targetAnchor.y = Mathf.Clamp(targetAnchor.y, 0, Math.Max(
        ContentRect.rect.height - LevelDrag.thisRect.rect.height, 0));
    }

    /// <summary>
    /// Ignored when already closed. Reactivating BlockButton makes NowOpen false, so Update
    /// animates the close and later disables the window. A requirement completed during this visit
    /// sets its doors to play their animation, and all windows are refreshed with -1.
    /// </summary>
    public void BackAction()
    {
        if (BlockButton.gameObject.activeSelf)
            return;
        BlockButton.gameObject.SetActive(true);
        SoundManager.Instance.MenuMover();
        MainManager.Instance.EventBraker(null, null);
        MainManager.Instance.RemoveEscaper(Menu_ADVENTURE.Instance, this);

        if (needRefresh)
        {
            foreach (var item in needRefresh.mapDoors)
            {
                item.PlayAnimation = true;
            }
            MenuManager.Instance.RefreshWindows(-1);
        }
    }
    private float lastTime = 0;
    /// <summary>
    /// SmoothDamp uses a 0.05 s smooth time and a speed cap of 60000 units per second, which keeps
    /// the scroll responsive but still eased.
    /// </summary>
    void Update()
    {
        ContentRect.anchoredPosition = Vector2.SmoothDamp(ContentRect.anchoredPosition, targetAnchor, ref vel, 0.05f, 60000f, Time.deltaTime);
        openTime = Mathf.Clamp01(openTime + Time.deltaTime * 2 * (NowOpen ? 1 : -1));
        // Once openTime rests at 0 or 1 and matches what was last played, the animator is switched
        // off; it is switched back on as soon as openTime is between the two.
        if (cacheFade == 0f || cacheFade == 1f)
            if (openTime == cacheFade)
                animator.enabled = false;
        if (!animator.enabled && (openTime > 0) && (openTime < 1))
            animator.enabled = true;
        if (animator.gameObject.activeInHierarchy && animator.enabled)
        {
            // Scrubs the animation to openTime instead of letting it run on its own clock.
            animator.animator.Play(AnimatorOverride.ANIM1, 0, openTime);
            cacheFade = openTime;
        }
        // A fully closed window disables itself, but not on frames where time does not advance and
        // openTime could not have moved.
        if (Time.deltaTime != 0 && openTime == 0)
            gameObject.SetActive(false);
    }
    /// <summary>
    /// Returns when no sub-panel is shown; LOCK/NEED poles only get their complete or incomplete
    /// image.
    /// </summary>
    internal void RefreshItems()
    {
        if (currentWin == null)
            return;
        if (currentPole.PoleName.ToUpper().Contains("LOCK") || currentPole.PoleName.ToUpper().Contains("NEED"))
        {
            currentWin.images[0].gameObject.SetActive(!Menu_ADVENTURE.Instance.GetComple(currentPole.PoleName));
            currentWin.images[1].gameObject.SetActive(Menu_ADVENTURE.Instance.GetComple(currentPole.PoleName));

            return;
        }
        currentWin.LevelsCound_text.text = Menu_ADVENTURE.Instance.GetCompletedCount(currentPole.PoleName) + "/" + currentPole.Maps.Count;
        currentWin.PoleName_text.text = GetPoleNameText(currentPole.PoleName);
        // The first skip uncompleted levels become playable in order, and selecti ends on the last
        // one unlocked this way. For example, with 5 levels, the first 2 completed and skip 1,
        // level index 2 becomes playable and selected, while 3 and 4 stay locked.
        var skip = currentPole.UncompletedLevels + Menu_ADVENTURE.Instance.GetSkip(currentPole.PoleName);
        int selecti = -1;
        for (int i = 0; i < currentPole.Maps.Count; i++)
        {
            lvls[i].Highlight.SetActive(false);
            // Stars flash only on this refresh, because EnableStarFlash is cleared after the loop.
            lvls[i].SetStars(Menu_ADVENTURE.Instance.GetStars(currentPole.PoleName, i), EnableStarFlash);
            var starParent = lvls[i].starParent;

            var completed = Menu_ADVENTURE.Instance.IsComplete(currentPole.PoleName, i);
            lvls[i].button.interactable = completed;
            if (starParent.activeSelf != completed)
                starParent.SetActive(completed);
            if (!lvls[i].button.interactable)
            {
                if (skip-- > 0)
                {
                    lvls[i].button.interactable = true;
                    selecti = i;
                }
            }
            lvls[i].LevelIndex.text = (i + 1).ToString();
            // The goal enum's integer value indexes GoalSprites.
            lvls[i].goalSprite.sprite = GoalManager.Instance.GoalSprites[(int)currentPole.Maps[i].goal];
        }
        EnableStarFlash = false;
        // If no level was unlocked by skipping, the last level is selected.
        if (selecti == -1)
            selecti = currentPole.Maps.Count - 1;
        // Layout is forced now so SelecItem reads current button positions when it scrolls.
        Canvas.ForceUpdateCanvases();
        SelecItem(selecti);
    }
    internal int CurrentLevelInd { get { return currentLvl; } }

    /// <summary>
    /// Returns when no buttons exist. Shows the highlight and goal texts, then the difficulty
    /// limits, where -1 means unlimited and shows as the infinity text.
    /// </summary>
    internal void SelecItem(int index)
    {
        if (lvls.Length == 0)
            return;
        currentLvl = MathFix.Clamp(index, 0, currentPole.Maps.Count - 1);
        foreach (var item in lvls)
        {
            item.Highlight.SetActive(false);
        }
        lvls[index].Highlight.SetActive(true);
        GoalText.text = GoalManager.Instance.GoalToStringAndValue(currentPole.Maps[index].goal, currentPole.Maps[index].goalValue);
        goalName.text = GoalManager.Instance.GoalToString(currentPole.Maps[index].goal);
        goalValue.text = GoalManager.Instance.GetGoalValueStringByValue(currentPole.Maps[index].goal, currentPole.Maps[index].goalValue, false);

        if (!currentPole.PoleName.ToUpper().Contains("LOCK") && !currentPole.PoleName.ToUpper().Contains("NEED"))
            currentWin.Button_text.text = TextManager.Instance.ADV_LEVEL + " " + (index + 1);
        // A map's own difficulty is used when it overrides the pole-wide one.
        var difstruct = currentPole.Maps[index].OverrideDifficult ? (currentPole.Maps[index].difficult) : (Menu_ADVENTURE.Instance.Maps.GetPole(currentPole.PoleName).Difficult);
        RotateCount.text = difstruct.RotateCount_GET == -1 ? TextManager.Instance.infinity : "●" + difstruct.RotateCount_GET;
        DestrCount.text = difstruct.DestroCount_GET == -1 ? TextManager.Instance.infinity : "●" + difstruct.DestroCount_GET;
        // Spawn time is meaningless without a destroy limit, so it shows "-" when the destroy
        // count is unlimited.
        if (DestrCount.text == TextManager.Instance.infinity)
            DestrTime.text = "-";
        else
            DestrTime.text = difstruct.DestrouSpawnTime_GET == -1 ? TextManager.Instance.infinity : "≈" + difstruct.DestrouSpawnTime_GET;
        lineSelector.SetLineLength((int)difstruct.MinLenghtLine);
        lineSelector.SetValue(difstruct.MoveDirectionsTarget);
        OnSelectScrollChange(index);
    }
    /// <summary>
    /// Set by other code before opening; OnDisable clears it so a flash does not carry over to the
    /// next opening.
    /// </summary>
    internal bool EnableStarFlash = false;
    private void OnDisable()
    {
        EnableStarFlash = false;
    }
    /// <summary>
    /// Requires a pole, a valid selected index and permission to play the pole. The map's display
    /// name is "pole#index", e.g. "EGY_POLE_A3#0" for the first level. The pole name is saved under
    /// "LastPole", and the map's bonus current values are copied into a dictionary.
    /// </summary>
    public void StartGame()
    {
        if (currentPole == null || currentLvl == -1 || currentLvl >= currentPole.Maps.Count || !Menu_ADVENTURE.Instance.GetAllow(currentPole.PoleName))
            return;
        Dictionary<string, int> bonuses = new Dictionary<string, int>();
        var map = currentPole.Maps[currentLvl].GenerateMap();

        map.DysplayName = currentPole.PoleName + "#" + currentLvl;
        PlayerPrefs.SetString("LastPole", currentPole.PoleName);
        var param = map.MapParamsStruct;
        foreach (var item in param.mapBonus.list)
        {
            bonuses.Add(item.Key, item.Value.CurrentValue);
        }
        var states = SessionManager.Instance.MenuStates;

        // A one-player adventure session. Without editorData, losing is allowed, DotsCount is -1
        // and no grid is precached. A best value of -1 falls back to half the star limit with
        // integer division, e.g. 25 gives 12.
        var ms = new SessionData
        {
            PlayerNames = new string[] { states.PLAYER_Names[0] },
            PlayersDotSkin = new int[] { 5 },
            PlayerRotation = new byte[1],
            PlayersCount = 1,
            sessionType = SessionType.Adventure,
            gameType = GameType.DotsBox,
            map = map,
            bonuses = bonuses,
            addParams = map.addParams ?? string.Empty,
            allowLost = map.editorData == null || map.editorData.EnableLost,
            DotsCount = map.editorData == null ? -1 : map.editorData.DotCount,
            precacheGrid = map.editorData == null || map.editorData.DotType == null ? null : map.editorData.DotType.To2DArray(),
            starLimitVal = currentPole.Maps[currentLvl].goalBackVal,
            starBestVal = currentPole.Maps[currentLvl].goalBackValBest == -1 ? new Protection.intCS(currentPole.Maps[currentLvl].goalBackVal / 2) : new Protection.intCS(currentPole.Maps[currentLvl].goalBackValBest),
            videoTuts = currentPole.Maps[currentLvl].VideoTutor,
        };
        // Unsubscribing first keeps repeated starts from adding the handlers twice; lastTime
        // restarts the total for this run.
        EventsManager.Instance.OtherEvents.OnSessionClose -= AddSessionTime;
        EventsManager.Instance.OtherEvents.OnSessionClose += AddSessionTime;
        EventsManager.Instance.OtherEvents.OnMenuOpen -= OnMenuOpen;
        EventsManager.Instance.OtherEvents.OnMenuOpen += OnMenuOpen;
        lastTime = 0;
        SessionManager.Instance.InitializeLevel(ms);
        MenuManager.Instance.isOpen = false;
    }
    /// <summary>
    /// Banner index from the summed session time: 1 up to 60, 2 above 60, 3 above 300 and 4 above
    /// 600, so 400 gives 3. EGY_POLE_A shows no banner. Both handlers unsubscribe, so this runs
    /// once per StartGame.
    /// </summary>
    private void OnMenuOpen(object sender, EventArgs eventArgs)
    {
        int index = 1;
        if (lastTime > 60)
            index = 2;
        if (lastTime > 300)
            index = 3;
        if (lastTime > 600)
            index = 4;
        if (currentPole.PoleName != "EGY_POLE_A")
            Menu_ADVENTURE.Instance.VictoryWindow.ShowBanner(index);
        EventsManager.Instance.OtherEvents.OnMenuOpen -= OnMenuOpen;
        EventsManager.Instance.OtherEvents.OnSessionClose -= AddSessionTime;
    }
    /// <summary>
    /// Every session closed before the menu opens adds to the total, so retries accumulate.
    /// </summary>
    private void AddSessionTime(object sender, EventArgs eventArgs)
    {
        lastTime += SessionManager.Instance.LastTime;
    }
}
/// <summary>
/// Holds the UI references of one panel variant; images are used in pairs of unmet/met looks, and
/// not every variant uses every field.
/// </summary>
class ADV_LevelsWindow_Sub : MonoBehaviour
{
    public Image[] images;
    public GameObject ButtonOb;
    public Text PoleName_text;
    public Text LevelsCound_text;
    public TextPic Question_text;
    public TextPic Button_text;
}
