/*
 * Exercises the SDK's static services one by one against the host: gaming, ads, sharing, native
 * message dispatch, the frame loop, the object pool, singletons, the GUI shim, hashing and
 * vibration. Time moves only through Host.Run or Host.RunFrame, so each asynchronous answer lands
 * at a known point before the assertions read SDK state or what the host recorded, such as opened
 * URLs and vibrations. Shopping has its own class in the RunsLast collection because its one load
 * per process is used up there, and its final reload is expected to fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORDETEC;
using UnityEngine;
using Xunit;

public class SdkTests : HostTest
{
	/// <summary>
	/// Each fake gaming call answers after a tick and Gaming.FakeDelay.
	/// </summary>
	private static void WaitForGaming()
	{
		// The 0.1 s beyond FakeDelay covers the tick before the delay, so a check made right after
		// this call sees the answer.
		Host.Run(Gaming.FakeDelay + 0.1f);
	}

	[Fact]
	public void GamingLoginAchievementsLeaderboardLogout()
	{
		Gaming.Login(true);
		WaitForGaming();
		Assert.Equal(LoadStates.Loaded, Gaming.LoadState);
		Assert.Equal("Fake Player", Gaming.LocalPlayer.DisplayName);
		var firstSteps = Gaming.GetAchievement("NoThornsBefore60");
		var collector = Gaming.GetAchievement("SkipsInARow10");
		var main = Gaming.GetLeaderboard("Main");
		// Read before any change, so the increment is checked against whatever the fake already
		// stored rather than assuming zero.
		var before = collector.CurrentValue;
		Assert.Equal(10, collector.TargetValue);

		Gaming.UnlockAchievement(firstSteps);
		Gaming.IncrementAchievement(collector, 3);
		WaitForGaming();
		// Set to 2 after the increment of 3 has landed, yet CurrentValue is later expected to be
		// before + 3 (from 0 that is 3), so setting a value below the current progress leaves it
		// unchanged.
		Gaming.SetAchievement(collector, 2);
		Gaming.PostScore(main, 1234567, "run");
		WaitForGaming();
		// The updates are requested only after the posts have had their wait, and they get a wait
		// of their own before anything is read.
		Gaming.UpdateAchievements();
		Gaming.UpdateLeaderboards();
		WaitForGaming();
		Assert.Equal(AchievementStates.Unlocked, firstSteps.State);
		// 3 of the target 10 is partial progress, so the achievement stays Revealed and is not
		// Unlocked.
		Assert.Equal(AchievementStates.Revealed, collector.State);
		Assert.Equal(before + 3, collector.CurrentValue);
		var standing = main.GetStanding(LeaderboardTimeScopes.AllTime, LeaderboardPlayerScopes.Public);
		// Only one score was posted, so it ranks first in the all-time public standing.
		Assert.Equal((1L, 1234567L), (standing.Rank, standing.Score));

		Gaming.Logout();
		// The frame after Logout runs before the handler is attached, so state changes from the
		// logout are not collected into the list.
		Host.RunFrame();
		var states = new List<LoadStates>();
		Gaming.LoadStateChanged += states.Add;
		// A login with false is expected to report Loading and then drop back to NotLoaded without
		// reaching Loaded.
		Gaming.Login(false);
		WaitForGaming();
		Gaming.LoadStateChanged -= states.Add;
		Assert.Equal(new[] { LoadStates.Loading, LoadStates.NotLoaded }, states);
	}

	[Fact]
	public void AdsLoadAndShowInterstitial()
	{
		var finished = new List<InterstitialResults>();
		Ads.InterstitialFinished += finished.Add;
		Ads.LoadInterstitial();
		Host.RunFrame();
		Assert.Equal(LoadStates.Loaded, Ads.InterstitialLoadState);
		// Showing uses up the loaded interstitial, so after one frame it has closed once and the
		// load state is back to NotLoaded.
		Ads.ShowInterstitial();
		Host.RunFrame();
		// The handler is removed before asserting, so this list never stays attached to the static
		// event for later tests.
		Ads.InterstitialFinished -= finished.Add;
		Assert.Equal(new[] { InterstitialResults.Closed }, finished);
		Assert.Equal(LoadStates.NotLoaded, Ads.InterstitialLoadState);
	}

	[Fact]
	public void SharingOpensFeedAndTweetUrls()
	{
		// The values hold spaces, '&', '/', '?', ':' and '=' to show that each is percent-encoded,
		// and the empty Caption shows up in neither URL.
		var payload = new SharePayload
		{
			Title = "My run",
			MessageBody = "I ran 10 m & more",
			Caption = "",
			ImageUrl = "https://example.com/i.png",
			LinkUrl = "https://example.com/?a=1",
			Hashtags = new[] { "fun", "run" },
		};
		Sharing.Share(ShareTargets.Facebook, payload);
		Sharing.Share(ShareTargets.Twitter, payload);
		// For Facebook, Title becomes name, MessageBody becomes description and a fixed
		// redirect_uri is added. For Twitter, MessageBody becomes text, Title is dropped and the
		// hashtags are joined with an encoded comma (%2C). OpenedUrls keeps the order of the
		// calls.
		Assert.Equal(new[]
		{
			"https://www.facebook.com/dialog/feed?name=My%20run&description=I%20ran%2010%20m%20%26%20more&redirect_uri=https%3A%2F%2Ffacebook.com&link=https%3A%2F%2Fexample.com%2F%3Fa%3D1&picture=https%3A%2F%2Fexample.com%2Fi.png",
			"https://twitter.com/intent/tweet?text=I%20ran%2010%20m%20%26%20more&url=https%3A%2F%2Fexample.com%2F%3Fa%3D1&hashtags=fun%2Crun",
		}, Host.OpenedUrls);
	}

	[Fact]
	public void DispatchRoutesNativeMessages()
	{
		var codes = new List<AdsErrors>();
		// The callback is an id string, and native answers arrive as "id:code". Passing true makes
		// it repeating, so both messages reach the list, 2 as LoadError and 0 as None.
		var repeating = InteropUtils.CreateCodeCallback<AdsErrors>(codes.Add, true);
		var dispatch = Dispatch.Instance.gameObject;
		dispatch.SendMessage("OnNativeMessage", repeating + ":2");
		dispatch.SendMessage("OnNativeMessage", repeating + ":0");
		Assert.Equal(new[] { AdsErrors.LoadError, AdsErrors.None }, codes);

		var code = ShoppingErrors.None;
		SharePayload body = null;
		var once = InteropUtils.CreateResponseCallback<ShoppingErrors, SharePayload>((c, b) => { code = c; body = b; });
		// The response is JSON with code and body, and the body is deserialized into SharePayload.
		// Colons inside the JSON, even in "a:b", stay part of the body.
		dispatch.SendMessage("OnNativeMessage", once + ":{\"code\":3,\"body\":{\"Title\":\"a:b\",\"Hashtags\":[\"x\",\"y\"]}}");
		Assert.Equal(ShoppingErrors.NotFound, code);
		Assert.Equal("a:b", body.Title);
		Assert.Equal(new[] { "x", "y" }, body.Hashtags);

		// This callback is not repeating, so a second answer to its id throws. A message with no
		// ":" part throws too, even for the repeating callback.
		Assert.ThrowsAny<Exception>(() => dispatch.SendMessage("OnNativeMessage", once + ":{\"code\":0}"));
		Assert.ThrowsAny<Exception>(() => dispatch.SendMessage("OnNativeMessage", repeating));
	}

	[Fact]
	public void LoopRunsNextTickThenDelay()
	{
		var ran = new List<string>();
		// NextTick waits for the next frame instead of running at once. The 0.5 s Delay has still
		// not run 0.4 s later, and it runs once a further 0.2 s passes.
		Loop.NextTick(() => ran.Add("tick"));
		Loop.Delay(() => ran.Add("delay"), 0.5f);
		Assert.Empty(ran);
		Host.RunFrame();
		Assert.Equal(new[] { "tick" }, ran);
		Host.Run(0.4f);
		Assert.Equal(new[] { "tick" }, ran);
		Host.Run(0.2f);
		Assert.Equal(new[] { "tick", "delay" }, ran);
	}

	[Fact]
	public void ManagedPoolParksReusesAndPrefills()
	{
		var prefab = new GameObject("Bullet");
		// Destroying through the pool deactivates and parks the object. The next Instantiate of
		// the same prefab hands back that same instance, active again.
		var first = (GameObject)ManagedPool.Instantiate(prefab);
		ManagedPool.Destroy(first);
		Assert.False(first.activeSelf);
		var reused = (GameObject)ManagedPool.Instantiate(prefab);
		Assert.Same(first, reused);
		Assert.True(reused.activeSelf);

		// Once marked unusable, Destroy really destroys the object after a frame, and the engine's
		// == overload then compares a destroyed object equal to null.
		ManagedPool.Instance.MarkUnusable(reused);
		ManagedPool.Destroy(reused);
		Host.RunFrame();
		Assert.True(reused == null);

		// Prefill tops the prefab's pool up to TargetCount, so a second call adds nothing and the
		// single pool holds 2 objects.
		ManagedPool.Instance.PoolPrefills = new[] { new ManagedPool.PoolPrefill { Prefab = prefab, TargetCount = 2 } };
		ManagedPool.Instance.Prefill();
		ManagedPool.Instance.Prefill();
		Assert.Equal(2, ManagedPool.Instance.Pools.Single().Objects.Count);
	}

	[Fact]
	public void SingletonFindsNamedObjectOrCreatesOne()
	{
		// An object already carrying SingletonName is taken as the instance. One with another name
		// is passed over, and Instance creates a new object with SingletonName.
		var named = new GameObject(Dispatch.SingletonName).AddComponent<Dispatch>();
		Assert.Same(named, Dispatch.Instance);

		var stray = new GameObject("Stray").AddComponent<Loop>();
		var created = Loop.Instance;
		Assert.NotSame(stray, created);
		Assert.Equal(Loop.SingletonName, created.name);
	}

	/// <summary>
	/// Changes GUI.depth while rendering, so the test can see the shim put it back.
	/// </summary>
	private class DepthLayer : GUIShim.GUIShimLayer
	{
		public List<string> Rendered;

		public override void OnRender()
		{
			Rendered.Add("depth");
			GUI.depth = 7;
		}
	}

	/// <summary>
	/// Records the GUI.matrix it renders under and then throws, to check that the shim restores
	/// state even when a layer fails.
	/// </summary>
	private class ThrowingLayer : GUIShim.EasyGUIShimLayer
	{
		public List<string> Rendered;
		public Matrix4x4 Matrix;

		public override void OnRender()
		{
			Rendered.Add("easy");
			Matrix = GUI.matrix;
			throw new InvalidOperationException("layer failed");
		}
	}

	[Fact]
	public void GUIShimRendersLayersInOrderAndRestoresState()
	{
		var rendered = new List<string>();
		var skin = GUI.skin;
		var throwing = new ThrowingLayer { Rendered = rendered, LongSideTargetSize = 640, Skin = Host.Placeholder<GUISkin>("LayerSkin") };
		var shim = new GameObject("GUI").AddComponent<GUIShim>();
		shim.Layers.Add(new DepthLayer { Rendered = rendered });
		shim.Layers.Add(throwing);

		// The exception from the throwing layer comes out of OnGUI, but only after both layers
		// rendered in the order they were added, and depth, skin and matrix are back to their
		// earlier values.
		Assert.ThrowsAny<Exception>(() => shim.SendMessage("OnGUI", SendMessageOptions.RequireReceiver));
		Assert.Equal(new[] { "depth", "easy" }, rendered);
		// For a LongSideTargetSize of 640 the easy layer renders under a scale of 2 in x and y,
		// with z left at 1.
		Assert.Equal(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(2, 2, 1)), throwing.Matrix);
		Assert.Equal(0, GUI.depth);
		Assert.Same(skin, GUI.skin);
		Assert.Equal(Matrix4x4.identity, GUI.matrix);
	}

	[Fact]
	public void CryptoHashesAndSignatures()
	{
		// The plain-string hash is the lowercase hex MD5 of "abc". The dictionary signature
		// ignores insertion order, because the reversed copy validates, and it depends on the
		// salt.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypto.ComputeHashString("abc"));
		var ordered = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
		var reversed = new Dictionary<string, string> { { "b", "2" }, { "a", "1" } };
		var signature = Crypto.ComputeHashString(ordered, "salt");
		Assert.True(Crypto.IsDictionarySignatureValid(reversed, signature, "salt"));
		Assert.False(Crypto.IsDictionarySignatureValid(reversed, signature, "pepper"));
		// Moving the boundary between a key and its value gives other data, so the signature does not hold.
		var moved = new Dictionary<string, string> { { "a1", "" }, { "b", "2" } };
		Assert.False(Crypto.IsDictionarySignatureValid(moved, signature, "salt"));
	}

	[Fact]
	public void HandheldVibratesOnlyAboveBothThresholds()
	{
		// Neither the ButtonTap preset nor a one-second vibration at 0.5 reaches the host, since
		// each falls short of a threshold. The default Vibration clears both and is counted once.
		DORDETEC.Handheld.Vibrate(Vibration.ButtonTap);
		DORDETEC.Handheld.Vibrate(new Vibration(TimeSpan.FromSeconds(1), 0.5f));
		Assert.Equal(0, Host.Vibrations);
		DORDETEC.Handheld.Vibrate(new Vibration());
		Assert.Equal(1, Host.Vibrations);
	}
}

[Collection(RunsLast)]
public class ShoppingTests : HostTest
{
	/// <summary>
	/// Shopping loads once per process: whether this Load or an earlier one did it, the products are there,
	/// and the Load at the end fails.
	/// </summary>
	[Fact]
	public void ShoppingLoadPurchaseConsumeThenReloadFails()
	{
		Shopping.Load();
		Host.RunFrame();
		// The products are the two test products that HostTest's static constructor registers, in
		// config order.
		Assert.Equal(new[] { "test.coins", "test.noads" }, Shopping.Products.Select(p => p.ProductId));
		var coins = Shopping.Products[0];
		Shopping.InitiatePurchase(coins);
		Host.RunFrame();
		// Buying the consumable leaves exactly one unconsumed purchase. Consuming it raises
		// Consumed once and leaves the fake's stored purchase list as an empty string.
		var purchase = coins.Purchases.Single(p => !p.IsConsumed);

		var consumed = 0;
		purchase.Consumed += () => consumed++;
		Shopping.ConsumePurchase(purchase);
		Host.RunFrame();
		Assert.Equal(1, consumed);
		Assert.True(purchase.IsConsumed);
		Assert.Equal("", PlayerPrefs.GetString("DORDETEC.Shopping.Fake.Purchases"));

		// A second Load in the same process falls back to NotLoaded.
		Shopping.Load();
		Host.RunFrame();
		Assert.Equal(LoadStates.NotLoaded, Shopping.LoadState);
	}
}
