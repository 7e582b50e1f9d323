/*
 * Scene-level tests that start the full game through HostTest, drive it with clicks, keys and host
 * time, and read back what was drawn, the unlock state and the saved preferences. Open seeds the
 * fruit balance, starts the game and opens one menu. Restart quits, loads the preferences the game
 * wrote to its file and starts again, so a test can check that a choice lasts to the next start.
 * Tests cover selecting, buying and upgrading animals, an animal tied to a store product, the
 * end-screen upgrade link, world themes, option toggles and the credits cards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The animal list, the worlds and the options, played through the scene as a player does.
/// </summary>
public class MenuTests : HostTest
{
	UnlocksManager Unlocks => scene.Game.UnlocksManager;

	/// <summary>
	/// Matches by object name; Single throws if no animal or more than one animal has that name.
	/// </summary>
	UnlockAnimal Animal(string name) => Unlocks.Animals.Single(a => a.name == name);

	/// <summary>
	/// The next start: the scene cleared and built again from what the game saved to the PlayerPrefs file.
	/// </summary>
	void Restart()
	{
		// Quit comes before the file is read, and Reset clears the host before the saved values
		// are set again.
		Host.Quit();
		var saved = JsonDocument.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("DORDETEC_PREFS")));
		Host.Reset();
		foreach (var pref in saved.RootElement.EnumerateObject())
		{
			// JSON numbers go back as ints and any other value as a string; GetString throws for
			// kinds other than string and null, so the file is expected to hold only numbers and
			// strings.
			if (pref.Value.ValueKind == JsonValueKind.Number)
			{
				PlayerPrefs.SetInt(pref.Name, pref.Value.GetInt32());
			}
			else
			{
				PlayerPrefs.SetString(pref.Name, pref.Value.GetString());
			}
		}
		Start(false);
	}

	void Open(string menu, int fruit)
	{
		// The balance is written to the prefs before Start so the game starts with it.
		PlayerPrefs.SetInt(UnlocksManager.FruitCurrencyKey, fruit);
		Start();
		Click(menu);
		Host.Run(2);
	}

	[Fact]
	public void AnimalListMovesTheSelectionAndChoosingSelectsTheHeroForGood()
	{
		// With Rabbit unlocked through its pref, padlocks are expected on all animals but two.
		PlayerPrefs.SetInt("Unlocks.Animals.Rabbit", 1);
		Open("animals", 0);
		Assert.All(Unlocks.Animals, a => Assert.True(Shows(a.name), a.name));
		Assert.Equal(Unlocks.Animals.Length - 2, Host.Drawn.Count(d => d.Texture == "PadlockImage"));
		Assert.True(Shows("Tough and cheerful.") && Shows("SELECTED"));
		// The right arrow moves the selection to the next animal, whose description replaces the
		// previous one.
		Key(KeyCode.RightArrow);
		Host.Run(1);
		Assert.True(Shows("Quick on its feet.") && Shows(" SELECT "));
		Assert.False(Shows("Tough and cheerful."));
		Key(KeyCode.Return);
		Host.Run(0.5f);
		Assert.True(Shows("SELECTED"));
		Assert.Equal("Rabbit", scene.Game.Hero.name);
		// Frog's description shows, yet the restart below still finds Rabbit as the hero.
		Click("Frog");
		Host.Run(1);
		Assert.True(Shows("Born to skip."));
		Restart();
		Assert.Equal("Rabbit", scene.Game.Hero.name);
	}

	[Fact]
	public void LockedAnimalAsksToSpendFruitOrOpensTheShop()
	{
		Open("animals", 300);
		var rabbit = Animal("Rabbit");
		Click("Rabbit");
		Host.Run(1);
		// Refusing keeps 300 fruit and leaves Rabbit locked; accepting spends 250, leaving 50, and
		// also unlocks, selects and saves it.
		foreach (var answer in new[] { "no", "yes" })
		{
			Click("250");
			Host.Run(1);
			Assert.True(Shows("spend 250 fruit for Rabbit?"));
			Click(answer);
			Host.Run(1);
			Assert.Equal(answer == "yes", rabbit.Unlocked);
			Assert.Equal(answer == "yes" ? 50 : 300, Unlocks.FruitCurrency);
		}
		Assert.True(Shows("SELECTED"));
		Assert.Equal("Rabbit", scene.Game.Hero.name);
		Assert.Equal(1, PlayerPrefs.GetInt("Unlocks.Animals.Rabbit", 0));
		Assert.Equal("Rabbit", PlayerPrefs.GetString(UnlocksManager.CurrentAnimalPrefsKey, ""));
		Click("Frog");
		Host.Run(1);
		// Frog costs 500, more than the 50 left, so the dialog offers the shop instead.
		Click("500");
		Host.Run(1);
		Assert.True(Shows("You need 500 fruit for Frog."));
		Click("shop");
		Host.Run(1);
		Assert.IsType<ShopMenu>(scene.Menus.CurrentMenu);
		Assert.False(Animal("Frog").Unlocked);
	}

	[Fact]
	public void UpgradesConfirmThenSpendUpToMaxLevelAndReachTheNextHero()
	{
		// Pig starts with its Hearts upgrade at level 3, keyed by animal and path name.
		PlayerPrefs.SetInt("Unlocks.Animals.Pig.Upgrade.Hearts", 3);
		Open("animals", 250);
		var pig = Animal("Pig");
		Click("PURCHASED");
		Host.Run(1);
		Assert.Equal(new[] { 3, 0, 0 }, pig.UpgradeLevels);
		// The next upgrade costs 100 of the 250, and nothing is spent until confirm.
		Click("100");
		Host.Run(0.5f);
		Assert.True(Shows("confirm"));
		Assert.Equal(250, Unlocks.FruitCurrency);
		Click("confirm");
		Host.Run(0.5f);
		Assert.Equal(new[] { 3, 0, 1 }, pig.UpgradeLevels);
		Assert.Equal(150, Unlocks.FruitCurrency);
		// Speed's next level costs 200, more than the 150 left.
		Click("200");
		Host.Run(0.5f);
		Assert.True(Shows("You need 200 fruit for Speed."));
		Click("ok");
		Host.Run(0.5f);
		Click("HomeIcon");
		Host.Run(1);
		Click("play");
		Host.Run(1);
		// The hero spawned for play carries the upgraded values.
		Assert.Equal(6, scene.Game.Hero.HPMax);
		Assert.Equal(8.5f, scene.Game.Hero.Features.RunSpeedMax);
	}

	[Fact]
	public void PurchasableAnimalIsUnavailableWithoutItsProductAndStaysLocked()
	{
		// Even with 10000 fruit, Lion is not unlocked and no fruit is spent; the list stays open.
		Open("animals", 10000);
		Click("Lion");
		Host.Run(1);
		Click("Unavailable");
		Host.Run(1);
		Assert.False(Animal("Lion").Unlocked);
		Assert.Equal(10000, Unlocks.FruitCurrency);
		Assert.IsType<AnimalSelectListMenu>(scene.Menus.CurrentMenu);
	}

	[Fact]
	public void EndScreenUpgradesOpensTheListAndMarksAffordableUpgrades()
	{
		Start();
		Click("play");
		// The first round ends with no fruit, the second after a balance of 100; the info icon is
		// drawn only in the round where 100 or more is held.
		foreach (var affordable in new[] { false, true })
		{
			if (affordable)
			{
				Unlocks.FruitCurrency = 100;
				Click("play again");
			}
			RunToTheEnd();
			Assert.Equal(affordable, Unlocks.FruitCurrency >= 100);
			Assert.Equal(affordable, Host.Drawn.Any(d => d.Texture == "InfoIcon"));
		}
		Click("upgrades");
		Host.Run(1);
		Assert.IsType<AnimalSelectListMenu>(scene.Menus.CurrentMenu);
	}

	[Fact]
	public void WorldsSpendOrTooPoorAndAChosenThemeFlashesAppliesAndSaves()
	{
		Open("worlds", 1500);
		// Centres of the two padlocks drawn; the dialogs show index 0 is Autumn and index 1 is
		// Winter.
		var padlocks = Host.Drawn.Where(d => d.Texture == "Padlock.Sprite.Texture").Select(d => d.Rect.center).ToArray();
		Assert.Equal(2, padlocks.Length);
		Host.Click(padlocks[1].x, padlocks[1].y);
		Host.Run(1);
		Assert.True(Shows("You need 3000 fruit for Winter."));
		Click("ok");
		Host.Run(1);
		var themes = Object.FindObjectOfType<ThemeManager>();
		Assert.Equal("Paradise", themes.CurrentTheme.Name);
		// Of the 1500 fruit, Autumn's 1000 is affordable and leaves 500, while Winter's 3000 is
		// not.
		Host.Click(padlocks[0].x, padlocks[0].y);
		Host.Run(1);
		Assert.True(Shows("spend 1000 fruit for Autumn?"));
		Click("yes");
		// At 0.1 s after the choice, the flash is still drawn with some opacity.
		Host.Run(0.1f);
		Assert.Contains(Host.Drawn, d => d.Texture == "ThemeChangeFlashTexture" && d.Alpha > 0);
		Host.Run(1);
		var autumn = themes.CurrentTheme;
		Assert.Equal("Autumn", autumn.Name);
		Assert.True(Shows("Autumn"));
		Assert.Equal(500, Unlocks.FruitCurrency);
		Assert.Equal("Autumn", PlayerPrefs.GetString("ThemeManager.CurrentTheme", ""));
		// Each themed part of the scene now holds the chosen theme's own objects.
		Assert.Same(autumn.Water, themes.Water.Water.Config);
		Assert.Same(autumn.Backdrop, themes.Backdrop.Config);
		Assert.Same(autumn.Biomes, scene.Game.Composer.Biomes);
		Assert.Same(autumn.Biomes[0], themes.IslandsToChange[0].Biome);
		Assert.Same(autumn.Textures.WindowFrame, themes.WindowFrameStyle.Style.normal.background);
		Assert.Equal(1, Host.Drawn.Count(d => d.Texture == "Padlock.Sprite.Texture"));
	}

	[Fact]
	public void OptionTogglesTakeEffectAndAreRestoredOnTheNextStart()
	{
		Start();
		// Run 0 turns all four toggles off and restarts; run 1 makes no clicks, so passing the
		// same checks shows the states came back from the saved prefs.
		for (int run = 0; run < 2; run++)
		{
			Click("options");
			Host.Run(2);
			if (run == 0)
			{
				Assert.All(new[] { "QualityHighIcon", "VibrationOnIcon", "MusicOnIcon", "SoundOnIcon" }, t => Assert.Contains(Host.Drawn, d => d.Texture == t));
				foreach (var toggle in new[] { "quality", "vibration", "music", "sound" })
				{
					Click(toggle);
					Host.Run(0.5f);
				}
			}
			Assert.All(new[] { "QualityLowIcon", "VibrationOffIcon", "MusicOffIcon", "SoundOffIcon" }, t => Assert.Contains(Host.Drawn, d => d.Texture == t));
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			// With vibration off, the call does not reach the host.
			VibrationManager.Instance.Vibrate();
			Assert.Equal(0, Host.Vibrations);
			Assert.True(Object.FindObjectOfType<MusicPlayer>().GetComponent<AudioSource>().mute);
			Assert.Equal(0, AudioListener.volume);
			if (run == 0)
			{
				Restart();
			}
		}
	}

	[Fact]
	public void OptionCardsScrollByThemselvesAndByDraggingAndBadgesOpenLinks()
	{
		Start();
		Click("options");
		// A text counts as on screen when its rect's centre x lies between 0 and 1280.
		bool OnScreen(string text) => Scene.Find(text).Value.center.x is > 0 and < 1280;
		Host.Run(5);
		Assert.True(OnScreen("Made by a small team") && !OnScreen("Songs by our composer"));
		Host.Run(2);
		Assert.True(OnScreen("Songs by our composer") && !OnScreen("Made by a small team"));
		// Dragging 500 pixels to the right brings the earlier card back.
		Host.MouseDown(640, 300);
		Host.RunFrame();
		Host.MouseMove(1140, 300);
		Host.RunFrame();
		Host.MouseUp(1140, 300);
		Host.Run(1);
		Assert.True(OnScreen("Made by a small team") && !OnScreen("Songs by our composer"));
		Click("Website.Normal.Texture");
		Assert.Equal(new[] { "https://example.com/" }, Host.OpenedUrls);
	}
}
