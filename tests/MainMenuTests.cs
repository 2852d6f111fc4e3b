/*
 * Drives the game from the state it boots in through main-menu buttons and a logged error, then
 * checks the menus, PlayerPrefs keys and quit flag that result. Several tests call Restart and
 * check that the menu shows again what was set before it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MainMenuTests : Game
{
	[Fact]
	public void BootsToTheMainMenu()
	{
		Assert.True(MainManager.get.C_ACTIVATE);
		Assert.Same(Menu_MAINMENU.get, MenuManager.get.currentMenuState);
		Assert.Equal("EXIT", MenuManager.get.ButtonExitText.text);
		// The player-count drop-down has these four options in this order, so index 2 chosen below
		// is "3 PLAYERS" and index 3 is "4 PLAYERS".
		Assert.Equal(new[] { "1 PLAYER", "2 PLAYERS", "3 PLAYERS", "4 PLAYERS" }, Menu_MAINMENU.get.DropMultyPlayer.dropDown.options.Select(o => o.text));
		Assert.False(Menu_MAINMENU.get.ButtonAdventureContinue.interactable);
		Assert.True(Menu_MAINMENU.get.sopHighObj.activeSelf);
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void PlayerCountSwitchesTheModes()
	{
		// Index 2 is "3 PLAYERS": with it the tournament button is enabled and the time challenge
		// button is disabled.
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 2);
		Assert.True(Menu_MAINMENU.get.ButtonTournament.interactable);
		Assert.False(Menu_MAINMENU.get.ButtonTimeChallange.interactable);
	}

	[Fact]
	public void SoundAndMusicSettingsAreKeptAndObeyed()
	{
		Host.Press("SetupButtons.SwitchSound");
		Host.Press("SetupButtons.SwitchMusic");
		// Each switch is pressed once from its boot state, so both turn off; the sound value is
		// checked before Restart and the music value only after it.
		Assert.Equal(0, PlayerPrefs.GetInt("SET_sound"));
		Assert.False(SoundManager.get.EnableSound);
		Assert.True(SetupButtons.get.MusicOff.activeSelf);
		Restart();
		Assert.False(SoundManager.get.EnableSound);
		Assert.Equal(0, PlayerPrefs.GetInt("SET_music"));
	}

	[Fact]
	public void LanguageButtonTranslatesAndIsRemembered()
	{
		Host.Press("TranslateManager.SetNextLanguage");
		// One press moves from the boot language to FR, and the exit button's text and
		// TextManager's strings change with it.
		Assert.Equal("FR", PlayerPrefs.GetString("lang"));
		Assert.Equal("QUITTER", MenuManager.get.ButtonExitText.text);
		Assert.Equal("1 JOUEUR", TextManager.get.PLAYER1);
		Restart();
		Assert.Equal("QUITTER", MenuManager.get.ButtonExitText.text);
	}

	[Fact]
	public void EscapeClosesTheOpenWindow()
	{
		Host.Press("SetupButtons.Open");
		Assert.True(SetupButtons.get.open);
		Host.Escape();
		Assert.False(SetupButtons.get.open);
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void BackOnTheMainMenuSavesAndQuitsAndTheNextStartLoads()
	{
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 3);
		// Index 3 ("4 PLAYERS") is chosen so the drop-down's value after Restart shows that the
		// session was saved when the main menu closed and quit was requested.
		Host.Press("MenuManager.CloseCurrent");
		Assert.True(Application.quitRequested);
		Assert.True(PlayerPrefs.HasKey("SessionData"));
		Restart();
		Assert.Equal(3, Menu_MAINMENU.get.DropMultyPlayer.dropDown.value);
	}

	[Fact]
	public void ACommandNamingWhatIsNotThereSaysSoAndGoesOn()
	{
		var said = new StringWriter();
		// The "not found" lines are captured through Host.Out and it is set back to the console in
		// finally, so a failed assert does not leave later tests writing into this StringWriter.
		Host.Out = said;
		try
		{
			Assert.True(Host.Command("press ReadyDisplay.StartClick"));
			Assert.True(Host.Command("tap Menu_TOUR_TABLE.STAGES.5"));
			Assert.Equal("not found: ReadyDisplay\nnot found: Menu_TOUR_TABLE.STAGES\n", said.ToString());
		}
		finally
		{
			Host.Out = Console.Out;
		}
	}

	// A scene without a graphic raycaster: the input that a menu's move blocks comes back when the move ends.
	[Fact]
	public void ATapAfterAMenuMoveOpensTheMapsWithoutAGraphicRaycaster()
	{
		MainManager.get.graphicRaycaster = null;
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Frames(60);
		Host.Command("tap Menu_FREESTYLE.mapSelector.buttonOverride");
		Host.Frames(30);
		Assert.True(Menu_MAPSELECT.get.gameObject.activeInHierarchy);
	}

	[Fact]
	public void AnErrorShowsTheErrorWindowAndQuits()
	{
		// A logged error alone sets the ERROR flag, fills the error window with ErrorText and
		// requests quitting, with no menu action in between.
		Debug.LogError("broken");
		Assert.True(DebugManager.ERROR);
		Assert.Equal(TextManager.get.ErrorText, DebugManager.get.windowText.text.text);
		Assert.True(Application.quitRequested);
	}
}
