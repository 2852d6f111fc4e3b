using System.Collections.Generic;
using System.Linq;
using Assets.Online;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test starts on the main menu of a freshly booted game, with an empty save.
/// </summary>
public class AdventureTests : Game
{
	static Menu_ADVENTURE Adv => Menu_ADVENTURE.get;
	/// <summary>
	/// Single() throws unless exactly one game is running.
	/// </summary>
	static GameDotsBox Level => (GameDotsBox)GameManager.get.currentGame.Single();

	void Open(string pole = null)
	{
		Host.Press("Menu_MAINMENU.AdventureOpen");
		// The frames let the map open before a node is tapped.
		Host.Frames(30);
		if (pole != null)
			Node(pole);
	}

	// A tap on a node of the map, by its name (the nodes in the order of the map's data).
	internal static void Node(string name)
	{
		// A name not in the list gives index -1, so the tap names a map item that does not exist.
		Host.Command("tap Menu_ADVENTURE.mapItems." + System.Array.IndexOf(new[] { "EGY_POLE_A", "EGY_NEED_A", "EGY_NEED_K", "EGY_POLE_B" }, name) + ".button");
	}

	// The level window's start button, then the tap that closes the mission text.
	static void Start()
	{
		Host.Press("ADV_LevelsWindow.StartGame");
		Host.Frames(60);
		Host.Command("tap UIDotsBox.readyMission.BlockButton");
		Host.Frames(60);
	}

	static void DragALine()
	{
		// a line of three dots of one colour, neighbours in the 8 directions
		var line = Lines(Level, 3, true).FirstOrDefault();
		if (line != null)
			Host.Drag(line.Select(c => Host.Cell(c.x, c.y)).ToArray());
		Host.Frames(40);
	}

	// Drags lines of the board until the level is won, then lets the win window and ADV_Victory show; returns the score.
	static int Play()
	{
		Start();
		// The 40-line cap ends the loop on a board that never wins.
		for (int i = 0; i < 40 && !Level.m_Win; i++)
			DragALine();
		// The score is read as soon as the loop ends, before the 200 frames for the win windows.
		int score = (int)Level.uimanager.memoryScore.Get();
		Host.Frames(200);
		return score;
	}

	// The yes button of the confirm window, if it is open.
	static void Confirm()
	{
		// When no confirm window is open, this only passes a frame, so calling it once too often
		// does no harm.
		if (WindowsManager.get.ConformWindow.gameObject.activeSelf)
			Host.Command("press WindowsManager.ConformWindow.Conform");
		Host.Frames(1);
	}

	// The skip button of the map's upper bar, confirmed, n times.
	static void Skip(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Host.Command("press Menu_ADVENTURE.upper.Skip");
			// Called twice, so a second confirm window opened by the first is answered too.
			Confirm();
			Confirm();
		}
	}

	// Wins the five levels of pole A; returns the EXP of their scores (a tenth of each).
	internal static int CompletePoleA()
	{
		int exp = 0;
		for (int i = 0; i < 5; i++)
			exp += Play() / 10;
		// Closes the levels window, back to the map.
		Host.Escape();
		Host.Frames(30);
		return exp;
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
	public void ALockedNodeSaysHowManyStarsItNeedsInEachLanguage()
	{
		Open();
		var texts = new HashSet<string>();
		// One tap per language, moving to the next language after each, so every language's text
		// is collected once.
		for (int i = 0; i < TranslateManager.get.GetKeys().Length; i++)
		{
			Node("EGY_NEED_K");
			texts.Add(Adv.upper.consoleText.text);
			Host.Press("TranslateManager.SetNextLanguage");
		}
		// A locked need never opens the levels window.
		Assert.False(Adv.LevelsWindow.NowOpen);
		Assert.Contains("YOU NEED 1 STAR ON EVERY LEVEL BEFORE", texts);
		// As many distinct texts as languages: no two languages share a text.
		Assert.Equal(TranslateManager.get.GetKeys().Length, texts.Count);
	}

	[Fact]
	public void APoleOpensItsLevelsWindowWithTheGoal()
	{
		// a tap on the map beside the node's button only drags the map
		Open();
		Host.Command("tap Menu_ADVENTURE.mapItems.0");
		Assert.False(Adv.LevelsWindow.NowOpen);
		Node("EGY_POLE_A");
		Assert.True(Adv.LevelsWindow.NowOpen);
		Assert.Contains("Sub0.Button_text: LEVEL 1", Host.Screen());
		var screen = Host.Screen();
		// None of the pole's five levels is complete yet.
		Assert.Contains("LevelsCound_text: 0/5", screen);
		Assert.Contains("GoalText: SCORE : 50", screen);
		Assert.Contains("Button_text: LEVEL 1", screen);
	}

	[Fact]
	public void ALevelPlaysWithItsGoalAndItsLimitOnTheStarField()
	{
		Open("EGY_POLE_A");
		Start();
		Assert.Equal("EGY_POLE_A#0", Level.map.DysplayName);
		Assert.Contains("uimanager.GoalText: SCORE : 50", Host.Screen());
		Assert.Contains("uimanager.Time_text: 20", Host.Screen());
		Assert.True(Level.uimanager.starField.gameObject.activeInHierarchy);
		DragALine();
		// One dragged line spends one move of the 20.
		Assert.Contains("uimanager.Time_text: 19", Host.Screen());
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void TheMissionTextComesBeforeTheLevelAndItsVideoPlays()
	{
		Open("EGY_POLE_A");
		Host.Press("ADV_LevelsWindow.StartGame");
		Host.Frames(60);
		Assert.Contains("readyMission.MissionText: GET 50 POINTS, FOR 20 MOVES", Host.Screen());
		Assert.True(Level.takeControl);
		Host.Command("tap UIDotsBox.readyMission.BlockButton");
		Host.Frames(30);
		Assert.True(Video.get.VideoWas("C_BASE"));
		Assert.False(Level.takeControl);
	}

	[Fact]
	public void AWonLevelGivesStarsAndExpAndIsSaved()
	{
		Open("EGY_POLE_A");
		int score = Play();
		Assert.Equal(3, Adv.GetStars("EGY_POLE_A", 0));
		Assert.Contains("upper.Exp: " + score / 10 + "\n", Host.Screen());
		Assert.Contains("Button_text: LEVEL 2", Host.Screen());
		Restart();
		Assert.Equal(3, Adv.GetStars("EGY_POLE_A", 0));
		Assert.Equal("EGY_POLE_A", PlayerPrefs.GetString("LastPole"));
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ALevelIsLostWhenItsTimeRunsOut()
	{
		// Coins first, so the skip can be paid.
		Store.get.OffsetMoneyM100(1000);
		Open("EGY_POLE_A");
		Skip(1);
		Start();
		Assert.Equal("EGY_POLE_A#1", Level.map.DysplayName);
		// 3200 frames without a move, for the time to run out.
		Host.Frames(3200);
		Assert.True(Level.LOST);
		Assert.False(Level.m_Win);
		Assert.False(Adv.IsComplete("EGY_POLE_A", 1));
		Assert.False(DebugManager.ERROR);
	}

	// The third level's map carries its dots limit: the count goes down as dots fall in, the mission names it.
	[Fact]
	public void ADotsLevelCountsTheDotsLeft()
	{
		Store.get.OffsetMoneyM100(1000);
		Open("EGY_POLE_A");
		Skip(2);
		Host.Press("ADV_LevelsWindow.StartGame");
		Host.Frames(60);
		Assert.Contains("readyMission.MissionText: GET 50 POINTS, FOR 40 DOTS", Host.Screen());
		Host.Command("tap UIDotsBox.readyMission.BlockButton");
		Host.Frames(60);
		Assert.Equal("EGY_POLE_A#2", Level.map.DysplayName);
		Assert.Contains("uimanager.Time_text: 40", Host.Screen());
		DragALine();
		// A line of three dots spends three of the 40.
		Assert.Contains("uimanager.Time_text: 37", Host.Screen());
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ContinueResumesAtTheLastPole()
	{
		Open("EGY_POLE_A");
		Play();
		Restart();
		Assert.Contains("Menu_MAINMENU.Text_ContinueLeveIndex: DUNES", Host.Screen());
		Assert.DoesNotContain("ButtonAdventureContinue: disabled", Host.Screen());
		Host.Press("Menu_MAINMENU.AdventureContinue");
		Host.Frames(30);
		// Level #0 was won, so Continue opens #1.
		Assert.Equal("EGY_POLE_A#1", Level.map.DysplayName);
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ACompletePoleGivesItsBonusAndOpensTheWayAndDoor()
	{
		Open("EGY_POLE_A");
		int exp = CompletePoleA();
		Assert.True(Adv.GetComple("EGY_POLE_A"));
		Assert.Equal(3, Adv.GetMinStars("EGY_POLE_A"));
		Assert.Equal(5, Store.get.GetMoney());
		// The pole's bonus of 250 EXP comes on top of the levels' EXP.
		Assert.Equal(250 + exp, Adv.EXP);
		Assert.True(Adv.GetAllow("EGY_NEED_A"));
		Host.Frames(100);
		// After 100 frames the door's animation stands at its end.
		Assert.Equal(1f, Adv.GetComponentsInChildren<MapDoor>(true).First().animator.normalizedTime);
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ANeedIsPaidWithCoinsAndOpensTheNextPole()
	{
		Open("EGY_POLE_A");
		CompletePoleA();
		Node("EGY_NEED_A");
		Adv.LevelsWindow.UseItem();
		Confirm();
		Assert.True(Adv.GetComple("EGY_NEED_A"));
		// Paying the need cost 2 coins: 5 - 2 = 3.
		Assert.Equal(3, Store.get.GetMoney());
		Adv.LevelsWindow.BackAction();
		Host.Frames(5);
		Assert.True(Adv.GetAllow("EGY_POLE_B"));
		Assert.False(DebugManager.ERROR);
	}

	// The key is found behind the paid need EGY_NEED_A; the need EGY_NEED_K asks for it.
	[Fact]
	public void AnItemNeedStaysLockedWithoutTheItemAndOpensWithIt()
	{
		Open("EGY_POLE_A");
		CompletePoleA();
		Node("EGY_NEED_K");
		Adv.LevelsWindow.UseItem();
		// Before the paid need is opened, the key is not owned.
		Assert.Contains("MessageWindow.text: YOU DON'T HAVE [0] METROPOLIS VISITOR'S KEY", Host.Screen());
		Assert.False(Adv.GetComple("EGY_NEED_K"));
		Adv.LevelsWindow.BackAction();
		Node("EGY_NEED_A");
		Adv.LevelsWindow.UseItem();
		Confirm();
		Adv.LevelsWindow.BackAction();
		Host.Frames(5);
		Assert.True(Adv.ItemAllow("METRO_KEY"));
		Node("EGY_NEED_K");
		Adv.LevelsWindow.UseItem();
		Confirm();
		Assert.True(Adv.GetComple("EGY_NEED_K"));
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void AtMostThreeLevelsOfAPoleAreSkippedForCoins()
	{
		Store.get.OffsetMoneyM100(1000);
		Open("EGY_POLE_A");
		Skip(5);
		// Five skips were asked, but only three are counted.
		Assert.Equal(3, Adv.GetSkip("EGY_POLE_A"));
		Assert.Equal(4, Store.get.GetMoney());
		// After three skips, the fourth level is the selected one.
		Assert.Contains("Button_text: LEVEL 4", Host.Screen());
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ALevelButtonSelectsAnOpenLevelAndALockedOneRefuses()
	{
		Store.get.OffsetMoneyM100(1000);
		Open("EGY_POLE_A");
		// Level 3 is locked, so the selection stays on level 1.
		Host.Command("tap ADV_LevelsWindow.lvls.2.button");
		Assert.Contains("Button_text: LEVEL 1", Host.Screen());
		Skip(1);
		Assert.Contains("Button_text: LEVEL 2", Host.Screen());
		// A skipped level is open, so it can be selected again.
		Host.Command("tap ADV_LevelsWindow.lvls.0.button");
		Assert.Contains("Button_text: LEVEL 1", Host.Screen());
	}

	// EXP for a level up (1000) is more than short plays score: this one victory is shown as WIN_A shows it.
	[Fact]
	public void ExpGivesLevelsAndSkillPointsThatUpgradeAShape()
	{
		Open("EGY_POLE_A");
		Adv.VictoryWindow.Show("969969969", new Protection.intCS(10000), "EGY_POLE_A#0");
		Host.Frames(5);
		LEVELSUP.get.PutShapes(new Dictionary<string, int[]> { { "BOX", new[] { 10 } } });
		Adv.upper.ShowLevels();
		Assert.Contains("LevelText: LEVEL 2", Host.Screen());
		Assert.Contains("SkillPointsText: SKILL POINT 2", Host.Screen());
		LEVELSUP.get.GetComponentsInChildren<LEVELSUP_item_buttons>().First().OnButton();
		Confirm();
		// One skill point raises the shape's value by 10 %: 10 becomes 11.
		Assert.Equal(11, LEVELSUP.get.GetShape("BOX", 10));
		Assert.False(DebugManager.ERROR);
	}
}
