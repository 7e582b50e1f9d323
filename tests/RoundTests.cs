/*
 * Scene-level tests of a running round, driven by mouse or touch at screen points: (320, 360) on
 * the left half jumps and (960, 360) on the right half dashes. Place drops a named obstacle from
 * the island builders' decoration tables onto the start island. Until runs up to 300 frames and
 * returns without failing, so the asserts after it catch a timeout. Jump holds one press and
 * releases it only once the hero falls, giving full-height jumps. Tests cover island building, the
 * first-run tutorials, jumping and skipping, dashing, multiple touches, fruit and damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A round's jobs, played as a player plays them: a press on the left half of the screen jumps, on
/// the right half dashes; obstacles and fruit are set down where the hero runs.
/// </summary>
public class RoundTests : HostTest
{
	Animal Hero => scene.Game.Hero;

	int Stat(string name) => Hero.RunStats.GetValue(name);

	/// <summary>
	/// Sets one of the island builders' obstacles down on the start island at x.
	/// </summary>
	void Place(string name, float x)
	{
		// Passing true includes inactive tables; First throws if no entry has that name.
		var prefab = scene.Game.Composer.GetComponentsInChildren<DecorationTable>(true).SelectMany(t => t.Sets).SelectMany(s => s.Entries).First(e => e.name == name);
		prefab.Place(scene.Game.IslandCollection[0], new Vector2(x, 1));
	}

	static void Until(Func<bool> done)
	{
		// At 300 frames, this is 10 s of game time at a 1/30 s frame step.
		for (int i = 0; i < 300 && !done(); i++)
		{
			Host.RunFrame();
		}
	}

	void RunTo(float x) => Until(() => HeroX >= x);

	/// <summary>
	/// Presses on the left half when asked and lets go once the hero falls.
	/// </summary>
	void Jump(bool press)
	{
		// Presses only when no button is held, so asking again does not start a new press; the
		// release waits for a downward velocity.
		if (press && !Input.GetMouseButton(0))
		{
			Host.MouseDown(320, 360);
		}
		else if (Input.GetMouseButton(0) && Hero.Velocity.y < 0)
		{
			Host.MouseUp(320, 360);
		}
	}

	static void Dash() => Host.Click(960, 360);

	[Fact]
	public void IslandsAreBuiltAheadOneGapApartLinkedAndUnloadedBehind()
	{
		StartRound();
		var islands = scene.Game.IslandCollection;
		Until(() => islands.Count > 1);
		var first = islands[1];
		// Runs up to 900 frames (30 s at 1/30 s), jumping within 1.5 units of each island's right
		// edge, until the second island is unloaded and its reference reads as null.
		for (int i = 0; i < 30 * 30 && first != null; i++)
		{
			var island = Hero.RunningIsland;
			Jump(island != null && HeroX > island.RightX - 1.5f);
			Host.RunFrame();
		}
		Assert.True(first == null);
		Assert.True(islands.Islands.Last().RightX >= HeroX + scene.Game.Composer.LoadDistance);
		// Each neighbouring pair is checked: the left one is not yet unloaded, the gap is 1 to
		// 10.5 units, and the left island's last pathing node leads to the right one's first node
		// with a Jump.
		for (int i = 2; i < islands.Count; i++)
		{
			Assert.True(islands[i - 1].RightX >= HeroX - islands.UnloadDistance);
			Assert.InRange(islands[i].LeftX - islands[i - 1].RightX, 1, 10.5f);
			var last = islands[i - 1].Pathing.Last();
			Assert.Same(islands[i].Pathing[0], last.Next);
			Assert.Equal(PathingNode.Transitions.Jump, last.Transition);
		}
	}

	[Fact]
	public void FirstRunPlaysTheTutorialsInOrderThenScoresFromTheirEnd()
	{
		Start(false);
		Click("play");
		var seen = new List<BaseTutorial>();
		var tapped = new HashSet<Island>();
		// The loop ends once StateClearTutorial has been reached, or after 120 s of game time.
		while (!(seen.LastOrDefault() is StateClearTutorial) && Time.time < 120)
		{
			var tutorial = scene.Game.CurrentlyRunningTutorial;
			// Jump for the target, dash before the brambles, jump into the fruit.
			var island = Hero.RunningIsland;
			// Distance past the island's origin at which to act: 13 for jumping, 10 for dashing, 3
			// for fruit, and 99 for any other tutorial.
			var at = tutorial is JumpingTutorial ? 13 : tutorial is DashingTutorial ? 10 : tutorial is FruitTutorial ? 3 : 99;
			// HashSet.Add returns false for an island already handled, so each tutorial island
			// gets a single tap.
			var tap = island != null && island.Tutorial == tutorial && HeroX - island.Position.x > at && tapped.Add(island);
			if (tap && tutorial is DashingTutorial)
			{
				Dash();
			}
			Jump(tap && !(tutorial is DashingTutorial));
			Host.RunFrame();
			// A tutorial is recorded only when the running one changes to a non-null one.
			if (scene.Game.CurrentlyRunningTutorial != tutorial && scene.Game.CurrentlyRunningTutorial != null)
			{
				seen.Add(scene.Game.CurrentlyRunningTutorial);
			}
		}
		Assert.Equal(new[] { typeof(JumpingTutorial), typeof(DashingTutorial), typeof(FruitTutorial), typeof(StateClearTutorial) }, seen.Select(t => t.GetType()));
		Assert.True(Stat("TargetsHit") > 0 && Stat("BramblesSmashed") >= 3 && Stat("FruitGathered") > 7);
		// Fruit and score stay at 0 through the tutorials; scoring starts from their end, giving a
		// distance of 1 to 5 two seconds later.
		Assert.Equal(0, scene.Game.GameFruit);
		Assert.False(Hero.TutorialActive);
		Assert.Equal(0, scene.Game.Score);
		Host.Run(2);
		Assert.InRange(Distance(), 1, 5);
		// The pref reads as missing (-1) during the round and holds 0 once the round is left
		// through the menu.
		Assert.Equal(-1, PlayerPrefs.GetInt("TutorialState", -1));
		Click("PauseIcon");
		Host.Run(0.5f);
		Click("menu");
		Host.Run(1);
		Assert.Equal(0, PlayerPrefs.GetInt("TutorialState", -1));
	}

	[Fact]
	public void OptionsTutorialButtonPlaysOneTutorialRoundThatWaitsForItsGoal()
	{
		Start();
		Click("options");
		Host.Run(2);
		Click("tutorial");
		// The options button switches the state to OneRound.
		Assert.Equal(UnlocksManager.TutorialStates.OneRound, scene.Game.UnlocksManager.TutorialState);
		Host.Run(12);
		Assert.Same(scene.Game.InGameUI, scene.Menus.CurrentMenu);
		Assert.True(Hero.TutorialActive && HeroX > 64);
		// After 12 s without input, the jumping tutorial is still current because its goal was not
		// met.
		Assert.IsType<JumpingTutorial>(scene.Game.Composer.CurrentTutorial);
		Click("PauseIcon");
		Host.Run(0.5f);
		Click("menu");
		Host.Run(1);
		Assert.Equal(UnlocksManager.TutorialStates.Off, scene.Game.UnlocksManager.TutorialState);
	}

	[Fact]
	public void JumpsRiseAirJumpsRunOutSkipsRefundThemAndLettingGoShortens()
	{
		StartRound();
		Assert.True(Hero.IsGrounded);
		Assert.Equal(Hero.Speed, Hero.Velocity.x);
		var peaks = new List<float>();
		// The first press is held 10 frames and the second only 1; the peaks, above 2.9 and below
		// 2.4, show that letting go early shortens the jump.
		foreach (var frames in new[] { 10, 1 })
		{
			Host.MouseDown(320, 360);
			for (int i = 0; i < frames; i++)
			{
				Host.RunFrame();
			}
			Host.MouseUp(320, 360);
			var peak = 0f;
			for (int i = 0; i < 60 && !Hero.IsGrounded; i++)
			{
				Host.RunFrame();
				peak = Mathf.Max(peak, Hero.Position.y);
			}
			peaks.Add(peak);
		}
		Assert.True(peaks[0] > 2.9f && peaks[1] < 2.4f);

		// Over open water, behind the start island: an air jump, then none is left until a skip.
		Hero.Runner = null;
		// With the runner cleared, the hero is placed at x -45 over open water.
		Hero.Position = new Vector2(-45, 2);
		Host.Run(0.2f);
		for (int n = 0; n < 2; n++)
		{
			// Each loop jumps in the air; the extra click right after adds nothing, so Jumps is 3
			// + n: the two ground jumps plus one air jump per loop, the second made possible only
			// by the first loop's skip.
			Until(() => Hero.Position.y > 0.55f);
			Host.ButtonDown("Jump");
			Host.RunFrame();
			Host.ButtonUp("Jump");
			Host.Click(320, 360);
			Assert.Equal(3 + n, Stat("Jumps"));
			Until(() => Hero.Position.y < 0.3f);
			// A click near the water, below height 0.3, skips: the hero moves upward and Skips and
			// SkipsInARow rise.
			Host.Click(320, 360);
			Assert.True(Hero.Velocity.y > 0);
			Assert.Equal(n + 1, Stat("Skips"));
			Assert.Equal(n + 1, Stat("SkipsInARow"));
		}
	}

	[Fact]
	public void DashCostsABoostUnlessMegaAndTramplesBramblesHivesAndCages()
	{
		StartRound();
		// The first dash spends the whole boost; the dash 1.3 s later has no boost left and does
		// not start.
		Dash();
		Assert.Equal(0, Hero.Boost);
		Host.Run(0.3f);
		Assert.Equal(Hero.DashSpeed, Hero.Velocity.x, 1);
		Host.Run(1);
		Dash();
		Assert.False(Hero.IsDashing);
		Assert.Equal(1, Stat("Dashes"));

		// With a mega boost the next two dashes are free, reaching three dashes in all, and the
		// smashed obstacles take no hearts.
		Hero.GrantMegaBoost(3);
		Place("Bramble", HeroX + 4);
		Place("Hive", HeroX + 7);
		Dash();
		Host.Run(0.6f);
		// The cage hangs high: jump, and dash through it at the top.
		Place("Cage", HeroX + 6);
		Host.MouseDown(320, 360);
		Until(() => Hero.Velocity.y < 0);
		Host.MouseUp(320, 360);
		Dash();
		Host.Run(0.5f);
		Assert.Equal(new[] { 3, 1, 1, 1 }, new[] { Stat("Dashes"), Stat("BramblesSmashed"), Stat("HivesSmashed"), Stat("CagesSmashed") });
		Assert.Equal(Hero.BoostMax, Hero.Boost);
		Assert.Equal(Hero.HPMax, Hero.HP);
	}

	[Fact]
	public void EachFingerIsReadWhereItTouches()
	{
		StartRound();
		// Both fingers press the left half; after finger 0 lifts and comes back on the right half,
		// one dash is counted while finger 1 still holds the left half.
		Host.TouchDown(0, 320, 360);
		Host.TouchDown(1, 320, 360);
		Host.RunFrame();
		Host.TouchUp(0, 320, 360);
		Host.RunFrame();
		// The first finger comes back on the right half while the second still holds on the left.
		Host.TouchDown(0, 960, 360);
		Host.RunFrame();
		Assert.Equal(1, Stat("Dashes"));
	}

	[Fact]
	public void FruitFillsTheBoostUpToItsMaxEveryTenthCountsTwiceAndTheHudShowsIt()
	{
		StartRound();
		// The three fruit lines give 15 pieces gathered, and game fruit is 16 because the tenth
		// piece counts twice.
		foreach (var x in new[] { 8, 13, 18 })
		{
			Place("FruitLine", x);
		}
		Host.Run(3.5f);
		Assert.Equal(15, Stat("FruitGathered"));
		Assert.Equal(16, scene.Game.GameFruit);
		Assert.Equal(Hero.BoostMax, Hero.Boost);
		Assert.True(Shows("16"));
	}

	[Fact]
	public void HitsCostHeartsUnlessBubbledOrJustHurtAndHalfAHeartKills()
	{
		StartRound();
		// The bramble at 6 takes a heart (3 to 2) and adds thorns; the one at 9 comes too soon
		// after and is not counted; the hive at 20 takes HP to about 1 and sends a swarm after the
		// hero; the bubble absorbs the bramble at 31; at 0.45 HP, the bramble at 35 kills the hero
		// and throws it back.
		foreach (var (name, x) in new[] { ("Bramble", 6), ("Bramble", 9), ("Hive", 20), ("Bramble", 31), ("Bramble", 35) })
		{
			Place(name, x);
		}
		RunTo(8);
		Assert.Equal(2, Hero.HP);
		Assert.NotNull(Hero.Visuals.Thorns);
		RunTo(18);
		Assert.InRange(Hero.HP, 2, 2.1f);
		Assert.Equal(1, Stat("BramblesHit"));
		RunTo(25);
		Assert.InRange(Hero.HP, 1, 1.1f);
		Assert.Equal(1, Stat("HivesHit"));
		Assert.NotNull(Hero.Visuals.HeadHive);
		Assert.Same(Hero, scene.Game.GetComponentsInChildren<Swarm>().Single().Target);
		Hero.SetBubbleCounter(1);
		RunTo(33);
		Assert.InRange(Hero.HP, 1, 1.1f);
		Assert.Equal(0, Hero.BubbleCounter);
		Assert.Equal(2, Stat("BramblesHit"));
		Hero.HP = 0.45f;
		Until(() => Hero.IsDead);
		Assert.True(Hero.Velocity.x < 0);
		Assert.True(HeroX < 36);
		Assert.Equal(3, Stat("BramblesHit"));
	}
}
