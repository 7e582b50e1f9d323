/*
 * Plays the start's main flows by clicking what the scene draws: the intro leading to the main
 * menu, menus and the ways back, starting, pausing and ending rounds, and a scripted first run
 * through Program.Main. Time moves only through Host.Run, so each assertion follows a fixed number
 * of simulated seconds.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The start's jobs, played through the scene as a player does: click what the screen shows.
/// </summary>
public class StartTests : HostTest
{
	[Fact]
	public void MainMenuAppearsAfterTheIntro()
	{
		scene = Scene.Build();
		Host.Run(1);
		// One second in, the intro is still showing. By three seconds the main menu is drawn with
		// its buttons, a fruit count of 0 and the title sprite.
		Assert.False(Shows("play"));
		Host.Run(2);
		Assert.All(new[] { "play", "options", "trophies", "scores", "animals", "worlds", "shop", "0" }, t => Assert.True(Shows(t), t));
		Assert.Contains(Host.Drawn, d => d.Texture == "Title.Sprite.Texture");
	}

	[Fact]
	public void MenusOpenAndEscapeOrHomeGoesBack()
	{
		Start();
		// Each tuple gives a button, a text its menu shows, and whether to leave by HomeIcon or by
		// Escape. Escape on the main menu then requests quit.
		foreach (var (button, shown, home) in new[] { ("options", "quality", false), ("animals", "SELECTED", true), ("worlds", "Paradise", false), ("shop", "FRUIT BASKET", true) })
		{
			Click(button);
			Host.Run(2);
			Assert.True(Shows(shown), shown);
			if (home)
			{
				Click("HomeIcon");
			}
			else
			{
				Key(KeyCode.Escape);
			}
			Host.Run(1);
			Assert.Same(scene.MainMenu, scene.Menus.CurrentMenu);
		}
		Key(KeyCode.Escape);
		Assert.True(Host.QuitRequested);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PlayOrJumpStartsARound(bool jump)
	{
		Start();
		if (jump)
		{
			Host.ButtonDown("Jump");
			Host.RunFrame();
			Host.ButtonUp("Jump");
		}
		else
		{
			Click("play");
		}
		Host.Run(0.5f);
		// Half a second in, the hero is near x = -0.5 (to one decimal place), and later it has
		// moved past 5.
		Assert.Equal(-0.5f, HeroX, 1);
		Host.Run(2);
		Assert.True(HeroX > 5);
		Assert.True(scene.Game.IslandCollection.Count > 1);
		var distance = Distance();
		Host.Run(1);
		Assert.True(Distance() > distance);
	}

	[Fact]
	public void PauseStopsTimeUntilResumeAndMenuGoesHome()
	{
		Start();
		Click("play");
		Host.Run(3);
		Click("PauseIcon");
		Host.Run(0.5f);
		var x = HeroX;
		Host.Run(1);
		// While paused, another second leaves the hero's x exactly unchanged.
		Assert.Equal(x, HeroX);
		Assert.True(Shows("menu") && Shows("resume"));
		Click("resume");
		Host.Run(0.5f);
		Assert.True(HeroX > x);
		Click("PauseIcon");
		Host.Run(0.5f);
		Click("menu");
		Host.Run(1);
		Assert.Same(scene.MainMenu, scene.Menus.CurrentMenu);
	}

	[Fact]
	public void RoundEndsWithoutInputAndPlayAgainOrJumpRestarts()
	{
		Start();
		Click("play");
		// The first round restarts through play again, and the second through a Jump press.
		for (int n = 0; n < 2; n++)
		{
			var end = RunToTheEnd();
			Assert.All(new[] { "Distance", "Best", "Daily", "Fruit", end.GameScore + "", end.GameFruit + "" }, t => Assert.True(Shows(t), t));
			if (n == 0)
			{
				Click("play again");
			}
			else
			{
				Host.ButtonDown("Jump");
				Host.RunFrame();
			}
			Host.Run(0.5f);
			Assert.Same(scene.Game.InGameUI, scene.Menus.CurrentMenu);
			Assert.False(scene.Game.Hero.IsDead);
		}
	}

	[Fact]
	public void AScriptThatHoldsJumpGetsAFirstRunPastTheTutorial()
	{
		var script = Path.GetTempFileName();
		// Sixty repeats of holding Jump, waiting, clicking at 960,360 and waiting feed
		// Program.Main. TutorialState 0 afterwards means the tutorial was passed.
		File.WriteAllLines(script, Enumerable.Repeat(new[] { "button Jump 0.4", "wait 0.4", "click 960 360", "wait 0.3" }, 60).SelectMany(l => l));
		Program.Main(new[] { script });
		File.Delete(script);
		Assert.Equal(0, PlayerPrefs.GetInt("TutorialState", -1));
	}
}
