using UnityEngine;
using Xunit;

public class MainMenuTests : Game
{
	[Fact]
	public void BootsToTheMainMenu()
	{
		Assert.Contains("menu: Menu_MAINMENU", Host.Screen());
		Assert.False(Application.quitRequested);
	}
}
