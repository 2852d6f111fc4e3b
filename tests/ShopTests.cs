/*
 * Checks coins, the shop, daily rewards, reward videos, paid coin packs, banners and achievement
 * lines through Host. A date server from Host answers with the static today. StartOn sets that
 * date, points AdsManager at the server through DOTS_TIME, clears its cached day by reflection,
 * restarts, and waits until a day is known. Dispose puts DOTS_TIME back as it was when the class
 * loaded, and asserts no DebugManager error. Coin amounts go to Store in hundredths.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Online;
using Assets.Online.InApp;
using UnityEngine;
using Xunit;

public class ShopTests : Game, IDisposable
{
	static DateTime today;
	/// <summary>
	/// offline holds DOTS_TIME from before any test so Dispose can restore it.
	/// </summary>
	static readonly string server = Host.DateServer(() => today), offline = Environment.GetEnvironmentVariable("DOTS_TIME");

	// A new start of the program on that day of the month: AdsManager asks the date server again, as a fresh process does.
	void StartOn(int day)
	{
		today = new DateTime(2024, 5, day, 12, 0, 0);
		AskDate(server);
		Restart();
		// Polls up to 300 times, 10 ms and one frame each, until AdsManager's day is no longer the
		// -1 that AskDate put there.
		for (int i = 0; i < 300 && AdsManager.Day == -1; i++)
		{
			Thread.Sleep(10);
			Host.Frames(1);
		}
		Host.Frames(2);
	}

	static void AskDate(string url)
	{
		Environment.SetEnvironmentVariable("DOTS_TIME", url);
		// Resets the private static day to -1 and nowUpdate to false so the next start fetches the
		// date again.
		typeof(AdsManager).GetField("day", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Protection.intCS(-1));
		typeof(AdsManager).GetField("nowUpdate", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
	}

	public new void Dispose()
	{
		AskDate(offline);
		base.Dispose();
		Assert.False(DebugManager.ERROR);
	}

	static void Coins(int coins)
	{
		// Steps of at most 20 coins (2000 hundredths), since a single offset of 2100 is not
		// applied; 45 coins would go as 2000, 2000, 500.
		for (; coins > 0; coins -= 20)
			Store.get.OffsetMoneyM100(Math.Min(coins, 20) * 100);
	}

	[Fact]
	public void ShopListsUnlockedItemsAndBuysWithCoins()
	{
		Host.Press("Menu_MAINMENU.OpenShop");
		// With nothing unlocked the shop does not open.
		Assert.DoesNotContain("menu: ShopWindow", Host.Screen());
		// pole A won with 3 stars a level unlocks its shop items (and gives 5 coins)
		Host.Press("Menu_MAINMENU.AdventureOpen");
		Host.Frames(30);
		AdventureTests.Node("EGY_POLE_A");
		AdventureTests.CompletePoleA();
		Host.Press("MenuManager.CloseCurrent");
		// Adds 5 coins to the 5 from the level, making 10.
		Coins(5);
		Host.Press("Menu_MAINMENU.OpenShop");
		Host.Frames(30);
		var screen = Host.Screen();
		Assert.Contains("menu: ShopWindow", screen);
		Assert.Contains("HorisontalCategoryNames0: ENVEROMENT", screen);
		Assert.Contains("HorisontalCategoryNames1: DOTS", screen);
		Assert.Contains("EnvItem(Clone).ItemNameText: LUXOR", screen);
		Assert.Contains("DotItem(Clone).ItemNameText: ROUND", screen);
		Assert.Contains("DotItem(Clone).LatestText: LATEST", screen);
		Host.Command("tap ShopWindow.UpgradeButton");
		// LUXOR, selected first, costs 20, more than the 10 held, so it is refused.
		Assert.Contains("ConformWindow.text: Do you want to spend 20", Host.Screen());
		Host.Command("press WindowsManager.ConformWindow.Conform");
		Assert.Contains("MessageWindow.text: You not have enough", Host.Screen());
		Assert.Equal(0, Store.get.GetPaid("ENV_LUXOR"));
		Host.Command("press WindowsManager.MessageWindow.Close");
		// a tap on ROUND selects it, and the purchase buys ROUND
		Host.Command("tap ShopWindow.itemsItems.1.button");
		// ROUND costs 5, leaving 5 coins.
		Assert.Contains("ShopWindow.CostText: 5", Host.Screen());
		Host.Command("tap ShopWindow.UpgradeButton");
		Host.Command("press WindowsManager.ConformWindow.Conform");
		Assert.Equal(1, Store.get.GetPaid("DOT_ROUND"));
		Assert.Equal(0, Store.get.GetPaid("ENV_LUXOR"));
		// 15 more makes 20, exactly LUXOR's price, so the balance ends at 0.
		Coins(15);
		Host.Command("tap ShopWindow.itemsItems.0.button");
		Host.Command("tap ShopWindow.UpgradeButton");
		Host.Command("press WindowsManager.ConformWindow.Conform");
		Host.Frames(1);
		Assert.Equal(0, Store.get.GetMoney());
		Assert.Equal(1, Store.get.GetPaid("ENV_LUXOR"));
		Assert.Contains("ShopWindow.MoneyText: 0", Host.Screen());
		Assert.DoesNotContain("LATEST", Host.Screen());
	}

	[Fact]
	public void RewardVideosGiveACoinEveryFifthViewUpToTheDailyNumber()
	{
		StartOn(14);
		// Closes the daily reward window that opens at start.
		Host.Press("DAILYREWARDS.BackAction");
		Host.Press("RewardWindow.Open");
		for (int i = 0; i < 4; i++)
			Host.Press("RewardWindow.ShowVideo");
		Host.Frames(1);
		// Four views put progress at 4 of 5.
		Assert.Contains("RewardWindow.progress_text: 4 / 5", Host.Screen());
		Assert.True(DAILYADS.get.VideoReady[0].activeSelf);
		Host.Press("RewardWindow.ShowVideo");
		Host.Press("RewardWindow.ShowVideo");
		Host.Frames(1);
		// Two coins: one from the daily reward at start, one from the fifth view, which also
		// resets progress.
		Assert.Equal(2, Store.get.GetMoney());
		Assert.Contains("RewardWindow.progress_text: 0 / 5", Host.Screen());
		Assert.False(RewardWindow.get.ShowVideoBut.activeSelf);
		Assert.False(DAILYADS.get.VideoReady[0].activeSelf);
		// the closed window shows nothing
		Host.Press("RewardWindow.BackAction");
		Host.Frames(100);
		Assert.DoesNotContain("RewardWindow", Host.Screen());
	}

	[Fact]
	public void DailyRewardOpensAtStartAndGrowsOnTheNextDay()
	{
		StartOn(14);
		// The first day's reward is one coin.
		Assert.Contains("DailyWindow.RewardText: +1", Host.Screen());
		Assert.Equal(1, Store.get.GetMoney());
		// Starting again on the same day shows no window.
		StartOn(14);
		Assert.DoesNotContain("window: DAILYREWARDS", Host.Screen());
		StartOn(15);
		Assert.Contains("DailyWindow.DayText: 2", Host.Screen());
		// Day 2 adds 2 coins, so 1 + 2 = 3.
		Assert.Equal(3, Store.get.GetMoney());
		StartOn(17);
		// Day 17 comes after a skipped day, and the count starts over at day 1.
		Assert.Contains("DailyWindow.DayText: 1", Host.Screen());
	}

	[Fact]
	public void CoinPacksAreCreditedOnlyWhenPaid()
	{
		Host.Press("RewardWindow.ShowRealShop");
		// Without payment nothing is credited.
		Host.Press("MONEY_REWARD.Buy", "1");
		Assert.Equal(0, Store.get.GetMoney());
		InAppBilling.SetPaidForTest("dots.coins50");
		// Once the product is marked paid, Buy credits 50.
		Host.Press("MONEY_REWARD.Buy", "1");
		Assert.Contains("MoneyWindow.money_text: 50", Host.Screen());
		Host.Press("MONEY_REWARD.Buy", "1");
		// A further Buy leaves the balance at 50.
		Assert.Equal(50, Store.get.GetMoney());
	}

	[Fact]
	public void BannersFollowTheSessionAndAdsShowNothing()
	{
		Assert.False(TopBanner.get.GAME_ERROR_BANNER.gameObject.activeSelf);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Frames(10);
		Assert.True(TopBanner.get.GAME_ERROR_BANNER.gameObject.activeSelf);
		AdsManager.get.ShowNativeBanner(8);
		AdsManager.get.CheckShowNativeBanner();
		Host.Frames(1);
		// The banner call stores "ban" = 1 in PlayerPrefs but NativeShow stays false.
		Assert.Equal(1, PlayerPrefs.GetInt("ban"));
		Assert.False(AdsManager.get.NativeShow);
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void AComboInAGameCompletesItsAchievementWhoseLineIsShownForItsTime()
	{
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Press("Menu_FREESTYLE.StartGame");
		// Fires the ready animation's completion directly instead of waiting for a ready tap.
		Host.Press("ReadyDisplay.AnimationComplete");
		Host.Frames(100);
		Assert.DoesNotContain("AchivmentScreenLine", Host.Screen());
		// the first line raises the combo to x2
		var game = (GameDotsBox)GameManager.get.currentGame[0];
		Host.Drag(Lines(game, 3, true).First().Select(c => Host.Cell(c.x, c.y)).ToArray());
		Host.Frames(1);
		Assert.Contains("AchivmentScreenLine.text: COMBO X2", Host.Screen());
		// The line is gone once its shown time has passed.
		Host.Frames(260);
		Assert.DoesNotContain("AchivmentScreenLine", Host.Screen());
	}

	[Fact]
	public void MoneyMovesInWholeCoinsWithinLimitsAndIsSaved()
	{
		Store.get.OffsetMoneyM100(2000);
		Store.get.OffsetMoneyM100(2100);
		Assert.Equal(20, Store.get.GetMoney());
		// -5100 is not applied; -500 takes 20 down to 15.
		Store.get.OffsetMoneyM100(-5100);
		Store.get.OffsetMoneyM100(-500);
		Assert.Equal(15, Store.get.GetMoney());
		Restart();
		Assert.Equal(15, Store.get.GetMoney());
		Store.get.OffsetMoneyM100(150);
		Assert.Equal(0, Store.get.GetMoney());
	}

	[Fact]
	public void UnlocksAndPaidFlagsCountOncePerItemAndAreSaved()
	{
		Assert.False(Store.get.HaveUnlock("DOT_SHAPES"));
		// SetUnlock returns a callable that takes the item key; calling it twice still leaves one
		// unlock.
		Store.get.SetUnlock(Store.get)("DOT_SHAPES");
		Store.get.SetUnlock(Store.get)("DOT_SHAPES");
		Assert.True(Store.get.HaveUnlock("DOT_SHAPES"));
		Store.get.SetPaid(Store.get)("DOT_SHAPES");
		Store.get.SetPaid(Store.get)("DOT_SHAPES");
		Restart();
		// Two SetPaid calls count once, which is the item's maximum.
		Assert.Equal(1, Store.get.GetPaid("DOT_SHAPES"));
		Assert.True(Store.get.GetPaidMax("DOT_SHAPES"));
		// The unlock is gone after the restart.
		Assert.False(Store.get.HaveUnlock("DOT_SHAPES"));
		// Without a Store argument SetPaid returns null.
		Assert.Null(Store.get.SetPaid(null));
		// An unknown key reads as 0 paid.
		Assert.Equal(0, Store.get.GetPaid("NOT_IN_STORE"));
	}

	[Fact]
	public void DailyVideosAreCountedPerDayAndSaved()
	{
		StartOn(14);
		for (int i = 0; i < 7; i++)
			Host.Press("RewardWindow.ShowVideo");
		Host.Frames(1);
		// After seven views no more videos are allowed that day, and Reward reads 0.
		Assert.False(RewardWindow.get.VideoEnable);
		Assert.Equal(0, SessionManager.get.Reward());
		StartOn(15);
		// A new day allows videos again.
		Assert.True(RewardWindow.get.VideoEnable);
		Host.Press("RewardWindow.ShowVideo");
		Host.Press("RewardWindow.ShowVideo");
		StartOn(15);
		// After a restart on the same day the two views are still counted, by Reward and by key
		// RV.
		Assert.Equal(2, SessionManager.get.Reward());
		Assert.Equal(2, RewardWindow.get.GetKey("RV"));
	}
}
