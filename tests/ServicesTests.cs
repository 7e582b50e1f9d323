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
		var run = new AssemblyLoadContext(method);
		foreach (var name in new[] { "UnityEngine", "DORDETEC", "Play", "Tests" })
		{
			run.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
		}
		var type = run.LoadFromAssemblyName(new AssemblyName("Tests")).GetType(nameof(ServicesTests));
		var call = type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
		return call.Invoke(call.IsStatic ? null : Activator.CreateInstance(type), null);
	}

	/// <summary>
	/// Clicks the texture drawn whole on the screen (the shop draws its neighbour windows off it too).
	/// </summary>
	static void ClickShown(string texture)
	{
		var rect = Host.Drawn.Single(d => d.Texture == texture && d.Rect.xMin >= 0 && d.Rect.xMax <= Screen.width).Rect;
		Host.Click(rect.center.x, rect.center.y);
		Host.Run(1);
	}

	EndGameUI_New PlayToTheEnd()
	{
		Click("play");
		var end = scene.Game.InGameUI.EndGameUI;
		for (float t = 0; t < 120 && scene.Menus.CurrentMenu != end; t += 1)
		{
			Host.Run(1);
		}
		Host.Run(4);
		return end;
	}

	[Fact]
	public void FruitCounterOpensTheShopWhereNothingCanBeBought()
	{
		Start();
		Click("FruitIcon");
		Host.Run(2);
		Assert.IsType<ShopMenu>(scene.Menus.CurrentMenu);
		Assert.All(new[] { "basket", "truck", "doubler", "unlimited", "FRUIT BASKET", "A basket full of fruit." }, t => Assert.True(Shows(t), t));
		Assert.DoesNotContain(Host.Drawn, d => d.Texture == "BuyIcon" || d.Text == "OWNED" || d.Text?.StartsWith("$") == true);
	}

	[Fact]
	public void StoreWithTheGameProductsSellsFruitDoublerUnlimitedFruitAndTheLion() => InNewRun(nameof(BuyEverything));

	void BuyEverything()
	{
		var config = new GameObject("ShoppingConfig").AddComponent<ShoppingConfig>();
		config.Products = new[] { "fruit_small", "fruit_large", "fruit_doubler", "unlimited_fruit", "animal_lion" }
			.Select(id => new ShoppingConfig.Product { ProductId = id, IsConsumable = id == "fruit_small" || id == "fruit_large" }).ToArray();
		Host.RegisterResource("DORDETEC/ShoppingConfig", config);
		Shopping.FakeDelay = 10;
		Start();
		var unlocks = scene.Game.UnlocksManager;
		Click("FruitIcon");
		Host.Run(2);
		Assert.True(Shows("Can't connect to store"));
		Shopping.FakeDelay = 0;
		Host.Run(6);
		Assert.True(Shows("FAKE NAME OF FRUIT_SMALL") && Shows("$12.34"));
		ClickShown("BuyIcon");
		Assert.Equal(2500, unlocks.FruitCurrency);
		Assert.False(Shows("OWNED"));

		Click("doubler");
		Host.Run(1);
		ClickShown("BuyIcon");
		Assert.True(Shows("OWNED") && Shows("Item purchased!"));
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

		Click("FruitIcon");
		Host.Run(2);
		Click("unlimited");
		Host.Run(1);
		ClickShown("BuyIcon");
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

		PlayerPrefs.SetInt("AdAttempts", 10);
		Click("HomeIcon");
		Host.Run(1);
		Click("play");
		Host.Run(1);
		Assert.Contains("Ad not shown because a purchase has been made.", Host.Log);
		Assert.Same(scene.Game.InGameUI, scene.Menus.CurrentMenu);
	}
}
