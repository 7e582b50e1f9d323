/*
 * Unit-level checks of game rules, each building a small scene from GameObjects in code rather
 * than loading a level, then stepping the host clock frame by frame. Add creates a named object
 * with one component. HeroPrefab assembles an Animal with the parts the tests read, and
 * HeroOnAnIsland sets it on a flat island under a root kept inactive while it is wired up. The
 * tests cover buffered jumps, the arc estimate, upgrades on a hero variant, thorns from repeated
 * bramble hits, ripples around an island, mesh batching and the menu stack.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the hero, its upgrades, head objects and the menu stack rest on.
/// </summary>
public class GameRulesTests : HostTest
{
	/// <summary>
	/// Creates an object named name under parent (null leaves it at the root) and returns the added
	/// T, so callers reach the object through the component.
	/// </summary>
	static T Add<T>(string name, Transform parent) where T : Component
	{
		var gameObject = new GameObject(name);
		gameObject.transform.parent = parent;
		return gameObject.AddComponent<T>();
	}

	/// <summary>
	/// A hero prefab under an inactive root: features that raise nothing, visuals with a model, run stats.
	/// </summary>
	static Animal HeroPrefab(Transform root)
	{
		// HeroInputs goes on first so the Animal shares its object; the jump test reads the inputs
		// back with GetComponent on the hero.
		var hero = Add<HeroInputs>("Hero", root).gameObject.AddComponent<Animal>();
		hero.Radius = 0.5f;
		hero.Gravity = -30;
		hero.JumpSound = Host.Placeholder<AudioClip>("JumpSound");
		hero.Features = Add<AnimalFeatures>("Features", hero.transform);
		hero.Features.HPMax = 3;
		// Minimum and maximum run speed are equal, so the hero runs at one steady speed, which the
		// arc and landing checks rely on.
		hero.Features.RunSpeedMin = hero.Features.RunSpeedMax = 5;
		hero.Features.Acceleration = hero.Features.Deceleration = 10;
		hero.Features.JumpVelocity = 10;
		hero.Visuals = Add<Animator>("Visuals", hero.transform).gameObject.AddComponent<AnimalVisuals>();
		hero.Visuals.Animator = hero.Visuals.GetComponent<Animator>();
		// This is the only MeshRenderer under the visuals; the variant test counts renderers to
		// show that these visuals were replaced.
		Add<MeshRenderer>("Model", hero.Visuals.transform).material = Host.Placeholder<Material>("Model");
		hero.Dust = Add<ParticleSystem>("Dust", hero.transform);
		hero.DashDust = Add<ParticleSystem>("DashDust", hero.transform);
		hero.Bubble = Add<Bubble>("Bubble", hero.transform);
		hero.RunStats = Add<StatCounter>("RunStats", hero.transform);
		// The tests read the "Jumps" and "Skips" stats by these names.
		hero.RunStats.Stats = new[] { "DistanceRun", "Jumps", "Skips" }.Select(s => new StatCounter.Stat(s)).ToArray();
		return hero;
	}

	/// <summary>
	/// The hero standing on a long flat island, its surface at y 1.
	/// </summary>
	static Animal HeroOnAnIsland()
	{
		var root = new GameObject("Level");
		// The root stays inactive while references are set, so the components' Awake and OnEnable
		// do not run with empty fields; activating it at the end starts them together.
		root.SetActive(false);
		var islands = Add<IslandCollection>("Islands", root.transform);
		// The outline spans x -20 to 40, with its top edge at y 1 and its bottom at -2; the hero
		// at x 0 starts half a unit above the surface.
		Add<Island>("Island", islands.transform).Points = new[] { new Vector2(-20, -2), new Vector2(-20, 1), new Vector2(40, 1), new Vector2(40, -2) };
		var hero = HeroPrefab(root.transform);
		hero.IslandCollection = islands;
		hero.Water = Add<Water>("Water", root.transform);
		hero.transform.position = new Vector3(0, 1.5f, 0);
		root.SetActive(true);
		hero.Paused = false;
		return hero;
	}

	[Fact]
	public void JumpPressedJustBeforeLandingFiresOnLandingOnce()
	{
		var hero = HeroOnAnIsland();
		var input = hero.GetComponent<HeroInputs>();

		Host.Run(0.2f);
		Host.ButtonDown("Jump");
		Host.RunFrame();
		Host.ButtonUp("Jump");
		// Runs frames until the hero is falling and its estimated time to reach height 1.5 (its
		// standing height with radius 0.5 on a y 1 surface) is under 0.1 s, so it is just about to
		// land; the loop stops after 60 frames at most.
		for (int i = 0; i < 60 && !(hero.Velocity.y < 0 && hero.EstimateTimeUntilHit(1.5f) < 0.1f); i++)
		{
			Host.RunFrame();
		}
		// The count is read before the late press, so the first assertion shows that the first
		// jump was counted once.
		var jumps = hero.RunStats.GetValue("Jumps");
		Host.ButtonDown("Jump");
		Host.RunFrame();
		Host.ButtonUp("Jump");

		// No air jumps: the press waits in the air and fires on landing.
		Assert.Equal(1, jumps);
		Assert.False(hero.IsGrounded);
		Assert.Equal(1, hero.RunStats.GetValue("Jumps"));
		// The press made in the air is neither used as a jump nor dropped; it stays waiting.
		Assert.True(input.Jump.IsWaiting);
		// After 0.2 s the hero has landed, so the waiting press fires as the second jump and is
		// cleared; another second without input adds no third jump.
		Host.Run(0.2f);
		Assert.Equal(2, hero.RunStats.GetValue("Jumps"));
		Assert.False(input.Jump.IsWaiting);
		Host.Run(1);
		Assert.Equal(2, hero.RunStats.GetValue("Jumps"));
	}

	[Fact]
	public void AJumpsArcIsForeseenAndItsLandingKeepsTheRunSpeed()
	{
		var hero = HeroOnAnIsland();
		// The position and time taken after 0.6 s of running are the reference for the distance
		// check after landing.
		Host.Run(0.6f);
		var (x, time) = (hero.Position.x, Time.time);
		Host.ButtonDown("Jump");
		Host.RunFrame();
		Host.ButtonUp("Jump");
		Host.RunFrame();
		// The height is predicted one unit ahead of the current x and compared once the hero
		// actually passes that x.
		var ahead = hero.Position.x + 1;
		var estimate = hero.EstimateYAt(ahead);
		while (hero.Position.x < ahead)
		{
			Host.RunFrame();
		}
		// Within what frame steps of 1/30 s take from the arc.
		Assert.InRange(hero.Position.y - estimate, -0.2f, 0.2f);

		Host.Run(1);
		Assert.True(hero.IsGrounded);
		// The distance covered since the reference equals Speed times the elapsed time to two
		// decimals, so neither the jump nor the landing changed the horizontal speed.
		Assert.Equal(hero.Speed * (Time.time - time), hero.Position.x - x, 2);
	}

	[Fact]
	public void HeroVariantGetsUpgradedFeaturesClampedToMaxLevel()
	{
		var root = new GameObject("Level");
		root.SetActive(false);
		var game = Add<GameManager>("Game", root.transform);
		game.SpawnPoint = game.transform;
		game.AnimalPrefab = HeroPrefab(root.transform);
		game.AnimalPrefab.Water = Add<Water>("Water", root.transform);
		// The features prefab is the prefab hero's own features object, which is checked
		// afterwards to still hold HPMax 3.
		game.AnimalFeaturesPrefab = game.AnimalPrefab.Features;
		game.InGameUI = Add<InGameUI>("InGameUI", root.transform);
		game.InGameUI.Camera = Add<ChaseCamera>("GameCamera", root.transform);
		var unlock = Add<UnlockAnimal>("Fox", root.transform);
		unlock.Visuals = game.AnimalPrefab.Visuals;
		unlock.Archetype = unlock.gameObject.AddComponent<AnimalArchetype>();
		var hearts = Add<UpgradePath>("Hearts", root.transform);
		hearts.Feature = "HPMax";
		hearts.AmountPerLevel = 1;
		hearts.MaxLevel = 3;
		var speed = Add<UpgradePath>("Speed", root.transform);
		speed.Feature = "RunSpeedMax";
		speed.AmountPerLevel = 0.5f;
		speed.MaxLevel = 5;
		// Levels match paths by index: 5 for Hearts, 4 for the null slot, 2 for Speed.
		unlock.Archetype.UpgradePaths = new[] { hearts, null, speed };
		unlock.UpgradeLevels = new[] { 5, 4, 2 };

		game.ChangeHeroVariant(unlock);
		Host.RunFrame();

		// The variant's visuals take the place of those the prefab carried.
		Assert.Single(game.Hero.GetComponentsInChildren<MeshRenderer>(true));
		// Hearts level 5 is clamped to MaxLevel 3, giving 3 + 3 × 1 = 6 hearts; Speed level 2
		// gives 5 + 2 × 0.5 = 6; the level 4 on the null slot adds nothing.
		Assert.Equal(6, game.Hero.HPMax);
		Assert.Equal(6f, game.Hero.Speed);
		// The prefab keeps its base value, so the upgrades went only to the spawned hero.
		Assert.Equal(3, game.AnimalFeaturesPrefab.HPMax);
		// The chase camera follows the newly spawned hero.
		Assert.Same(game.Hero, ((ChaseCamera)game.InGameUI.Camera).Following);
	}

	[Fact]
	public void SecondBrambleHitExtendsTheThornsTheHeroCarries()
	{
		// The hero and bramble objects are left inactive, and OnHit is called directly instead of
		// through a collision.
		var heroObject = new GameObject("Hero");
		heroObject.SetActive(false);
		var hero = heroObject.AddComponent<Animal>();
		hero.Visuals = new GameObject("Visuals").AddComponent<AnimalVisuals>();
		var bramble = new GameObject("Bramble").AddComponent<Bramble>();
		bramble.gameObject.SetActive(false);
		bramble.staticBramble = new GameObject("Static");
		bramble.stretchBramble = Add<Animator>("Stretch", bramble.transform).gameObject;
		bramble.breakBramble = new GameObject("Break");
		bramble.HitSound = bramble.gameObject.AddComponent<SoundGenerator>();
		bramble.ThornsPrefab = Add<Thorns>("Thorns", bramble.transform);
		// Each hit gives thorns that last 6 s.
		bramble.ThornsPrefab.Duration = 6;

		bramble.OnHit(hero);
		var thorns = hero.Visuals.Thorns;
		Host.Run(4);
		// The second hit comes at 4 s, inside the first thorns' 6 s.
		bramble.OnHit(hero);

		// The same Thorns instance remains and only one exists, so the hit extended it rather than
		// adding another.
		Assert.Same(thorns, hero.Visuals.Thorns);
		Assert.Single(hero.Visuals.GetComponentsInChildren<Thorns>());
		// At 8 s the thorns are still there, past the 6 s one hit gives; at 10.5 s, 6.5 s after
		// the second hit, they are gone.
		Host.Run(4);
		// The comparison uses == with null because a destroyed Unity object equals null only
		// through Unity's overloaded operator.
		Assert.True(hero.Visuals.Thorns != null);
		Host.Run(2.5f);
		Assert.True(hero.Visuals.Thorns == null);
	}

	[Fact]
	public void RipplesRingAnIslandWhoseOutlineRunsEitherWay()
	{
		Add<Water>("Water", null);
		var island = Add<Island>("Island", null);
		// This outline winds the opposite way to the one in HeroOnAnIsland: down the left side,
		// along the bottom, then up the right.
		island.Points = new[] { new Vector2(-5, 1), new Vector2(-5, -2), new Vector2(5, -2), new Vector2(5, 1) };
		IslandRipples ripples = null;

		// The ripples component is added on a worker task with a 10 s limit, so a build that never
		// finishes fails the test instead of hanging it.
		Assert.True(System.Threading.Tasks.Task.Run(() => ripples = Add<IslandRipples>("Ripples", island.transform)).Wait(10000));
		Assert.NotEmpty(ripples.GetComponent<MeshFilter>().mesh.vertices);
	}

	[Fact]
	public void BatchingKeepsEachSubmeshWithItsMaterialAndIndicesPastTheShortRange()
	{
		var (stone, moss) = (Host.Placeholder<Material>("Stone"), Host.Placeholder<Material>("Moss"));
		var mesh = new Mesh { vertices = new Vector3[4], uv = new Vector2[4], subMeshCount = 2 };
		mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
		mesh.SetTriangles(new[] { 1, 2, 3 }, 1);
		var rock = Add<MeshFilter>("Rock", null);
		rock.sharedMesh = mesh;
		rock.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { stone, moss };
		// The prebuilt model fills 40000 vertex slots, so the rock's indices come out above 32767,
		// past the range of a signed 16-bit value.
		var prebuilt = new BatchedModel { Vertices = new Vector3[40000], TexCoords = new Vector2[40000], Batches = new[] { new BatchedModel.Batch(moss, new[] { 39997, 39998, 39999 }) } };

		var batches = new BatchGenerator();
		// Appended first, the prebuilt model's moss batch keeps its indices 39997 to 39999.
		batches.AppendModel(prebuilt, Vector3.zero, false);
		// The rock's four vertices follow at 40000 to 40003, so its submesh indices shift by
		// 40000: stone's 0, 1, 2 become 40000 to 40002 and moss's 1, 2, 3 become 40001 to 40003.
		batches.AppendModel(rock.transform, null);

		// There is one batch per material, in first-seen order: moss from the prebuilt model, then
		// stone; the rock's moss triangles join the existing moss batch.
		Assert.Equal(new[] { moss, stone }, batches.Batches.Select(b => b.Material));
		Assert.Equal(new[] { 39997, 39998, 39999, 40001, 40002, 40003 }, batches.Batches[0].Indices);
		Assert.Equal(new[] { 40000, 40001, 40002 }, batches.Batches[1].Indices);
	}

	/// <summary>
	/// Counts calls that reach Activate and Deactivate after the base methods, so the test can tell
	/// real transitions from ones that cancelled out.
	/// </summary>
	class CountingMenu : Menu
	{
		public int Activations, Deactivations;

		public override void Activate()
		{
			base.Activate();
			Activations++;
		}

		public override void Deactivate()
		{
			base.Deactivate();
			Deactivations++;
		}
	}

	[Fact]
	public void MenuStackNavigationAndHold()
	{
		var manager = new GameObject("Menus").AddComponent<MenuManager>();
		var menus = new[] { "Main", "Options", "Shop" }.Select(n => Add<CountingMenu>(n, manager.transform)).ToArray();
		var (main, options, shop) = (menus[0], menus[1], menus[2]);
		// Reads the three menus' states, in order, afresh on each call.
		var states = new System.Func<MenuStates[]>(() => menus.Select(manager.GetMenuState).ToArray());
		manager.CameraManager = new GameObject("CameraManager").AddComponent<CameraManager>();
		var camera = new GameObject("Camera").AddComponent<Camera>();
		main.Camera = new GameObject("MainCamera").AddComponent<BaseCamera>();
		main.Camera.transform.position = new Vector3(1, 2, -7);

		// Each GotoMenu pushes onto the stack, so after three calls only shop is Active and the
		// two below it are Inactive.
		manager.GotoMenu(main);
		manager.GotoMenu(options);
		manager.GotoMenu(shop);
		Assert.Equal(new[] { MenuStates.Inactive, MenuStates.Inactive, MenuStates.Active }, states());
		// Shop and options have no camera, so the engine camera stays at the nearest one below, main's.
		Assert.Equal(new Vector3(1, 2, -7), camera.transform.position);

		// A popped menu is left in Removing rather than disappearing at once.
		manager.PopMenu();
		Assert.Same(options, manager.CurrentMenu);
		Assert.Equal(MenuStates.Removing, manager.GetMenuState(shop));
		Assert.Equal((1, 1), (shop.Activations, shop.Deactivations));

		// Pushing shop again and popping back to main removes both menus above it; main now has
		// two activations (its first push and this return) and one deactivation (when options
		// covered it).
		manager.GotoMenu(shop);
		manager.PopToMenu(main);
		Assert.Same(main, manager.CurrentMenu);
		Assert.Equal(new[] { MenuStates.Active, MenuStates.Removing, MenuStates.Removing }, states());
		Assert.Equal((2, 1), (main.Activations, main.Deactivations));

		// Within a hold, deactivating and reactivating main cancels out.
		using (manager.Hold())
		{
			manager.GotoMenu(options);
			manager.PopToMenu(main);
		}
		// Main's counts stay at (2, 1), so the hold made no deactivate or activate calls on it.
		Assert.Equal((2, 1), (main.Activations, main.Deactivations));
		Assert.Equal(new[] { MenuStates.Active, MenuStates.Removing, MenuStates.Removing }, states());
	}
}
