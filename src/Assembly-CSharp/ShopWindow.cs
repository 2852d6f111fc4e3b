/*
 * Runs the shop submenu. It lists the store's item groups in up to three horizontal rows, lets the
 * player select an item that can still be bought, and charges money after a confirmation window.
 * AwakeManual loads the saved set of item IDs already seen, captures the original colors and hides
 * the row templates. Open and each purchase rebuild the whole list through RefreshWindow, which
 * ends by choosing a selection through SelectItem, and SelectItem fills the cost panel. Leaving
 * the shop saves the seen IDs when new ones were added and moves the caller back to the center.
 */
using Assets.Online;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the IDs of items already shown. RefreshWindow only checks whether a key is present and
/// adds keys with null values.
/// </summary>
[Serializable]
class ShopWindowHandler
{
    [SerializeField]
    internal Dictionary<string, string> keys = new Dictionary<string, string>();
}

class ShopWindow : SubMenu<ShopWindow>
{
    public HorizontalItemsBar[] HorisontalLines;
    public ShopItem[] HorisontalPrefabs;
    public Text[] HorisontalCategoryNames;

    /// <summary>
    /// This index picks the outline color in CostTextOutline that changes with affordability.
    /// </summary>
    int costInd = 2;
    public GameObject FirstHiglightMoneyO;
    public Text MoneyText;
    public Text CostText;
    public GameObject EnoughMonayHiglight;
    public GameObject EnoughMonayHiglight2;
    public Text UpdgadeText;
    public GameObject emptyText;
    public GameObject UpgradeDexs;
    public NicerOutline CostTextOutline;
    public WindowsBackwardAnimator backwardAnimator;
    public OprtimizeButtons UpgradeButton;
    public ParticleSystem partics;
    public Sprite MoneySprite;
    public Sprite StarSprite;

    /// <summary>
    /// Holds the cloned items in display order. Their positions are the indexes that SelectItem and
    /// currentSelection use.
    /// </summary>
    List<ShopItem> itemsItems = new List<ShopItem>();

    ShopWindowHandler data;
    Color upgradeTextColor;
    Color upgradeCostColor;
    Color costTextColor;

    /// <summary>
    /// Holds the ID of the item just bought, so RefreshWindow can play particles on its new clone.
    /// </summary>
    string playPartID;

    void AwakeManual()
    {
        // If nothing is saved, a fresh handler is created, so every item counts as new on the
        // first build.
        object _data = SessionManager.I.GetData("ShopHandler", ScriptExtensions.Compress.CoderAndCompress);
        if (_data == null)
            data = new ShopWindowHandler();
        else
            data = (ShopWindowHandler)_data;
        // These colors are captured so that SelectItem can restore them after tinting for an
        // unaffordable cost.
        costTextColor = CostText.color;
        upgradeTextColor = UpdgadeText.color;
        upgradeCostColor = CostTextOutline.GetColor(costInd);
        // The prefabs stay in the hierarchy as hidden templates. RefreshWindow clones them in
        // place beside themselves.
        foreach (var item in HorisontalPrefabs)
            item.gameObject.SetActive(false);
        Awake();
        UpgradeButton.methods.AddListener(upgrade);
    }

    public void OpenRewardWin()
    {
        // The REW_HIGH key records that the reward window was opened once. RefreshWindow then
        // stops showing the first money highlight.
        if (!PlayerPrefs.HasKey("REW_HIGH"))
        {
            PlayerPrefs.SetInt("REW_HIGH", 1);
            PlayerPrefs.Save();
        }
        FirstHiglightMoneyO.gameObject.SetActive(false);
        RewardWindow.I.Open();
    }

    /// <summary>
    /// This value is kept across rebuilds, so the same slot stays selected after a purchase.
    /// </summary>
    int currentSelection;

    void upgrade()
    {
        // Nothing happens when there is no valid selection or when the selected item can no longer
        // be bought.
        if (itemsItems.Count == 0 || itemsItems.Count <= currentSelection || !Store.I.HaveUnlock(itemsItems[currentSelection].UniqueID))
            return;
        MainManager.I.EventBraker(null, null);
        WindowsManager.I.ShowConformWindow(TextShop.I.DO_YOU_WANT_SPEND.Replace("[0]",
            itemsItems[currentSelection].CostText.text), new string[] { "[1]" }, new Sprite[] { MoneySprite }, null, () =>
        {
            // The cost is read by finding the item's ID across all groups. The purchase goes ahead
            // only when the item found has a non-empty name.
            StoreItem tempItm = Store.I.GetHaveItems().listValues.SelectMany(s => s).FirstOrDefault(m => m.name == itemsItems[currentSelection].UniqueID);
            if (!string.IsNullOrEmpty(tempItm.name))
            {
                int m = Store.I.GetMoney();
                if (m >= (int)tempItm.cost)
                {
                    // The money offset is passed as the cost times 100. For example, a cost of 50
                    // is passed as -5000.
                    Store.I.OffsetMoneyM100(-(int)tempItm.cost * 100);
                    Store.I.SetPaid(Store.I)(itemsItems[currentSelection].UniqueID);
                    // The ID is set before the rebuild so that the new clone of this item plays
                    // its particles. It is cleared afterwards.
                    playPartID = itemsItems[currentSelection].UniqueID;
                    RefreshWindow();
                    playPartID = null;
                    partics.Play(true);
                    SoundManager.I.ShopUpgrade();
                }
                else
                {
                    // Closing the message opens the reward window so the player can earn money.
                    WindowsManager.I.ShowMessageWindow(TextShop.I.NOT_ENOUGHT_MONEY, new string[] { "[1]" }, new Sprite[] { MoneySprite }, () =>
                        RewardWindow.I.Open()
                    );
                    SoundManager.I.ShopDenay();
                }
            }
        });
    }

    // Действия игрока в магазине

    internal void upgrade(int cost, System.Action callback)
    {
        // This is the same confirm-and-pay flow, but with a cost chosen by the caller. The
        // callback runs only after the money has been deducted.
        MainManager.I.EventBraker(null, null);
        WindowsManager.I.ShowConformWindow(TextShop.I.DO_YOU_WANT_SPEND.Replace("[0]",
            cost.ToString()), new string[] { "[1]" }, new Sprite[] { MoneySprite }, null, () =>
            {
                int m = Store.I.GetMoney();
                if (m >= cost)
                {
                    Store.I.OffsetMoneyM100(-cost * 100);
                    callback();
                    SoundManager.I.ShopUpgrade();
                }
                else
                {
                    WindowsManager.I.ShowMessageWindow(TextShop.I.NOT_ENOUGHT_MONEY, new string[] { "[1]" }, new Sprite[] { MoneySprite }, () =>
                        RewardWindow.I.Open()
                    );
                    SoundManager.I.ShopDenay();
                }
            });
    }

    ISubMenu callBack;

    /// <summary>
    /// This is set when RefreshWindow marks any item as new. _BackAction writes data only when it
    /// is true.
    /// </summary>
    bool needSave;

    /// <summary>
    /// Открывается сцылкой на вызывающий объект
    /// </summary>
    public void Open(ISubMenu callBack,string select = "")
    {
        // Open needs the Shop preference key, and it does nothing while isOpen is true.
        if (!PlayerPrefs.HasKey("Shop")||isOpen)
            return;
        needSave = false;
        UpdgadeText.text = TextShop.I.UPGRADE;
        RefreshWindow(select);
        this.callBack = callBack;
        // The caller slides left and the shop moves to the center. _BackAction reverses both
        // moves.
        callBack.Pos = SubMenuPos.Left;
        Pos = SubMenuPos.Center;
    }

    void RefreshWindow(string select = "")
    {
        MoneyText.text = Store.I.GetMoney().ToString();
        foreach (var itm in itemsItems)
        {
            // The item is detached before Destroy, which only takes effect at the end of the
            // frame. Otherwise old items would stay among the row's children during the rebuild.
            itm.transform.SetParent(null);
            Destroy(itm.gameObject);
        }
        itemsItems.Clear();

        var items = Store.I.GetHaveItems();

        int NumOfItem = 0;
        int firstUnlockedItem = -1;

        foreach (var item in HorisontalCategoryNames)
            item.gameObject.SetActive(false);
        int i = -1;
        // The row index starts one before the first group's category row, capped at the last row,
        // because the loop adds one before using it. For example, a category of 1 gives 0, which
        // becomes 1 in the loop. With no groups it stays -1 and the loop does not run.
        if (items.Count != 0)
            i = Mathf.Min(HorisontalLines.Length - 1, items[0].Value[0].GetSibbildCategory()) - 1;
        foreach (var it in items)
        {
            // Each further group moves one row down, but never past row 2, so any groups after the
            // third all go into the last row.
            i = Math.Min(2, i + 1);
            HorisontalCategoryNames[i].text = it.Key;
            HorisontalCategoryNames[i].gameObject.SetActive(true);
            foreach (var itm in it.Value)
                {
                    var instant = Instantiate(HorisontalPrefabs[i], HorisontalPrefabs[i].transform.parent);
                    // Inserting at the template's index pushes the template one place on. Each
                    // clone therefore lands after the earlier clones and before the hidden
                    // template, which keeps the group order.
                    instant.transform.SetSiblingIndex(HorisontalPrefabs[i].transform.GetSiblingIndex());
                    instant.gameObject.SetActive(true);

                    instant.parentScroll = HorisontalLines[i];
                    instant.CostText.text = itm.cost.ToString();
                    instant.ItemNameText.text = itm.GetStateName();
                    instant.UniqueID = itm.name;
                    instant.WhatsGetText.text = itm.GetSubName();

                    instant.image.sprite = itm.sprite;

                    // An ID not yet in the seen set is shown as latest and then added, so it is
                    // marked latest only on this build.
                    instant.LatestOb.SetActive(!data.keys.ContainsKey(instant.UniqueID));
                    // HaveUnlock true means the item can still be bought. It then shows its cost
                    // instead of the completed mark, and the first such item becomes the fallback
                    // selection.
                    bool DUTC = Store.I.HaveUnlock(itm.name);
                    if(DUTC&& firstUnlockedItem == -1)
                        firstUnlockedItem = NumOfItem;
                    instant.CompletedObjec.SetActive(!DUTC);
                    instant.CostObject.SetActive(DUTC);
                    if (instant.LatestOb.activeSelf)
                    {
                        needSave = true;
                        instant.LatestText.text = TextShop.I.LATEST;
                        data.keys.Add(instant.UniqueID, null);
                    }

                    HorisontalLines[i].DragDistanceIntesect(instant.button);
                    // The index is copied so that each listener keeps its own value instead of the
                    // shared counter.
                    int index = NumOfItem;
                    instant.button.methods.AddListener(() => SelectItem(index));
                    NumOfItem++;

                    // A matching select ID replaces the kept selection. The default empty string
                    // does not match any item with a non-empty name.
                    if (select == itm.name)
                        currentSelection = itemsItems.Count;
                    itemsItems.Add(instant);

                    if (!string.IsNullOrEmpty(playPartID) && playPartID == itm.name)
                    {
                        playPartID = null;
                        instant.partics.Play(true);
                    }
            }
            }

        UpgradeDexs.gameObject.SetActive(itemsItems.Count != 0);
        emptyText.gameObject.SetActive(itemsItems.Count == 0);

        // The money button is highlighted until the reward window has been opened once, and only
        // when the list has items.
        FirstHiglightMoneyO.SetActive(!PlayerPrefs.HasKey("REW_HIGH") && itemsItems.Count != 0);

        foreach (var item in HorisontalLines)
            item.Recalc();

        // The kept selection is tried first, then the first buyable item. If none can be bought,
        // -1 clamps to item 0, which grays the panel.
        if (!SelectItem(currentSelection))
            SelectItem(firstUnlockedItem);
    }

    void TurnToGray()
    {
        UpgradeDexs.gameObject.SetActive(false);
        EnoughMonayHiglight.SetActive(false);
        EnoughMonayHiglight2.SetActive(false);
        UpdgadeText.color = Color.gray;
        CostText.color = Color.gray;
    }

    /// <summary>
    /// Highlights the item at ind and fills the cost panel from it. It returns false and grays the
    /// panel when the list is empty, when ind is -2, or when the clamped item cannot be bought; in
    /// that last case the row still scrolls to the item.
    /// </summary>
    bool SelectItem(int ind)
    {
        foreach (var item in itemsItems)
            item.higlightOb.SetActive(false);
        if (itemsItems.Count == 0 || ind == -2)
        {
            TurnToGray();
            return false;
        }
        // Indexes outside the list are clamped. For example, -1 selects item 0, and 10 selects
        // item 3 when there are four items.
        currentSelection = MathFix.Clamp(ind, 0, itemsItems.Count - 1);
        itemsItems[currentSelection].parentScroll.SelectItem(itemsItems[currentSelection].thisRect);
        if (!Store.I.HaveUnlock(itemsItems[currentSelection].UniqueID))
        {
            TurnToGray();
            return false;
        }
        itemsItems[currentSelection].higlightOb.SetActive(true);
        UpgradeDexs.gameObject.SetActive(true);

        CostText.text = itemsItems[currentSelection].CostText.text;

        // Affordability is read back from the cost text shown on screen, so that text must parse
        // as a plain integer.
        bool enum1 = Store.I.GetMoney() >= int.Parse(CostText.text);
        EnoughMonayHiglight.SetActive(enum1);
        EnoughMonayHiglight2.SetActive(enum1);
        // A cost the player cannot afford turns the cost and upgrade texts a fixed blue.
        CostText.color = enum1 ? costTextColor : new Color(0.2f, 0.4f, 0.7f);
        UpdgadeText.color = enum1 ? upgradeTextColor : new Color(0.2f, 0.4f, 0.7f);
        // When the cost is affordable the outline gets its captured color back; otherwise it takes
        // the same blue as the upgrade text.
        CostTextOutline.SetColor(costInd, enum1 ? upgradeCostColor : UpdgadeText.color);
        return true;
    }

    protected override void RefrasheStates()
    {
    }

    protected override void _BackAction()
    {
        // Saves only when new IDs were added while the shop was open.
        if (needSave)
            SessionManager.I.SetData("ShopHandler", data, ScriptExtensions.Compress.CoderAndCompress);
        callBack.Pos = SubMenuPos.Center;
        Pos = SubMenuPos.Right;
    }
}
