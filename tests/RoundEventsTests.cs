using System;
using System.Linq;
using DORDETEC;
using UnityEngine;
using Xunit;

/// <summary>
/// The events of a round, played through the scene: the hero is driven with input, or an obstacle
/// or pickup is placed on the start island in its way, as an island builder places it.
/// </summary>
public class RoundEventsTests : HostTest
{
	Animal Hero => scene.Game.Hero;

	T Place<T>(float x) where T : Component
	{
		var island = scene.Game.IslandCollection.Islands[0];
		var prefab = scene.Game.Composer.GetComponentsInChildren<DecorationTable>().SelectMany(t => t.Sets).SelectMany(s => s.Entries).First(e => e.GetComponent<T>());
		prefab.Place(island, new Vector2(x, 1));
		return island.GetComponentsInChildren<T>().Last();
	}

	static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 3000 && !done(); i++)
		{
			Host.RunFrame();
		}
		Assert.True(done());
	}

	void JumpAt(float x)
	{
		RunUntil(() => HeroX > x);
		Host.ButtonDown("Jump");
		Host.Run(0.4f);
		Host.ButtonUp("Jump");
	}

	[Fact]
	public void BreakingACageInTheAirFreesAnAnimalThatFollows()
	{
		StartRound();
		var cage = Place<Cage>(16);
		Hero.HP = 1.5f;
		JumpAt(12.5f);
		var follower = Assert.Single(Hero.Followers);
		Assert.Equal(6, scene.Game.GameFruit);
		Assert.InRange(Hero.HP, 2.5f, 2.7f);
		Host.Run(2);
		Assert.True(cage == null);
		Assert.InRange(follower.transform.position.x, scene.Game.Chef.transform.position.x, HeroX - Hero.FollowerSpacing);
	}

	[Fact]
	public void PickupsGrantTheirPowerOnce()
	{
		StartRound();
		var pickups = new Component[] { Place<BubblePickup>(6), Place<Magnet>(8), Place<MegaBoost>(10), Place<ScoreMultiplier>(12) };
		Host.Run(2);
		Assert.All(pickups, p => Assert.True(p == null));
		Assert.Equal(1, Hero.BubbleCounter);
		Assert.True(Hero.Bubble.gameObject.activeSelf);
		Assert.True(Hero.IsMagnetic && Hero.IsMegaBoostActive);
		Assert.Equal(Hero.BoostMax, Hero.Boost);
		Assert.Equal(2, Hero.FruitScoreMultiplier);
		Host.Run(4);
		Assert.False(Hero.IsMegaBoostActive);
		Assert.True(Hero.IsMagnetic);
	}

	[Fact]
	public void ADeadHeroSplashesOnceAndASwimmingHeroIsSlowedGetsABubbleHealsAndDrowns()
	{
		// Without input the hero crashes into the side of the first island and falls into the water.
		StartRound();
		RunUntil(() => Hero.IsDead);
		Assert.False(Hero.IsInWater);
		Host.Run(1.5f);
		Assert.True(Hero.IsInWater);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Ripple>());
		// Revived, then placed over the water before the start island, to swim into its side.
		Host.Run(0.6f);
		Hero.Restart(new Vector2(-35, 3));
		Hero.HP = 1;
		float fall = 0;
		RunUntil(() => { if (!Hero.IsInWater) fall = Hero.Velocity.y; return Hero.IsInWater; });
		Assert.InRange(Hero.Velocity.y, fall * 0.4f, fall * 0.2f);
		Assert.Equal(1, Hero.BubbleCounter);
		RunUntil(() => Hero.IsDead);
		Assert.True(Hero.IsInWater);
		Assert.InRange(Hero.HP, 2, 2.2f);

		// The shader's waves keep to the clock the wave heights are read by, also after the water was off.
		var water = UnityEngine.Object.FindObjectOfType<Water>();
		water.enabled = false;
		Host.Run(1);
		water.enabled = true;
		Host.RunFrame();
		var wave = Shader.GetGlobalVector("_WaveConfig");
		Assert.Equal(Mathf.Sin(wave.w * wave.x + HeroX * wave.y) * wave.z, Water.GetWaveHeightAtStatic(HeroX), 4);
	}

	[Fact]
	public void ChefWakesWhenPassedChasesAtChaseDistanceAndCelebrates()
	{
		Start();
		Click("play");
		var chef = scene.Game.Chef;
		RunUntil(() => { Assert.False(chef.IsAwake); return HeroX > chef.transform.position.x + chef.WakeupDistance - 0.5f; });
		Host.Run(0.2f);
		Assert.True(chef.IsAwake);
		Host.Run(2.5f);
		Assert.InRange(HeroX - chef.transform.position.x, Hero.ChaseDistance, Hero.ChaseDistance + 2);
		RunUntil(() => scene.Menus.CurrentMenu == scene.Game.InGameUI.EndGameUI);
		Assert.False(chef.IsCelebrating);
		RunUntil(() => chef.IsCelebrating);
		Assert.True(chef.Follower.IsStopped);
	}

	[Fact]
	public void ADeadHeroRevivesOnTheNextIslandOnceThenTheRoundEnds()
	{
		StartRound();
		RunUntil(() => Hero.IsDead);
		var x = HeroX;
		Host.Run(1.9f);
		Assert.True(Hero.IsDead);
		Host.Run(0.2f);
		Assert.False(Hero.IsDead);
		Assert.Equal(0, Hero.ReviveCounter);
		Assert.True(Hero.IsReviving && !Hero.IsVulnerable && Hero.Velocity.x < Hero.Speed);
		Host.Run(0.5f);
		Assert.True(Hero.IsGrounded && Hero.RunningIsland.LeftX > x);
		Assert.Same(scene.Game.InGameUI, scene.Menus.CurrentMenu);
		RunUntil(() => Hero.IsDead);
		Host.RunFrame();
		Assert.Same(scene.Game.InGameUI.EndGameUI, scene.Menus.CurrentMenu);
	}

	[Fact]
	public void RoundEndFoldsStatsPaysFruitPostsTheScoreAndReportsAchievements()
	{
		// Saved from earlier runs: a login, the fruit doubler bought, stats, an old best and yesterday's daily best.
		PlayerPrefs.SetInt("DORDETEC.Gaming.Fake.IsLoginSaved", 1);
		PlayerPrefs.SetInt(UnlocksManager.FruitDoublerKey, 1);
		PlayerPrefs.SetInt(UnlocksManager.FruitCurrencyKey, 100);
		PlayerPrefs.SetInt("Stats.Global.Plays", 99);
		PlayerPrefs.SetInt("Stats.Global.DistanceRun", 1000);
		PlayerPrefs.SetInt("Social.AllTimeHighScore", 5);
		PlayerPrefs.SetInt("Social.DailyHighScore", 999);
		PlayerPrefs.SetString("Social.DailyHighScoreDate", DateTime.Now.Date.AddDays(-1).ToString());
		Start();
		var game = scene.Game;
		var end = game.InGameUI.EndGameUI;
		// Short tiers, so that a round without input earns a distance bonus.
		game.FruitBonusTierDistance = 5;
		Click("play");
		Place<Hive>(16);
		Host.Run(1);
		// A minute into the round, and a jump over a hive.
		Hero.GameTime = 59;
		JumpAt(12.5f);
		int distance = 0;
		RunUntil(() => { distance = Hero.RunStats.GetValue("DistanceRun"); return scene.Menus.CurrentMenu == end; });
		Host.Run(3);
		Assert.Equal((100, 1000 + distance, distance), (game.GlobalStats.GetValue("Plays"), game.GlobalStats.GetValue("DistanceRun"), game.BestStats.GetValue("DistanceRun")));
		var gathered = end.GameFruit + game.FruitBonuses[Math.Min(end.GameScore / 5, 4)];
		Assert.Equal((100 + 2 * gathered, gathered), (PlayerPrefs.GetInt(UnlocksManager.FruitCurrencyKey), PlayerPrefs.GetInt(UnlocksManager.FruitLifetimeTotalKey)));
		Assert.Equal((end.GameScore, end.GameScore, end.GameScore), (PlayerPrefs.GetInt("Social.AllTimeHighScore"), PlayerPrefs.GetInt("Social.DailyHighScore"), PlayerPrefs.GetInt("DORDETEC.Gaming.Fake.Leaderboard.Main.Score")));
		foreach (var (id, value) in new[] { ("PlayAsPig", 1), ("Plays100", 100), ("FruitTotal0", gathered), ("Distance1000", distance), ("NoFruit", 0),
			("NoThornsBefore60", 1), ("JumpOverHive", 1) })
		{
			Assert.Equal(value, PlayerPrefs.GetInt("DORDETEC.Gaming.Fake.Achievement." + id + ".CurrentValue"));
		}
		Gaming.Logout();
		Host.RunFrame();
	}

	[Fact]
	public void PauseStopsTheMusicWhereItWasAndResumeGoesOnFromThere()
	{
		StartRound();
		var music = scene.Game.InGameUI.MusicPlayer.GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		Key(KeyCode.Escape);
		Host.RunFrame();
		var at = music.timeSamples;
		Host.Run(1.5f);
		Assert.False(music.isPlaying);
		Assert.Equal(at, music.timeSamples);
		Key(KeyCode.Escape);
		Host.RunFrame();
		Assert.True(music.isPlaying && music.timeSamples >= at);
	}
}
