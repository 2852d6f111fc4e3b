using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests : Game
{
	[Fact]
	public void FreeStyleStartsALevel()
	{
		Application.logMessageReceived += (m, s, t) => Assert.True(t == LogType.Log, m);
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Press("Menu_FREESTYLE.StartGame");
		var game = (GameDotsBox)GameManager.get.currentGame.Single();
		game.uimanager.readyDispley.AnimationComplete();
		Host.Frames(100);
		Assert.False(MenuManager.get.isOpen);
		Assert.Equal(6, game.map.CellsWidth);
		Assert.NotNull(game.GRID(3, 3));
	}
}
