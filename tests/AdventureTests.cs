using System.Linq;
using Assets.Online;
using UnityEngine;
using Xunit;

public class AdventureTests : Game
{
	static Menu_ADVENTURE Adv => Menu_ADVENTURE.get;

	void Open(string pole = null)
	{
		Host.Press("Menu_MAINMENU.AdventureOpen");
		Host.Frames(30);
		if (pole != null)
			Host.Press("Menu_ADVENTURE.CallLevelWindow", pole);
	}

	// What WIN_A does once a level is won: stars as "969" (kept) or "696" (lost) per star.
	static void Win(int level, string stars = "969969969", int score = 3000)
	{
		Adv.VictoryWindow.Show(stars, new Protection.intCS(score), "EGY_POLE_A#" + level);
		Host.Frames(5);
	}

	// The yes button of the confirm window, if it is open.
	static void Confirm()
	{
		if (WindowsManager.get.ConformWindow.gameObject.activeSelf)
			WindowsManager.get.ConformWindow.Conform();
		Host.Frames(1);
	}

	static void CompletePoleA()
	{
		for (int i = 0; i < 3; i++)
			Win(i);
		Host.Escape();
		Host.Frames(30);
	}

	[Fact]
	public void TheMapOpensWithTheFirstPoleOnly()
	{
		Open();
		Assert.Contains("menu: Menu_ADVENTURE", Host.Screen());
		Assert.Contains("EGY_POLE_A.levelName: DUNES", Host.Screen());
		Assert.True(Adv.GetAllow("EGY_POLE_A"));
		Assert.False(Adv.GetAllow("EGY_NEED_A"));
		Assert.False(Adv.GetAllow("EGY_POLE_B"));
	}

	[Fact]
	public void APoleOpensItsLevelsWindowWithTheGoal()
	{
		Open("EGY_POLE_A");
		Assert.True(Adv.LevelsWindow.NowOpen);
		var screen = Host.Screen();
		Assert.Contains("LevelsCound_text: 0/3", screen);
		Assert.Contains("GoalText: SCORE : 300", screen);
		Assert.Contains("Button_text: LEVEL 1", screen);
	}

	[Fact]
	public void AVictoryGivesStarsAndExpAndIsSaved()
	{
		Open("EGY_POLE_A");
		Win(0, "969969696");
		Assert.Equal(2, Adv.GetStars("EGY_POLE_A", 0));
		Assert.Equal(300, Adv.EXP);
		Restart();
		Assert.Equal(2, Adv.GetStars("EGY_POLE_A", 0));
		Assert.True(PlayerPrefs.HasKey("ADV"));
	}

	[Fact]
	public void ACompletePoleGivesItsBonusAndOpensTheWayAndDoor()
	{
		Open("EGY_POLE_A");
		CompletePoleA();
		Assert.True(Adv.GetComple("EGY_POLE_A"));
		Assert.Equal(3, Adv.GetMinStars("EGY_POLE_A"));
		Assert.Equal(5, Store.get.GetMoney());
		Assert.Equal(3 * 300 + 100, Adv.EXP);
		Assert.True(Adv.GetAllow("EGY_NEED_A"));
		Host.Frames(100);
		Assert.Equal(1f, Adv.GetComponentsInChildren<MapDoor>(true).First().animator.normalizedTime);
	}

	[Fact]
	public void ANeedIsPaidWithCoinsAndOpensTheNextPole()
	{
		Open("EGY_POLE_A");
		CompletePoleA();
		Host.Press("Menu_ADVENTURE.CallLevelWindow", "EGY_NEED_A");
		Adv.LevelsWindow.UseItem();
		Confirm();
		Assert.True(Adv.GetComple("EGY_NEED_A"));
		Assert.Equal(3, Store.get.GetMoney());
		Adv.LevelsWindow.BackAction();
		Host.Frames(5);
		Assert.True(Adv.GetAllow("EGY_POLE_B"));
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void LevelsAreSkippedForCoinsUpToTheLast()
	{
		Store.get.OffsetMoneyM100(1000);
		Open("EGY_POLE_A");
		for (int i = 0; i < 4; i++)
		{
			Adv.upper.Skip();
			Confirm();
			Confirm();
		}
		Assert.Equal(2, Adv.GetSkip("EGY_POLE_A"));
		Assert.Equal(6, Store.get.GetMoney());
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ExpGivesLevelsAndSkillPointsThatUpgradeAShape()
	{
		Open("EGY_POLE_A");
		CompletePoleA();
		LEVELSUP.get.PutShapes(new System.Collections.Generic.Dictionary<string, int[]> { { "BOX", new[] { 10 } } });
		Adv.upper.ShowLevels();
		Assert.Contains("LevelText: LEVEL 2", Host.Screen());
		Assert.Contains("SkillPointsText: SKILL POINT 2", Host.Screen());
		LEVELSUP.get.GetComponentsInChildren<LEVELSUP_item_buttons>().First().OnButton();
		Confirm();
		Assert.Equal(11, LEVELSUP.get.GetShape("BOX", 10));
		Assert.False(DebugManager.ERROR);
	}
}
