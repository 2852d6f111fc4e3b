/*
 * Keeps the shop's saved state in a StoreData written to SessionManager under "Store" after each
 * change: coin balance, purchase counts and unlock counts. Item sprites and names come from a
 * StoreScr asset. Each purchase or unlock record is split into two parallel lists that hold the
 * halves of an item name, and counts are rebuilt by matching index pairs. The balance is kept both
 * as a floatCS and as a string, encoded as coins*100+4797.
 */
namespace Assets.Online
{
  using Protection;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityEngine.UI;
  internal class Store : StaticField<Store>
  {
    [SerializeField]
    StoreScr StoreList;
    StoreData storeData;

    /// <summary>
    /// Loads the saved data, or starts with empty data when nothing is stored.
    /// </summary>
    public override void Awake()
    {
      base.Awake();
      object d = SessionManager.get.GetData("Store", ScriptExtensions.Compress.CoderAndCompress);
      if (d == null) storeData = new StoreData();
      else storeData = (StoreData)d;
    }

    /// <summary>
    /// First throws when no item has this name.
    /// </summary>
    internal Sprite GetSprite(string ID)
    {
      return StoreList.storeItems.First(s => s.name == ID).sprite;
    }

    internal string GetName(string ID)
    {
      return StoreList.storeItems.First(s => s.name == ID).GetStateName();
    }

    #region paids

    /// <summary>
    /// For a key missing from the list, GetPaid returns 0, so the result is false. Otherwise the
    /// result is true once purchases reach the item's state count, which is at least 1.
    /// </summary>
    internal bool GetPaidMax(string key)
    {
      if (string.IsNullOrEmpty(key) || StoreList.storeItems.All(s => s.name != key))
        return GetPaid(key) == 1;

      return
      GetPaid(key) ==
      Math.Max(1, StoreList.storeItems.First(s => s.name == key).GetStatesMaxCount());
    }

    internal int GetPaid(string key)
    {
      if (string.IsNullOrEmpty(key) || StoreList.storeItems.All(s => s.name != key)) return 0;

      int max = Math.Max(1,StoreList.storeItems.First(s => s.name == key).GetStatesMaxCount());

      // Counts the index pairs whose halves rebuild the key exactly, then clamps the count to [0,
      // max]. For "GoalTime", "Goal" paired with "Time" matches. "Goal" paired with "lTime" passes
      // both prefix and suffix tests but fails the length check, since 4+5 is not 8.
      return MathFix.Clamp((storeData.paid1.Where((t, i) => (key.StartsWith(t) && key.EndsWith(storeData.paid2[i]) && t.Length + storeData.paid2[i].Length == key.Length))).Count(), 0, max);
    }

    internal Action<string> SetPaid(Store store)
    {
      if (store != this)
        return null;

      return s =>
      {
        // Splits the key at half its length, rounding down: "MapSize" (7 characters) becomes "Map"
        // in paid1 and "Size" in paid2.
        int mid = s.Length / 2;
        storeData.paid1.Add(s.Remove(mid));
        SetPaid(s.Substring(mid));
      };

    }
    void SetPaid(string key)
    {
      storeData.paid2.Add(key);
      // Trims the longer list from its end so both lists keep the same length and index i still
      // pairs the two halves.
      while (storeData.paid1.Count < storeData.paid2.Count)
        storeData.paid2.RemoveAt(storeData.paid2.Count - 1);
      while (storeData.paid2.Count < storeData.paid1.Count)
        storeData.paid1.RemoveAt(storeData.paid1.Count - 1);

      SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
    }
    #endregion

    #region halfs

    /// <summary>
    /// Lists the items with at least one unlock, ordered by category rank and then by display name,
    /// and groups them under category titles. Map and goal items share the game-modes title.
    /// </summary>
    internal MyDoubleList<string, List<StoreItem>> GetHaveItems()
    {
      StoreItem[] sorted =
      StoreList.
        storeItems.
        Where(i => haveCount(i.name) > 0).
        OrderBy(s => s.GetSibbildCategory()).
        ThenBy(s => s.GetStateName()).
        ToArray();
      MyDoubleList<string, List<StoreItem>> res = new MyDoubleList<string, List<StoreItem>>();
      foreach (var item in sorted)
      {
        if (!res.ContainsKey(item.GetCatName())) res.Add(item.GetCatName(), new List<StoreItem>());
        res[item.GetCatName()].Add(item);
      }
      return res;
    }

    int haveCount(string key)
    {
      if (string.IsNullOrEmpty(key) || StoreList.storeItems.All(s => s.name != key)) return 0;

      int max = Math.Max(1,StoreList.storeItems.First(s => s.name == key).GetStatesMaxCount());

      int cn = MathFix.Clamp((storeData.unlock1.Where((t, i) => (key.StartsWith(t) && key.EndsWith(storeData.unlock2[i]) && t.Length + storeData.unlock2[i].Length == key.Length))).Count(), 0, max);

      return cn;
    }

    internal bool HaveUnlock(string key)
    {
      // True while unlocks outnumber purchases, for example 2 unlocks against 1 purchase.
      return haveCount(key) - GetPaid(key) > 0;
    }
    internal Action<string> SetUnlock(Store store)
    {
      if (store != this)
        return null;

      return s =>
      {
        int mid = s.Length / 2;
        storeData.unlock1.Add(s.Remove(mid));
        SetUnlock(s.Substring(mid));
      };

    }
    /// <summary>
    /// Same pairing and trimming as SetPaid(string), applied to the unlock lists.
    /// </summary>
    void SetUnlock(string key)
    {
      storeData.unlock2.Add(key);
      while (storeData.unlock1.Count < storeData.unlock2.Count)
        storeData.unlock2.RemoveAt(storeData.unlock2.Count - 1);
      while (storeData.unlock2.Count < storeData.unlock1.Count)
        storeData.unlock1.RemoveAt(storeData.unlock1.Count - 1);

      SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
    }
    #endregion


    /// <summary>
    /// Returns false while IDsinit is unset and true when IDs is null. Otherwise it returns true
    /// only if IDs fails to deserialize.
    /// </summary>
    internal bool CheckIds()
    {
      if (storeData.IDsinit)
      {
        if (storeData.IDs == null) return true;
      }
      else
        return false;

      try
      {
        storeData.IDs.DESERIALIZE_SINGLE(ScriptExtensions.Compress.Compress);
      }
      catch { return true; }
      return false;
    }

    internal string GetIds()
    {
      // The first call stores a placeholder and marks the IDs as initialised.
      if (!storeData.IDsinit)
      {
        storeData.IDs = "Init Ids";
        storeData.IDsinit = true;
        SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
      }
      return storeData.IDs;
    }
    internal void SetIds(string ids)
    {
      storeData.IDs = ids;
      SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
    }

    /// <summary>
    /// If the float value and the string mirror disagree, both are reset to 4797 (zero coins) and 0
    /// is returned. Otherwise a stored 5097, for example, gives (5097-4797)/100 = 3.
    /// </summary>
    internal int GetMoney()
    {
      if (((int)storeData.moenyVal.Get()).ToString() != storeData.money)
      {
        storeData.moenyVal.Set(4797);
        storeData.money = 4797.ToString();
        SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
        return 0;
      }
      else
      {
        int k = (((int)storeData.moenyVal.Get()) - 4797) / 100;
        return k;
      }
    }
    /// <summary>
    /// Applies the amount through Set directly; the overload below returns its action only when
    /// passed this instance.
    /// </summary>
    internal void OffsetMoneyM100(int money) { Set(money); }
    internal Action<int> OffsetMoneyM100(Store store)
    {
      if (store != this)
        return null;

      Action<int> act = (m) => Set(m);
      return act;
    }

    /// <summary>
    /// Amounts must be whole hundreds; any other amount resets the balance to zero coins. Steps
    /// outside -50..20 coins are ignored. Example: Set(300) with 3 coins stores 6*100+4797 = 5397.
    /// </summary>
    void Set(int set)
    {
      if (set % 100 != 0)
      {
        storeData.moenyVal.Set(4797);
        storeData.money = 4797.ToString();
        SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
        return;
      }

      int _add = set / 100;
      if (_add > 20 || _add < -50) return;
      int i = GetMoney();
      i += _add;
      storeData.moenyVal.Set(i * 100 + 4797);
      storeData.money = (i * 100 + 4797).ToString();
      SessionManager.get.SetData("Store", storeData, ScriptExtensions.Compress.CoderAndCompress);
    }
  }

  /// <summary>
  /// moenyVal and money hold the same encoded balance. The lists pair by index: paid1 with paid2,
  /// and unlock1 with unlock2.
  /// </summary>
  [Serializable]
  class StoreData
  {
    [SerializeField]
    internal string money;
    [SerializeField]
    internal floatCS moenyVal;

    [SerializeField]
    internal List<string> paid1 = new List<string>();
    [SerializeField]
    internal List<string> paid2 = new List<string>();
    [SerializeField]
    internal List<string> unlock1 = new List<string>();
    [SerializeField]
    internal List<string> unlock2 = new List<string>();

    [SerializeField]
    public bool IDsinit;

    [SerializeField]
    public string IDs;
  }

  /// <summary>
  /// Asset that lists the shop items searched by every name lookup.
  /// </summary>
  class StoreScr : ScriptableObject
  {
    [SerializeField]
    internal List<StoreItem> storeItems = new List<StoreItem>();
  }

  [Serializable]
  internal struct StoreItem
  {
    [SerializeField]
    internal string name;
    [SerializeField]
    internal Sprite sprite;
    [SerializeField]
    internal intCS cost;

    /// <summary>
    /// Number of purchasable states. For map size it counts the 1 entries in the lock array, for
    /// goals the 1 entries in the second array of the matching goal type, and for any other item it
    /// returns 1.
    /// </summary>
    internal int GetStatesMaxCount()
    {
      switch (name)
      {
        case "MapSize":
          return Menu_MAPPARAMS.get.mapSizeLock.Count(m => m == 1);
        case "GoalScore":
          return GoalManager.get.GetGoalValuesClean(GoalType.Score)[1].Count(c => c == 1);
        case "GoalTime":
          return GoalManager.get.GetGoalValuesClean(GoalType.Time)[1].Count(c => c == 1);
        case "GoalSupply":
          return GoalManager.get.GetGoalValuesClean(GoalType.Supply)[1].Count(c => c == 1);
        case "GoalDestroy":
          return GoalManager.get.GetGoalValuesClean(GoalType.Destroy)[1].Count(c => c == 1);
        case "GoalCleaning":
          return GoalManager.get.GetGoalValuesClean(GoalType.Cleaning)[1].Count(c => c == 1);
      }
      return 1;
    }

    internal string GetStateName()
    {
      switch (name)
      {
        case "MapSize":
          return TextManager.get.MAPSIZE;
        case "GoalScore":
          return TextManager.get.SCORE_TEXT;
        case "GoalTime":
          return TextManager.get.TIME_TEXT;
        case "GoalSupply":
          return TextManager.get.SUPPLY;
        case "GoalDestroy":
          return TextManager.get.DESTROY;
        case "GoalCleaning":
          return TextManager.get.CLEANING;
      }
      // An empty name is logged but still passed to TextShop.GetKey.
      if (string.IsNullOrEmpty(name))
      {
        Debug.LogError("unassing " + name);
      }
      return TextShop.get.GetKey(name);
    }

    /// <summary>
    /// Label of the next level. The index starts at the first entry matching the tested flag (1 in
    /// mapSizeLock, 0 in the goal arrays), adds the purchase count and is clamped into the array.
    /// Map sizes show as "NxN". Example: a first match at 1 with 2 purchases gives index 3.
    /// </summary>
    internal string GetSubName()
    {
      int IndexP = 0;
      switch (name)
      {
        case "MapSize":
          IndexP = ArrayUtility.IndexOf(Menu_MAPPARAMS.get.mapSizeLock, f => f == 1) + Store.get.GetPaid(name);
          int b1 = Menu_MAPPARAMS.get.mapSize[MathFix.Clamp(IndexP, 0, Menu_MAPPARAMS.get.mapSizeLock.Length - 1)];
          return b1 + "x" + b1;
        case "GoalScore":
          IndexP = ArrayUtility.IndexOf(GoalManager.get.GetGoalValuesClean(GoalType.Score)[1], c => c == 0) + Store.get.GetPaid(name);
          return GoalManager.get.GetGoalValuesString(GoalType.Score, false)[MathFix.Clamp(IndexP, 0, GoalManager.get.GetGoalValuesClean(GoalType.Score)[1].Length - 1)];
        case "GoalTime":
          IndexP = ArrayUtility.IndexOf(GoalManager.get.GetGoalValuesClean(GoalType.Time)[1], c => c == 0) + Store.get.GetPaid(name);
          return GoalManager.get.GetGoalValuesString(GoalType.Time, false)[MathFix.Clamp(IndexP, 0, GoalManager.get.GetGoalValuesClean(GoalType.Time)[1].Length - 1)];
        case "GoalSupply":
          IndexP = ArrayUtility.IndexOf(GoalManager.get.GetGoalValuesClean(GoalType.Supply)[1], c => c == 0) + Store.get.GetPaid(name);
          return GoalManager.get.GetGoalValuesString(GoalType.Supply, false)[MathFix.Clamp(IndexP, 0, GoalManager.get.GetGoalValuesClean(GoalType.Supply)[1].Length - 1)];
        case "GoalDestroy":
          IndexP = ArrayUtility.IndexOf(GoalManager.get.GetGoalValuesClean(GoalType.Destroy)[1], c => c == 0) + Store.get.GetPaid(name);
          return GoalManager.get.GetGoalValuesString(GoalType.Destroy, false)[MathFix.Clamp(IndexP, 0, GoalManager.get.GetGoalValuesClean(GoalType.Destroy)[1].Length - 1)];
        case "GoalCleaning":
          IndexP = ArrayUtility.IndexOf(GoalManager.get.GetGoalValuesClean(GoalType.Cleaning)[1], c => c == 0) + Store.get.GetPaid(name);
          return GoalManager.get.GetGoalValuesString(GoalType.Cleaning, false)[MathFix.Clamp(IndexP, 0, GoalManager.get.GetGoalValuesClean(GoalType.Cleaning)[1].Length - 1)];
      }
      if (string.IsNullOrEmpty(name))
      {
        Debug.LogError("unassing " + name);
      }
      return TextShop.get.NEW;
    }

    /// <summary>
    /// Prefixes are matched after ToLower: "env" and "dot" get their own titles, and everything
    /// else goes under game modes.
    /// </summary>
    internal string GetCatName()
    {
      string s = name.ToLower();
      if (s.StartsWith("env")) return TextShop.get.CAT_ENVEROMENT;
      else if (s.StartsWith("dot")) return TextShop.get.CAT_DOTS;
      else return TextShop.get.CAT_GAMEMODES;
    }
    /// <summary>
    /// Sort rank used by GetHaveItems: env 0, dot 1, map 2, goal 3, others 4.
    /// </summary>
    internal int GetSibbildCategory()
    {

      string s = name.ToLower();
      if (s.StartsWith("env")) return 0;
      else if (s.StartsWith("dot")) return 1;
      else if (s.StartsWith("map")) return 2;
      else if (s.StartsWith("goal")) return 3;
      else return 4;
    }
  }
}
