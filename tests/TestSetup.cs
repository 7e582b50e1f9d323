using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORDETEC;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("HostTest+Orderer", "Tests")]

/// <summary>
/// Every test starts from a cleared scene and cleared PlayerPrefs. The SDK's static classes read their
/// resources once per process, so these are registered before any test runs.
/// </summary>
public abstract class HostTest
{
	/// <summary>
	/// The collection of tests that leave SDK state no other test may see (Shopping loads only once per
	/// process): it runs after every other collection.
	/// </summary>
	public const string RunsLast = "RunsLast";

	static HostTest()
	{
		var prefs = Path.Combine(Path.GetTempPath(), "dordetec-tests-" + Environment.ProcessId + ".txt");
		Environment.SetEnvironmentVariable("DORDETEC_PREFS", prefs);
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(prefs);

		Scene.RegisterResources();

		// Shopping reads its config once, whichever test touches it first, so the test products are there
		// for the whole process. Their ids match none of the game's own products.
		var shopping = new GameObject("ShoppingConfig").AddComponent<ShoppingConfig>();
		shopping.Products = new[]
		{
			new ShoppingConfig.Product { ProductId = "test.coins", IsConsumable = true },
			new ShoppingConfig.Product { ProductId = "test.noads" },
		};
		Host.RegisterResource("DORDETEC/ShoppingConfig", shopping);
	}

	protected HostTest()
	{
		Host.Reset();
	}

	protected Scene scene;

	/// <summary>
	/// The scene at its main menu; a first run plays the tutorial instead of a round, so it is marked played.
	/// </summary>
	protected void Start(bool tutorialPlayed = true)
	{
		if (tutorialPlayed)
		{
			PlayerPrefs.SetInt("TutorialState", 0);
		}
		scene = Scene.Build();
		Host.Run(3);
	}

	protected static bool Shows(string text) => Scene.Find(text) != null;

	protected static void Click(string text)
	{
		var rect = Scene.Find(text) ?? Host.Drawn.Last(d => d.Texture == text).Rect;
		Host.Click(rect.center.x, rect.center.y);
	}

	protected static void Key(KeyCode key)
	{
		Host.KeyDown(key);
		Host.RunFrame();
	}

	protected static int Distance() => Host.Drawn.Select(d => d.Text).Where(t => t != null && t.EndsWith("m")).Select(t => int.Parse(t.TrimEnd('m'))).Single();

	protected float HeroX => scene.Game.Hero.transform.position.x;

	protected void StartRound()
	{
		Start();
		Click("play");
		Host.Run(1);
	}

	/// <summary>
	/// Runs the round until the end screen shows, as a round left without input ends.
	/// </summary>
	protected EndGameUI_New RunToTheEnd()
	{
		var end = scene.Game.InGameUI.EndGameUI;
		for (float t = 0; t < 120 && scene.Menus.CurrentMenu != end; t += 1)
		{
			Host.Run(1);
		}
		Host.Run(4);
		return end;
	}

	public class Orderer : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName == RunsLast);
		}
	}
}
