/*
 * Drives the game's multiplayer menus and boards end to end through Host, which presses buttons by
 * path, injects touches and drags and advances frames; the tests then assert on menu state, saved
 * session data and result windows. Most tests pick a player count from the main menu's multiplayer
 * drop-down, pass through the split-screen seat menu, and go on into free style, time challenge or
 * a tournament. The helpers FreeStyle, Play and Score carry a level from its start button, through
 * each board's ready tap, to the result window. Restart between steps checks what SessionManager
 * kept across a new start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Record = SessionManager.SessionDotBoxTimeChallangeLevelData;

public class MultiplayerTests : Game
{
	/// <summary>
	/// Builds a won record on a 6x6 board with target 500, the same size and target the leaderboard
	/// queries below pass, so these entries fall under them.
	/// </summary>
	static Record Run(string name, int time, int moves)
	{
		return new Record { PlayerName = name, m_Time = new Protection.intCS(time), m_Moves = new Protection.intCS(moves), SizeX = 6, SizeY = 6, goalTarget = 500, m_Win = true };
	}

	[Fact]
	public void SplitScreenKeepsNamesSeatsAndRotations()
	{
		// Drop-down option 3 opens four seats, so four default names are expected.
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 3);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		var split = Menu_2PLAYERS_SpleetScreen.get;
		Assert.Same(split, MenuManager.get.currentMenuState);
		Assert.Equal(new[] { "Leonardo", "Raphael", "Michelangelo", "Donatello" }, split.items.Select(i => i.nameInput.input.text));
		// The typed name should come back after the restart as PLAYER_Names[0].
		Host.Command("type Menu_2PLAYERS_SpleetScreen.items.0.nameInput Ann");
		// After the restart, this rotation is expected at PLAYERRotate[3][1], under this drop-down
		// option and this position.
		split.workParent.positions[1].SetRotation(2);
		// two drags onto taken seats (the screen's quarters) swap P1 with P3, then P3 with P2
		var seats = split.workParent.positions;
		Host.Frames(60);
		Host.Touch(seats[0].onDown.gameObject, new Vector2(270, 480), new Vector2(270, 1440));
		Host.Touch(seats[0].onDown.gameObject, new Vector2(270, 480), new Vector2(810, 480));
		// Refreshing and closing twice leaves the seat menu before the restart checks what the
		// session kept.
		Host.Press("MenuManager.RefreshWindows");
		Host.Press("MenuManager.CloseCurrent");
		Host.Press("MenuManager.CloseCurrent");
		Restart();
		Assert.Equal("Ann", SessionManager.get.MenuStates.PLAYER_Names[0]);
		Assert.Equal(2, SessionManager.get.MenuStates.PLAYERRotate[3][1]);
		// Trace: after the rename the order is Ann, Raphael, Michelangelo, Donatello. The first
		// drag swaps Ann with Michelangelo. The second, again from seat 0, swaps Michelangelo with
		// Raphael, which gives the expected list.
		Assert.Equal(new[] { "Raphael", "Michelangelo", "Ann", "Donatello" }, Menu_2PLAYERS_SpleetScreen.get.GetPlayerArray().PlayersList.Select(p => p.name));
	}

	[Fact]
	public void LeaderboardKeepsEachPlayersBestByTimeThenMoves()
	{
		// The repeated player keeps only its 40-second, 5-move run, which leads at 40 seconds on
		// fewer moves. The two 40-second, 7-move runs tie and keep their input order.
		SessionManager.get.SetGroupTimeChallangeRecord(GameType.DotsBox, Difficult.Hard, new[] { Run("Ann", 50, 9), Run("Bob", 40, 7), Run("Ann", 40, 5), Run("Cid", 40, 7) });
		// Saves everything so the restart reads the records back from storage.
		SessionManager.get.SAVE_DATA_FULL();
		Restart();
		var board = SessionManager.get.GetGroupTimeChallangeRecord(GameType.DotsBox, Difficult.Hard, 6, 6, 500);
		Assert.Equal(new[] { "Ann", "Bob", "Cid" }, board.Select(r => r.PlayerName));
		Assert.Equal(5, (int)board[0].m_Moves);
		// Another difficulty has a board of its own, which is empty here.
		Assert.Empty(SessionManager.get.GetGroupTimeChallangeRecord(GameType.DotsBox, Difficult.Easy, 6, 6, 500));
	}

	// Starts the level the menu set up and lets every player tap start; the boards then run.
	static GameDotsBox[] Play(string startButton)
	{
		Host.Press(startButton);
		Host.Frames(100);
		// One GameDotsBox per seat; the tap paths below index them in this order.
		var games = GameManager.get.currentGame.Cast<GameDotsBox>().ToArray();
		// Each board waits for its own ready tap, and all of them must be tapped before any board
		// runs.
		for (int i = 0; i < games.Length; i++)
			Host.Command("tap GameManager.currentGame." + i + ".uimanager.readyDispley.BlockButton");
		// Leaves time for the Go clip, whose event ends each board's wait.
		Host.Frames(100);
		return games;
	}

	// A free-style game for the players of drop-down option n.
	static GameDotsBox[] FreeStyle(int n)
	{
		// Option n opens n+1 seats; Continue keeps the default names and skins.
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", n);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		return Play("Menu_FREESTYLE.StartGame");
	}

	// The board's own scoring, as the blasted lines call it, and the frames until the result window.
	static void Score(GameDotsBox game, int score)
	{
		game.uimanager.AddScore(score);
		Host.Frames(200);
		// Fails if DebugManager.ERROR was set while those frames ran.
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void TimeChallengeRunIsMergedIntoTheLeaderboard()
	{
		Host.Press("Menu_MAINMENU.AdventureTimeChallange");
		// Option 2 is Hard, which the check after the restart reads back.
		Host.Choose("Menu_TIMECHALLANGE.DropDown_Difficul", 2);
		// The name is typed with extra spaces, yet both the leaderboard line and the saved record
		// hold it trimmed.
		Host.Command("type Menu_TIMECHALLANGE.Input_Name  Ann Lee ");
		var game = Play("Menu_TIMECHALLANGE.StartGame").Single();
		// CellsWidth less two is 6, the width of the leaderboard key used below.
		Assert.Equal(6, game.map.CellsWidth - 2);
		// 600 passes the 500 target of that key.
		Score(game, 600);
		Assert.IsType<WIN_T>(WindowsManager.get.WIN.currentWin);
		Host.Press("SessionManager.EscapeCloseLevels");
		// The name is the text of the first child of the first leaderboard line.
		Assert.Equal("Ann Lee", Menu_TIMECHALLANGE.get.LEADERBOADRD[0].transform.GetChild(0).GetComponent<Text>().text);
		Restart();
		Assert.Equal(Difficult.Hard, SessionManager.get.MenuStates.TC_Difficul);
		Assert.Equal("Ann Lee", SessionManager.get.GetGroupTimeChallangeRecord(GameType.DotsBox, Difficult.Hard, 6, 6, 500).Single().PlayerName);
	}

	[Theory]
	[InlineData(1), InlineData(2), InlineData(3)]
	public void SplitScreenOpensForTwoToFourPlayers(int index)
	{
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", index);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		var split = Menu_2PLAYERS_SpleetScreen.get;
		// Options 1 to 3 give two to four seats.
		Assert.Equal(index + 1, split.workParent.positions.Length);
		Assert.All(split.workParent.positions, p => Assert.NotNull(p.currentItem));
		split.items[0].skinSelector.Next();
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		Assert.Same(Menu_FREESTYLE.get, MenuManager.get.currentMenuState);
		// skin 4 steps past the unpaid skins 1-3 to skin 0
		Assert.Equal(0, SessionManager.get.MenuStates.PLAYER_DotsSkin[split.activePlayers.PlayersList[0].PTRtoGlobal]);
	}

	[Fact]
	public void FreeStyleWaitsForEveryPlayerAndRanksTheWinnerFirst()
	{
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 2);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Frames(60);
		var games = GameManager.get.currentGame.Cast<GameDotsBox>().ToArray();
		// Three boards get three distinct camera rects, one part of the screen each.
		Assert.Equal(3, games.Select(g => g.gameCamera.rect).Distinct().Count());
		Host.Command("tap GameManager.currentGame.0.uimanager.readyDispley.BlockButton");
		Host.Command("tap GameManager.currentGame.1.uimanager.readyDispley.BlockButton");
		Host.Frames(10);
		// With one board not yet ready, states[2] of the ready display stays off.
		Assert.False(games[0].uimanager.readyDispley.states[2].activeSelf);
		Host.Command("tap GameManager.currentGame.2.uimanager.readyDispley.BlockButton");
		// The last tap turns it on at once, with no frame in between.
		Assert.True(games[0].uimanager.readyDispley.states[2].activeSelf);
		// the Go clip's event ends each board's wait
		Host.Frames(100);
		Assert.All(games, g => Assert.False(g.uimanager.readyDispley.BlockButton.gameObject.activeSelf));
		// Board 1 stays below the goal with 100, board 2 wins with 600, and board 0 scores
		// nothing.
		games[1].uimanager.AddScore(100);
		Score(games[2], 600);
		var win = Assert.IsType<WIN_M>(WindowsManager.get.WIN.currentWin);
		// The winner comes first, then the order follows score: boards 2, 1 and 0 by their default
		// names.
		Assert.Equal(new[] { "Michelangelo", "Raphael", "Leonardo" }, win.winLines.Take(3).Select(l => l.Name.text));
	}

	// The first round of each of the two stages takes its map: the stage's arrow turns the table to it, then the round's map button.
	static void RoundMaps()
	{
		// s counts down from 1 to 0: the arrow on stage 1 - s turns the table to stage s, and that
		// stage's first round then takes its map.
		for (int s = 1; s >= 0; s--)
		{
			Host.Frames(100);
			Host.Command("tap Menu_TOUR_TABLE.STAGES." + (1 - s) + ".MoveState." + s);
			Host.Frames(100);
			Host.Command("tap Menu_TOUR_TABLE.STAGES." + s + ".Rounds.0.OnDownMAP");
			Host.Press("MenuManager.CloseCurrent");
		}
	}

	[Fact]
	public void TournamentPlaysEveryRoundToTheWinnerAndIsSaved()
	{
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 1);
		Host.Press("Menu_MAINMENU.AdventureFreeTournament");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		Host.Frames(100);
		// With two screens this size gives four players: two rounds of two, then a final.
		Host.Command("tap Menu_TOUR_TYPE.PlayerButtons.0");
		Host.Frames(100);
		// P1 dragged onto P4's seat: the two swap
		Host.Command("touch Menu_TOUR_NAMES.currentHighlights.0.onDown Menu_TOUR_NAMES.currentHighlights.0 Menu_TOUR_NAMES.currentHighlights.3");
		Host.Press("MenuManager.CloseCurrent");
		Host.Press("Menu_TOUR_TYPE.NextPage");
		var table = Menu_TOUR_TABLE.get;
		Assert.Equal(new[] { "Raphael", "Donatello" }, table.STAGES[0].Rounds[0].PlayerLines.Take(2).Select(l => l.Name.text));
		RoundMaps();
		// round 1: Donatello-Raphael, round 2: Michelangelo-Leonardo, final: Michelangelo-Raphael
		foreach (var winner in new[] { 1, 0, 0 })
		{
			// With no session running and the table away from the stage of the first unfinished
			// round, one StartGame press moves it there, and the press inside Play then starts the
			// round.
			if (SessionManager.get.currentSessionData == null && table.currentStage != table.tour_data.AllRounds.First(r => !r.wasComplete).StageIndex)
				Host.Press("Menu_TOUR_TABLE.StartGame");
			// The given index is the board that wins this round with 600.
			Score(Play("Menu_TOUR_TABLE.StartGame")[winner], 600);
			Host.Press("SessionManager.EscapeCloseLevels");
		}
		Assert.Same(Menu_WINNERSCREEN.get, MenuManager.get.currentMenuState);
		Assert.Equal(new[] { "Michelangelo", "Raphael" }, Menu_WINNERSCREEN.get.lines.Take(2).Select(l => l.Name.text));
		Restart();
		// The tournament is read back from key TOUR, coded and compressed, as an array whose first
		// entry is this one.
		var saved = ((TOUR_DATA[])SessionManager.get.GetData("TOUR", ScriptExtensions.Compress.CoderAndCompress))[0];
		Assert.True(saved.TourWasStart && saved.AllRounds.All(r => r.wasComplete));
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 1);
		Host.Press("Menu_MAINMENU.AdventureFreeTournament");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		// A saved tournament shows the old-game panel; CreateNewGame with confirmation switches to
		// the new-game panel.
		Assert.True(Menu_TOUR_TYPE.get.OLDGAME_OBJECT.activeSelf);
		Host.Press("Menu_TOUR_TYPE.CreateNewGame");
		Host.Command("press WindowsManager.ConformWindow.Conform");
		Assert.True(Menu_TOUR_TYPE.get.NEWGAME_OBJECT.activeSelf);
	}

	[Fact]
	public void TwelvePlayersOnFourScreensAdvanceThreeWinnersToTheFinal()
	{
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 3);
		Host.Press("Menu_MAINMENU.AdventureFreeTournament");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		Host.Frames(100);
		// PlayerButtons.1 with four screens makes twelve players.
		Host.Command("tap Menu_TOUR_TYPE.PlayerButtons.1");
		Host.Press("MenuManager.CloseCurrent");
		Host.Press("Menu_TOUR_TYPE.NextPage");
		var stages = Menu_TOUR_TABLE.get.tour_data.stage_data;
		// Three first-stage rounds feed one final.
		Assert.Equal(new[] { 3, 1 }, stages.Select(s => s.round_data.Length));
		// The final seats three players, one per first-stage round.
		Assert.Equal(3, stages[1].round_data[0].PlayersCount);
		// Each first-stage round sends its winner to its own line, 0, 1 or 2, of round 0 of the
		// next stage.
		Assert.Equal(new[] { 0, 1, 2 }, stages[0].round_data.Select(r => r.nextLineLocalPos));
		Assert.All(stages[0].round_data, r => Assert.Equal(0, r.nextLocalRound));
	}

	[Fact]
	public void FourPlayersPlayFreeStyleAndATournamentRoundOnFourScreens()
	{
		var games = FreeStyle(3);
		// each board lists the three others
		Assert.Equal(new[] { "Leonardo", "Raphael", "Michelangelo" }, ((UIDotsBox)games[3].uimanager).MultiPlayers_lines.Select(l => l.PlayerIDText.text));
		Score(games[3], 600);
		Host.Press("SessionManager.EscapeCloseLevels");
		// Returns to the main menu with the four-seat option still chosen.
		Host.Press("MenuManager.CloseCurrent");
		Host.Press("Menu_MAINMENU.AdventureFreeTournament");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		Host.Frames(100);
		Host.Command("tap Menu_TOUR_TYPE.PlayerButtons.0");
		Host.Press("MenuManager.CloseCurrent");
		Host.Press("Menu_TOUR_TYPE.NextPage");
		RoundMaps();
		Score(Play("Menu_TOUR_TABLE.StartGame")[2], 600);
		// The tournament round also opens four boards.
		Assert.Equal(4, GameManager.get.currentGame.Count);
	}

	// A touched option button lights up, in the next game as well, on every board.
	[Fact]
	public void OptionButtonsLightUpWhenTouchedInTheNextGameToo()
	{
		// A second game repeats the taps to show the lit state holds there too.
		for (int game = 0; game < 2; game++)
		{
			var games = FreeStyle(1);
			for (int i = 0; i < games.Length; i++)
			{
				Host.Command("tap GameManager.currentGame." + i + ".uimanager.OptyRotateLeft");
				Assert.All(((UIDotsBox)games[i].uimanager).OptyRotateLeft.TouchEnable, image => Assert.True(image.color.a > 0));
			}
			// Board 1 wins, which ends the game so the next one can start from the menu.
			Score(games[1], 600);
			Host.Press("SessionManager.EscapeCloseLevels");
			Host.Press("MenuManager.CloseCurrent");
		}
	}

	[Fact]
	public void PlayersReachingTheGoalTogetherAreRankedByScore()
	{
		var games = FreeStyle(1);
		// Both boards pass the goal, and board 0 does so first, yet board 1's higher score makes
		// it the winner.
		games[0].uimanager.AddScore(600);
		Score(games[1], 700);
		Assert.True(games[1].m_Win);
		Assert.False(games[0].m_Win);
	}

	// Seat 0 of two faces a side (rotation 3): its board is seen turned, a row runs down the screen, and the point that
	// `board` prints for each cell takes a drag across a line.
	[Fact]
	public void ATurnedSeatSeesItsBoardTurnedAndDragsOnThePrintedPoints()
	{
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 1);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		var game = Play("Menu_FREESTYLE.StartGame")[0];
		// Neighbours along a row share a screen x to one decimal, so the row runs down the screen.
		Assert.Equal(Host.Cell(1, 1).x, Host.Cell(2, 1).x, 1);
		// Board prints the top map row first, so row index CellsHeight-1-y. Each cell is token
		// x+2, whose '@' and ',' parts give screen x and y.
		var rows = Host.Board(0).Split('\n');
		var points = Lines(game, 3, true).First().Select(c => rows[game.map.CellsHeight - 1 - c.y].Split(' ')[c.x + 2].Split('@', ','));
		Host.Drag(points.Select(p => new Vector2(float.Parse(p[1]), float.Parse(p[2]))).ToArray());
		Host.Frames(60);
		// A line of three scores 9.
		Assert.Equal(9, game.uimanager.memoryScore.Get());
	}

	[Fact]
	public void TheLastPlayerGetsTwentySecondsOfLastChance()
	{
		var games = FreeStyle(1);
		games[1].uimanager.AddScore(300);
		// With board 1 out, board 0 is the last player.
		games[1].LOST = true;
		Host.Frames(50);
		// The last-chance countdown starts at 20 and reads 18 after 50 frames.
		Assert.Equal("18", GoalManager.get.TimeLeft);
		Host.Frames(1000);
		// Once the time runs out, board 1, whose 300 beats board 0's 0, is the only board showing
		// its win.
		Assert.Same(games[1], GameManager.get.currentGame.Single(g => g.uimanager.WIN.activeSelf));
	}
}
