// The daily login reward: once the date is known, a new day gives the next reward of the streak and shows it.
using Assets.Online;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily reward window; BackAction closes it, and Open registers it as the escape handler of
/// the current menu state.
/// </summary>
internal class DAILYREWARDS : StaticField<DAILYREWARDS>, ESCAPECALLER
{
    public WindowsBackwardAnimator animator;
    public Text DayText;
    public Text RewardText;
    public ParticleSystem moneyParts;
    /// <summary>
    /// The coins for each step of the streak, in order. The streak index wraps after the last
    /// entry, so with these 7 values a streak of one week pays 1, 2, 3, 4, 5, 6 and 10, and the
    /// eighth day starts again at 1.
    /// </summary>
    public int[] Rewards = { 1, 2, 3, 4, 5, 6, 10 };

    private bool waitDay;
    private ISubMenu sub;

    internal void CallOnLoad()
    {
        // Check can return early before a day is known. waitDay keeps Update calling Check every
        // frame until the day and the open menu are both available.
        waitDay = true;
        Check();
    }

    private void Update()
    {
        if (waitDay)
            Check();
    }

    private void Check()
    {
        int day = AdsManager.Day;
        // While the day is -1 or the menu is closed, nothing is settled and waitDay stays true, so
        // the next frame tries again.
        if (day == -1 || !MenuManager.get.isOpen)
            return;
        // Cleared before the date comparison, so a day that was already rewarded also stops the
        // per-frame polling.
        waitDay = false;

        // "DRD" holds the last rewarded day and "DRS" the streak index. Loading again on the same
        // day returns here without a reward.
        int last = RewardWindow.get.GetKey("DRD");
        if (last == day)
            return;
        int streak = RewardWindow.get.GetKey("DRS");
        // The streak continues only if the day is exactly one after the last one, or if it is day
        // 1 and the last one was 28 or later. For example, last 30 and day 1 continue the streak,
        // but last 5 and day 7 reset it.
        bool nextDay = day == last + 1 || (day == 1 && last >= 28);
        // For example, streak 6 with 7 rewards gives (6+1)%7 = 0, so the cycle restarts. A broken
        // streak also gives index 0.
        streak = nextDay ? (streak + 1) % Rewards.Length : 0;
        RewardWindow.get.SetKey("DRD", day);
        RewardWindow.get.SetKey("DRS", streak);

        // The amount passed to the delegate that OffsetMoneyM100 returns is Rewards[streak] * 100,
        // so step 6 passes 10 * 100 = 1000.
        Store.get.OffsetMoneyM100(Store.get)(Rewards[streak] * 100);
        Open(streak);
    }

    private void Open(int streak)
    {
        DayText.text = (streak + 1).ToString();
        RewardText.text = "+" + Rewards[streak];
        animator.Open();
        moneyParts.Play(true);
        SoundManager.get.MONEY_GET();
        MainManager.get.EventBraker(null, null);
        // The menu state is kept so that BackAction removes the escaper from the same state it was
        // added to.
        sub = MenuManager.get.currentMenuState;
        MainManager.get.AddEscaper(sub, this);
        MenuManager.get.RefreshWindows(-1);
    }

    public void BackAction()
    {
        // Repeated back presses do nothing once closing has started.
        if (!animator.NowOpen) return;
        animator.Close();
        SoundManager.get.MenuBlast();
        MainManager.get.EventBraker(null, null);
        MainManager.get.RemoveEscaper(sub, this);
        MenuManager.get.RefreshWindows(-1);
    }
}
