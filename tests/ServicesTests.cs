/*
 * Plays the game's use of the SDK through the built scene: the shop and store, interstitial
 * timing, vibration on a hit, sign-in with score posting and sharing, and progress that must
 * survive into a fresh start. Tests whose SDK has to read resources or PlayerPrefs anew run their
 * body through InNewRun, which loads new copies of the assemblies into a separate
 * AssemblyLoadContext and calls the named method by reflection. Input goes through Click and
 * ClickShown on what the host last drew, and Host.Run between steps lets menus and fake delays
 * settle.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using DORDETEC;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The shop and store, game services, ads, sharing, vibration and saved progress, played through the scene.
/// </summary>
public class ServicesTests : HostTest
{
	/// <summary>
	/// Runs a method of this class in a new run of the game: fresh copies of the engine, the game and these
	/// tests, loaded beside the running ones, so the SDK reads its resources and PlayerPrefs its file anew.
	/// An instance method gets a new test (the usual setup); a static one starts from nothing, as the start does.
	/// </summary>
	static object InNewRun(string method)
	{
		// The context is named after the method, and the four assemblies are loaded from the test
		// output folder into it, so their static state is apart from the running copies.
		var run = new AssemblyLoadContext(method);
		foreach (var name in new[] { "UnityEngine", "DORDETEC", "Play", "Tests" })
		{
			run.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
		}
		var type = run.LoadFromAssemblyName(new AssemblyName("Tests")).GetType(nameof(ServicesTests));
		// Both binding flags are given so private helpers are found. For an instance method the
		// class is constructed, which runs the HostTest constructor inside the new run.
		var call = type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
		return call.Invoke(call.IsStatic ? null : Activator.CreateInstance(type), null);
	}

	/// <summary>
	/// Clicks the text or texture drawn whole on the screen (the shop draws its neighbour windows off it too).
	/// </summary>
	static void ClickShown(string name)
	{
		// Single fails unless the item is drawn exactly once fully on screen, and the bounds
		// filter skips the neighbour windows drawn off it. The second of running afterwards lets
		// the click take effect.
		var rect = Host.Drawn.Single(d => (d.Text == name || d.Texture == name) && d.Rect.xMin >= 0 && d.Rect.xMax <= Screen.width).Rect;
		Host.Click(rect.center.x, rect.center.y);
		Host.Run(1);
	}

	EndGameUI_New PlayToTheEnd()
	{
		Click("play");
		return RunToTheEnd();
	}

	[Fact]
	public void FruitCounterOpensTheShopWhereNothingCanBeBought()
	{
		Start();
		Click("PlusButton");
		Host.Run(2);
		Assert.IsType<ShopMenu>(scene.Menus.CurrentMenu);
		Assert.All(new[] { "basket", "truck", "doubler", "unlimited", "FRUIT BASKET", "A basket full of fruit." }, t => Assert.True(Shows(t), t));
		Assert.DoesNotContain(Host.Drawn, d => d.Texture == "BuyIcon" || d.Text == "OWNED" || d.Text?.StartsWith("$") == true);
	}

	[Fact]
	public void StoreWithTheGameProductsSellsFruitDoublerUnlimitedFruitAndTheLion() => InNewRun(nameof(BuyEverything));

	void BuyEverything()
	{
		// The config is registered before Start in this new run, so Shopping reads the game's
		// product ids instead of the test ones.
		var config = new GameObject("ShoppingConfig").AddComponent<ShoppingConfig>();
		config.Products = new[] { "fruit_small", "fruit_large", "fruit_doubler", "unlimited_fruit", "animal_lion" }
			.Select(id => new ShoppingConfig.Product { ProductId = id, IsConsumable = id == "fruit_small" || id == "fruit_large" }).ToArray();
		Host.RegisterResource("DORDETEC/ShoppingConfig", config);
		// With a delay of 10 the store is still loading when the shop opens, so it shows the
		// connect message. Setting the delay to 0 and running 6 s more lets the products appear.
		Shopping.FakeDelay = 10;
		Start();
		var unlocks = scene.Game.UnlocksManager;
		Click("PlusButton");
		Host.Run(2);
		Assert.True(Shows("Can't connect to store"));
		Shopping.FakeDelay = 0;
		Host.Run(6);
		Assert.True(Shows("FAKE NAME OF FRUIT_SMALL") && Shows("$12.34"));
		ClickShown("BuyIcon");
		Assert.Equal(2500, unlocks.FruitCurrency);

		ClickShown("doubler");
		ClickShown("BuyIcon");
		Assert.True(Shows("OWNED") && Shows("Item purchased!"));
		// With the doubler owned, 10 gathered fruit add 20: 2500 + 20 = 2520.
		unlocks.AddFruitCurrency(10, UnlocksManager.FruitIncomeDomains.Gathered);
		Assert.Equal(2520, unlocks.FruitCurrency);

		Click("HomeIcon");
		Host.Run(1);
		Click("animals");
		Host.Run(2);
		Click("Lion");
		Host.Run(1);
		Click("Buy $12.34");
		Host.Run(1);
		Assert.True(unlocks.Animals.Single(a => a.name == "Lion").Unlocked);

		Click("PlusButton");
		Host.Run(2);
		ClickShown("unlimited");
		ClickShown("BuyIcon");
		// With unlimited fruit the infinite icon shows, and unlocking the monkey then leaves the
		// count at 2520.
		Assert.Contains(Host.Drawn, d => d.Texture == "InfiniteFruitIcon");
		Click("HomeIcon");
		Host.Run(1);
		Click("animals");
		Host.Run(2);
		Click("Monkey");
		Host.Run(1);
		Click(" UNLOCK ");
		Host.Run(1);
		Assert.True(unlocks.Animals.Single(a => a.name == "Monkey").Unlocked);
		Assert.Equal(2520, unlocks.FruitCurrency);

		Click("HomeIcon");
		Host.Run(1);
		Click("play");
		Host.Run(1);
		// After a purchase, play skips the ad and goes straight to the in-game UI.
		Assert.Contains("Ad not shown because a purchase has been made.", Host.Log);
		Assert.Same(scene.Game.InGameUI, scene.Menus.CurrentMenu);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void InterstitialComesAfterEnoughPlaysAndTimeAndTapOrJumpGoesOn(bool jump)
	{
		// Starting from 2 recorded attempts the loop plays rounds 3 to 5. Only round 4 shows the
		// interstitial, and round 5 is refused because too little time has passed since it.
		PlayerPrefs.SetInt("AdAttempts", 2);
		Start();
		for (int play = 3; play <= 5; play++)
		{
			Click("play");
			Host.Run(1);
			Assert.Equal(play == 4, Shows("Tap to break free!"));
			if (play == 4)
			{
				Assert.Contains(Host.Log, l => l.StartsWith("Ads would show interstitial"));
				if (jump)
				{
					Host.ButtonDown("Jump");
					Host.RunFrame();
					Host.ButtonUp("Jump");
				}
				else
				{
					Host.Click(640, 360);
				}
				Host.Run(1);
			}
			Assert.Same(scene.Game.InGameUI, scene.Menus.CurrentMenu);
			Click("PauseIcon");
			Host.Run(0.5f);
			Click("menu");
			Host.Run(1);
		}
		Assert.Contains("Ad not shown because not enough time has passed since the last ad was shown.", Host.Log);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void HitVibratesUnlessVibrationIsOff(int off)
	{
		// 1 mutes vibration and 0 does not. Seven seconds without input ends in the hero's death,
		// which vibrates only when vibration is not muted.
		PlayerPrefs.SetInt("Vibration.IsMuted", off);
		Start();
		Click("play");
		Host.Run(7);
		Assert.True(scene.Game.Hero.IsDead);
		Assert.Equal(off == 0, Host.Vibrations > 0);
	}

	[Fact]
	public void SignInEnablesTrophiesAndScoresPostsTheScoreAndEndScreenShares() => InNewRun(nameof(SignInAndShare));

	void SignInAndShare()
	{
		Start();
		// The login button is there both on the main menu and on the end screen, and while signed
		// out no score is stored. Signing in from the end screen posts that round's score.
		Assert.Contains(Host.Drawn, d => d.Texture == "LoginButtonGameCenter");
		var end = PlayToTheEnd();
		Assert.Contains(Host.Drawn, d => d.Texture == "LoginButtonGameCenter");
		Assert.False(PlayerPrefs.HasKey("DORDETEC.Gaming.Fake.Leaderboard.Main.Score"));
		Click("LoginButtonGameCenter");
		Host.Run(Gaming.FakeDelay + 0.5f);
		Assert.Equal(end.GameScore, PlayerPrefs.GetInt("DORDETEC.Gaming.Fake.Leaderboard.Main.Score"));
		Assert.Single(Host.Drawn, d => d.Texture == "FacebookIcon");
		Click("FacebookIcon");
		Click("TwitterIcon");
		Click("trophies");
		Click("scores");
		Click("HomeIcon");
		Host.Run(1);
		Assert.DoesNotContain(Host.Drawn, d => d.Texture == "LoginButtonGameCenter");
		Click("trophies");
		Click("scores");
		// Trophies and scores are clicked once on the end screen and once on the main menu, so
		// each UI is logged twice.
		Assert.Equal(2, Host.Log.Count(l => l.StartsWith("Gaming would show achievements UI")));
		Assert.Equal(2, Host.Log.Count(l => l.StartsWith("Gaming would show leaderboard UI for 'Main'")));
		// The share texts carry the round's score, percent-encoded, with the hashtag "#Pig" sent
		// as %23Pig.
		Assert.Contains($"description=Pig%20dashed%20through%20{end.GameScore}m%20of%20Paradise", new Uri(Host.OpenedUrls[0]).Query);
		Assert.Contains($"text=Scored%20{end.GameScore}%20with%20%23Pig&url=", new Uri(Host.OpenedUrls[1]).Query);
	}

	/// <summary>
	/// What the game keeps between runs, as the scene shows it.
	/// </summary>
	static string[] Progress(Scene scene)
	{
		// Each entry turns one group of saved values into a string, so two runs can be compared
		// element by element.
		var unlocks = scene.Game.UnlocksManager;
		var social = Object.FindObjectOfType<Social>();
		return new[]
		{
			unlocks.FruitCurrency + " " + unlocks.FruitLifetimeTotal,
			string.Join(" ", unlocks.Animals.Concat<Unlock>(unlocks.Themes).Where(u => u.Unlocked).Select(u => u.name)),
			string.Join(" ", unlocks.Animals.SelectMany(a => a.UpgradeLevels)),
			scene.Game.GetSelectedStartAnimal().name + " " + Object.FindObjectOfType<ThemeManager>().CurrentTheme.name,
			$"{VibrationManager.Instance.IsMuted} {Object.FindObjectOfType<MusicPlayer>().IsMuted} {Object.FindObjectOfType<SoundPlayer>().IsMuted} {QualitySettings.GetQualityLevel()}",
			string.Join(" ", scene.Game.GlobalStats.Stats.Concat(scene.Game.BestStats.Stats).Select(s => s.Value)),
			social.AllTimeHighScore + " " + social.DailyHighScore,
		};
	}

	/// <summary>
	/// The next run of the start: the scene built from nothing but the PlayerPrefs file.
	/// </summary>
	static string[] NextRun()
	{
		// This static method gets no HostTest setup, so resources are registered here before
		// building, and 3 s lets the scene reach its menu.
		Scene.RegisterResources();
		var scene = Scene.Build();
		Host.Run(3);
		return Progress(scene);
	}

	[Fact]
	public void ProgressAndSettingsLastToTheNextRun()
	{
		// 5000 fruit pays for the unlocks below. Every group in Progress is changed before and
		// during the round, so Zip checks that each one differs afterwards.
		PlayerPrefs.SetInt(UnlocksManager.FruitCurrencyKey, 5000);
		Start();
		var before = Progress(scene);
		var unlocks = scene.Game.UnlocksManager;
		var rabbit = unlocks.Animals[1];
		unlocks.DoUnlock(rabbit);
		rabbit.LevelUpUpgrade(2);
		scene.Game.SetStartHero(rabbit);
		unlocks.DoUnlock(unlocks.Themes[1]);
		Object.FindObjectOfType<ThemeManager>().SetTheme(unlocks.Themes[1].Theme);
		VibrationManager.Instance.IsMuted = true;
		Object.FindObjectOfType<MusicPlayer>().ChangeMuted(true);
		Object.FindObjectOfType<SoundPlayer>().ChangeMuted(true);
		Object.FindObjectOfType<QualityManager>().HighQuality = false;
		PlayToTheEnd();
		var after = Progress(scene);
		Assert.All(before.Zip(after), p => Assert.NotEqual(p.First, p.Second));
		Host.Quit();
		// After Quit, the new run builds from the PlayerPrefs file alone and must show exactly the
		// same progress.
		Assert.Equal(after, (string[])InNewRun(nameof(NextRun)));
	}
}
