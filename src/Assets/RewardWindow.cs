/*
 * Reward-video window. Each rewarded ad the player watches advances a progress counter, and every
 * TVC views add money to Store. Views per day are capped at MAX and tracked in a VB dictionary,
 * which is loaded lazily from SessionManager under "VB" and written back after each change.
 * CheckPref resets the daily count when AdsManager.Day changes, and Refresh redraws the window
 * from this state.
 */
namespace Assets.Online
{
  using Protection;
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.Advertisements;
  using UnityEngine.UI;

  internal class RewardWindow : StaticField<RewardWindow>, ESCAPECALLER
  {
    public WindowsBackwardAnimator animator;
    public GameObject IndicatorOb;

    public GameObject OptimizeO;
    public ParticleSystem moneyParts;
    public ParticleSystem moneyParts2;
    public ParticleSystem viewParts;
    public Text money_text;
    public Text progress_text;
    public GameObject ShowVideoBut;
    public GameObject WaitTodayObject;
    public GameObject RewardUpdateLock;

    public AudioSource AUD_VIEW;    
    private bool wasAwake = false;

    /// <summary>
    /// The wasAwake flag lets base.Awake run only once, even when AwakeManual has already called
    /// Awake before Unity does.
    /// </summary>
    public override void Awake()
    {
      if (wasAwake) return;
      wasAwake = true;
      base.Awake();
    }

    void AwakeManual()
    {
      Awake();
      gameObject.SetActive(false);
    }

    private ISubMenu sub = null;

    public void Open()
    {
      if (animator.NowOpen) return;
      animator.Open();
      gameObject.SetActive(true);

      SoundManager.get.MenuBlast();
      MainManager.get.EventBraker(null, null);

      // The menu state is kept in sub so that BackAction removes the escaper under the same state
      // it was added with, even if the current menu has changed since.
      sub = MenuManager.get.currentMenuState;
      MainManager.get.AddEscaper(MenuManager.get.currentMenuState,this);

      Refresh();

    }

    /// <summary>
    /// Closing is refused while a reward ad is on screen or a Unity ad is showing. If ShowReward is
    /// set, it is cleared and this back press ends there without closing the window.
    /// </summary>
    public void BackAction()
    {
      if (!animator.NowOpen) return;
      if (AdsManager.get.RewardOnScree) return;
      if (AdsManager.get.rwdBanner != null) AdsManager.get.rwdBanner.Destroy();


      if (Advertisement.isShowing) return;
      IndicatorOb.gameObject.SetActive(false);

      if (AdsManager.get.ShowReward)
      {
        AdsManager.get.ShowReward = false;
        return;
      }
      animator.Close();
      SoundManager.get.MenuBlast();
      MainManager.get.EventBraker(null, null);
      MainManager.get.RemoveEscaper(sub,this);
      MenuManager.get.RefreshWindows(-1);
    }

    int TVC = 5;
    int MAX = 5;

    /// <summary>
    /// Does nothing unless the day is known, today's views are below MAX, no refresh is pending and
    /// a reward ad is ready.
    /// </summary>
    public void ShowVideo()
    {

      if (AdsManager.Day == -1) return;
      if (vb.GetInt("RV") >= MAX) return;
      if (needUpdate) return;

      if (!AdsManager.get.IsReadyReward()) return;

      CheckPref();
      Action act = () =>
      {
        MainManager.get.EventBraker(null, null);
        IndicatorOb.gameObject.SetActive(true);
        AdsManager.get.RewarsVideoShow(() =>
        {
          needUpdate = true;
          MainManager.get.LateUpdateOneFrameAction += () =>
          {
            needUpdate = false;
            Refresh();
          };

        },

        a =>
        {
          // Counting waits for the next late-update frame and calls CheckPref first, so a view
          // that lands after AdsManager.Day changes counts against the new day's limit.
          MainManager.get.LateUpdateOneFrameAction += () =>
          {

            CheckPref();

            if (vb.GetInt("RV") >= MAX) return;

            vb.SetInt("RV", vb.GetInt("RV") + 1);
            SessionManager.get.SetData("VB", vb, ScriptExtensions.Compress.CoderAndCompress);

            int p = SessionManager.get.Reward() + 1;

            // Example: with a stored progress of 4, p becomes 5 and reaches TVC. Progress resets
            // to 0, and Set(100) adds one unit to what GetMoney returns. With a stored progress of
            // 2, p is 3 and only the view sound plays.
            if (p >= TVC)
            {
              p = 0;
              SessionManager.get.Reward(new intCS(p));

              Store.get.OffsetMoneyM100(Store.get)(100);
              moneyParts.Play(true);
              moneyParts2.Play(true);
              OnRewarded?.Invoke();
              
              MenuManager.get.RefreshWindows(-1);

              SoundManager.get.MONEY_GET();
              SoundManager.get.AUDIO_MONEY();
            }
            else
            {
              if (SoundManager.get.EnableSound)
              {
                AUD_VIEW.Play();
              }
            }

            


            SessionManager.get.Reward(new intCS(p));

            DAILYADS.get.Refresh();

            viewParts.Play(true);
          };
        }
        );
      };

      act();
    }


    void CheckPref()
    {
      chechVb();
      // Resets the count when either key is missing, or when the stored day differs from a known
      // current day. While the day is -1, an existing count is kept.
      if (!vb.HasKey("RD") || !vb.HasKey("RV") || (AdsManager.Day != -1 && vb.GetInt("RD") != AdsManager.Day))
      {
        vb.SetInt("RD", AdsManager.Day);
        vb.SetInt("RV", 0);
        SessionManager.get.SetData("VB", vb, ScriptExtensions.Compress.CoderAndCompress);
      }
    }

    void chechVb()
    {
      if (vb == null) vb = (VB)(SessionManager.get.GetData("VB", ScriptExtensions.Compress.CoderAndCompress)) ?? new VB();
    }

    VB vb = null;
    internal string getTvc
    {
      get
      {
        return TVC.ToString();
      }
    }

    public void ShowRealShop()
    {
      MONEY_REWARD.get.Open();
    }

    /// <summary>
    /// The video button shows while views remain today, and the wait notice shows once MAX is
    /// reached; the two are never active at the same time.
    /// </summary>
    void Refresh()
    {
      CheckPref();
      IndicatorOb.gameObject.SetActive(false);
      money_text.text = Store.get.GetMoney().ToString();
      progress_text.text = SessionManager.get.Reward() + " / " + TVC;
      ShowVideoBut.gameObject.SetActive(vb.GetInt("RV") < MAX);
      WaitTodayObject.gameObject.SetActive(vb.GetInt("RV") >= MAX);
    }

    internal bool VideoEnable
    {
      get
      {
        CheckPref();
        return vb.GetInt("RV") < MAX;
      }
    }


    internal Action OnRewarded = null;
    bool needUpdate = false;
    private void Update()
    {

      // The lock overlay covers the window while the day is unknown, ads are not initialised or no
      // reward ad is ready. While the day is unknown, NowUpdate is called every frame.
      RewardUpdateLock.SetActive(AdsManager.Day == -1 || !AdsManager.get.IsInitialize || !AdsManager.get.IsReadyReward());

      if (AdsManager.Day == -1)
        AdsManager.NowUpdate();

      OptimizeO.SetActive(MONEY_REWARD.get.animator.openTime < .9f);
    }

    internal int GetKey(string key)
    {
      chechVb();
      if (vb.HasKey(key))
      {
        return vb.GetInt(key);
      }
      return -1;
    }

    internal void SetKey(string key, int value)
    {
      chechVb();
      vb.SetInt(key, value);
      SessionManager.get.SetData("VB", vb, ScriptExtensions.Compress.CoderAndCompress);
    }

    internal int[] GetKeyArray(string key)
    {
      chechVb();
      return vb.GetIntArray(key);
    }

    internal void SetKeyArray(string key, int[] value)
    {
      chechVb();
      vb.SetIntArray(key, value);
      SessionManager.get.SetData("VB", vb, ScriptExtensions.Compress.CoderAndCompress);
    }
  }


  /// <summary>
  /// Serializable store of ints and int arrays keyed by string. GetInt throws on a missing key, so
  /// callers check HasKey or go through CheckPref, which creates RD and RV.
  /// </summary>
  [Serializable]
  class VB
  {
    [SerializeField]
    private Dictionary<string, int> dic = new Dictionary<string, int>();

    [SerializeField]
    private Dictionary<string, int[]> dicArray = new Dictionary<string, int[]>();

    internal bool HasKey(string key)
    {
      return dic.ContainsKey(key);
    }

    internal int GetInt(string key)
    {
      return dic[key];
    }

    internal void SetInt(string key, int value)
    {
      if (HasKey(key))
        dic[key] = value;
      else
        dic.Add(key, value);
    }

    /// <summary>
    /// dicArray may come back null after deserialization, so both array methods recreate it. A
    /// missing key yields an empty array that is not stored.
    /// </summary>
    internal int[] GetIntArray(string key)
    {
      if (dicArray == null) dicArray = new Dictionary<string, int[]>();
      if (!dicArray.ContainsKey(key)) return new int[] { };
      return dicArray[key];
    }

    internal void SetIntArray(string key, int[] value)
    {
      if (dicArray == null) dicArray = new Dictionary<string, int[]>();
      if (dicArray.ContainsKey(key))
        dicArray[key] = value;
      else
        dicArray.Add(key, value);
    }
  }
}
