/*
 * Builds the game's whole level in code: Build makes a Scene, whose Create adds every object,
 * wires each component's fields to the others and sets the tuning numbers, while small helpers
 * make the prefabs, obstacles, island builders, menus and stat counters. The static tables at the
 * top feed both RegisterResources, which lists the achievement ids for the services config, and
 * Create, which hooks those same ids to stats and unlocks, so the two must stay in step. Live
 * objects go under the level root and templates under the prefabs root. Fill then gives empty art,
 * sound and style fields a placeholder or a shared object, and only after that is the level root
 * activated. Program calls RegisterResources before Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DORDETEC;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part of loading the level: builds the game's objects, wires the fields its code reads
/// and sets the tuning numbers. Everything is built under an inactive root and woken at once, as a
/// loaded level wakes; prefabs stay under an inactive root of their own, as assets do.
/// </summary>
public class Scene
{
	/// <summary>
	/// Run stat names, used three times: for each run's counter, for the best-of counter, and with
	/// "Plays" put in front for the global counter.
	/// </summary>
	static readonly string[] RunStatNames = { "DistanceRun", "Jumps", "Skips", "SkipsInARow", "Dashes", "FruitGathered", "TargetsHit",
		"BramblesHit", "BramblesSmashed", "HivesHit", "HivesSmashed", "CagesHit", "CagesSmashed" };
	/// <summary>
	/// Name and fruit cost of each animal; a negative cost is sold by the store (product "animal_name").
	/// </summary>
	static readonly (string Name, int Cost, string Description)[] AnimalTable = {
		("Pig", 0, "Tough and cheerful."), ("Rabbit", 250, "Quick on its feet."), ("Frog", 500, "Born to skip."),
		("Cat", 1000, "Always lands well."), ("Dog", 1500, "Loyal and fast."), ("Boar", 2500, "Smashes through."),
		("Deer", 4000, "Light and graceful."), ("Monkey", 6000, "Climbs anything."), ("Lion", -1, "King of the islands.") };
	/// <summary>
	/// A theme with cost 0 starts unlocked; the names double as object names and, for "Winter",
	/// pick the snow weather.
	/// </summary>
	static readonly (string Name, int Cost)[] ThemeTable = { ("Paradise", 0), ("Autumn", 1000), ("Winter", 3000) };
	/// <summary>
	/// Each row is stat, achievement id and target; the id and target go into the config, and the
	/// stat and id go into the counter's achievement trigger.
	/// </summary>
	static readonly (string Stat, string Id, int Target)[] GlobalHooks = { ("Plays", "Plays100", 100), ("Skips", "Skips500", 500),
		("HivesSmashed", "HiveSmasher", 50), ("CagesSmashed", "Rescuer", 25) };
	/// <summary>
	/// Hooks on the best-of counter, so each target is reached by one run's best value rather than
	/// a total.
	/// </summary>
	static readonly (string Stat, string Id, int Target)[] BestHooks = { ("DistanceRun", "Distance1000", 1000), ("SkipsInARow", "SkipsInARow10", 10) };
	/// <summary>
	/// Hooks on the per-run counter, which is rebuilt with each hero and not saved.
	/// </summary>
	static readonly (string Stat, string Id, int Target)[] RunHooks = { ("FruitGathered", "FruitInARun100", 100) };
	/// <summary>
	/// Becomes achievements "FruitTotal0" to "FruitTotal4" by index: 100 is "FruitTotal0", 100000
	/// is "FruitTotal4".
	/// </summary>
	static readonly int[] FruitTotalTargets = { 100, 1000, 5000, 20000, 100000 };
	/// <summary>
	/// Font sizes keyed by the style name, which is the name of the field asking for the style; a
	/// name not listed gets size 20.
	/// </summary>
	static readonly Dictionary<string, int> FontSizes = new Dictionary<string, int> {
		{ "ScoreFont", 32 }, { "FruitCurrencyStyle", 28 }, { "TitleFont", 32 }, { "TaglineFont", 18 }, { "DescriptionFont", 16 },
		{ "DescriptionStyle", 16 }, { "QuoteStyle", 16 }, { "AmountFont", 28 }, { "AnimalTitleStyle", 28 }, { "ThemeLabelStyle", 32 },
		{ "TapFont", 36 }, { "ScoreValueStyle", 36 }, { "CountValueStyle", 28 } };

	/// <summary>
	/// Set during Create so the caller can reach the game, the menu manager and the main menu after
	/// Build returns.
	/// </summary>
	public GameManager Game;
	public MenuManager Menus;
	public MainMenu MainMenu;

	/// <summary>
	/// The two roots: level is activated at the end of Create, prefabs never is.
	/// </summary>
	GameObject level, prefabs;
	/// <summary>
	/// Caches keyed by name, so every field of the same name gets one shared generator or style.
	/// </summary>
	readonly Dictionary<string, SoundGenerator> sounds = new Dictionary<string, SoundGenerator>();
	readonly Dictionary<string, UIStyle> styles = new Dictionary<string, UIStyle>();

	/// <summary>
	/// The SDK's resources, as the build's Resources folder holds them: the game services' config with
	/// every achievement the code unlocks or sets and the leaderboard "Main". No store config: the editor
	/// store would sell its products without payment.
	/// </summary>
	public static void RegisterResources()
	{
		// Achievements that are not driven by the hook tables; "AllAnimals" targets the number of
		// animal rows, 9 here.
		var ids = new List<(string Id, int Target)> { ("NoThornsBefore60", 1), ("AllAnimals", AnimalTable.Length), ("AllUpgrades", 1),
			("NoFruit", 1), ("JumpOverHive", 1), ("FrogSkips", 100) };
		// The Select index i numbers the fruit totals, giving each its own id and target.
		ids.AddRange(FruitTotalTargets.Select((target, i) => ("FruitTotal" + i, target)));
		// One "PlayAs" achievement per animal with target 1, matching the PlayAsAchievement set on
		// each archetype.
		ids.AddRange(AnimalTable.Select(a => ("PlayAs" + a.Name, 1)));
		// The hooked achievements take their targets from the same tables that wire the stat
		// triggers.
		ids.AddRange(GlobalHooks.Concat(BestHooks).Concat(RunHooks).Select(h => (h.Id, h.Target)));
		var config = new GameObject("GamingConfig").AddComponent<GamingConfig>();
		// Each id and target becomes one Achievement entry in the config, in the order built
		// above.
		config.Achievements = ids.Select(a => new GamingConfig.Achievement { AchievementId = a.Id, TargetValue = a.Target }).ToArray();
		config.Leaderboards = new[] { new GamingConfig.Leaderboard { LeaderboardId = "Main" } };
		// Registered under this resource path so that code loading the services config by path
		// finds it.
		Host.RegisterResource("DORDETEC/GamingConfig", config);
	}

	/// <summary>
	/// The rect of the last text the last frame drew equal to text (case aside), or null.
	/// </summary>
	public static Rect? Find(string text)
	{
		// Matches only drawn text, since texture-only draws have no text; with several matches the
		// one drawn last wins, and with none the result is null instead of a rect.
		return Host.Drawn.LastOrDefault(d => string.Equals(d.Text, text, StringComparison.OrdinalIgnoreCase))?.Rect;
	}

	public static Scene Build()
	{
		// Create fills the instance fields, so Build is the only way the scene's roots and caches
		// get set up.
		var scene = new Scene();
		scene.Create();
		return scene;
	}

	void Create()
	{
		Host.SetQualityLevels(3, "LowNoAA", "LowMSAAx4", "HighNoAA", "HighMSAAx4");
		// Both roots start inactive so that components added below do not wake until their fields
		// are wired.
		level = new GameObject("Level");
		level.SetActive(false);
		prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var root = level.transform;

		// Cameras: the engine camera is moved to the BaseCamera of the current menu.
		var cameraObject = Add("Main Camera", root, 0, 3, -10);
		// This camera is handed to the theme manager; menus and the game camera only name
		// positions for it.
		var camera = cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<AudioListener>();
		// The wind area is only a box that the winds spawn in; disabled, it takes no part in
		// collisions.
		var windArea = Add<BoxCollider>("WindArea", cameraObject.transform, 0, -2, 12);
		windArea.size = new Vector3(20, 2, 6);
		windArea.enabled = false;
		var cameraManager = Add<CameraManager>("CameraManager", root);
		var chase = Add<ChaseCamera>("GameCamera", root);
		// The chase camera sits 4 ahead and 2 above its target.
		chase.Offset = new Vector3(4, 2, 0);

		// The water at height 0 (Animal's buoyancy acts below y 0), its look, and the wind over it.
		var water = Add<Water>("Water", root);
		// The water's look is a WaterVisual on an object that also carries a MeshRenderer.
		var waterVisual = Add<MeshRenderer>("WaterVisual", root).gameObject.AddComponent<WaterVisual>();
		waterVisual.Water = water;
		var quality = Add<QualityManager>("QualityManager", root);
		water.QualityManager = quality;
		// The ripple prefab reads its four child models through these fields, so each must be set
		// before the level wakes.
		var ripple = Prefab<Ripple>("Ripple");
		ripple.Ripple1 = Model(ripple.transform, "Ripple1").transform;
		ripple.Ripple2 = Model(ripple.transform, "Ripple2").transform;
		ripple.Splash1 = Model(ripple.transform, "Splash1").transform;
		ripple.Splash2 = Model(ripple.transform, "Splash2").transform;
		water.RipplePrefab = ripple.transform;
		// Skip splashes are recycled after one second instead of being destroyed.
		var skip = Prefab<DestroyAfter>("Skip");
		skip.Recycle = true;
		skip.Duration = 1;
		Model(skip.transform, "SkipSplash").gameObject.AddComponent<Splash>();
		// xsTimeOffsets is set as the field stands, to -0.3 for the spray.
		Model(skip.transform, "SkipSpray").gameObject.AddComponent<Splash>().xsTimeOffsets = -0.3f;
		water.SkipPrefab = skip.transform;
		water.WakePrefab = Prefab<Wake>("Wake");
		water.WakePrefab.Ripple = Model(water.WakePrefab.transform, "WakeRipple").transform;
		Add<LineRenderer>("WakeTrail", water.WakePrefab.transform, 0, 0.05f);
		// The two winds are listed as high-quality entities, so the quality manager can switch
		// them as a group.
		var winds = new GameObject[2];
		for (int i = 0; i < winds.Length; i++)
		{
			var wind = Add<Wind>("Wind" + i, root);
			wind.SpawnBox = windArea;
			winds[i] = wind.gameObject;
		}
		quality.HighQualityEntities = winds;

		// The permanent start island, with the start cage and the sleeping chef on it.
		var islands = Add<IslandCollection>("IslandCollection", root);
		// Islands unload at 30 while the composer loads up to 40 ahead.
		islands.UnloadDistance = 30;
		var start = IslandObject("StartIsland", islands.transform);
		start.IsPermanent = true;
		// The start island spans x -20 to 40 with its top at y 1 and its bottom at y -2.
		start.Points = new[] { new Vector2(-20, 1), new Vector2(40, 1), new Vector2(40, -2), new Vector2(-20, -2) };
		// The end node is made first so the start node's Next can point at it; the path runs along
		// the top from x -20 to 40, where the composer starts building (StartX 40, StartY 1).
		var startEnd = new PathingNode { LocalPosition = new Vector2(40, 1), Position = new Vector2(40, 1) };
		start.Pathing = new[] { new PathingNode { LocalPosition = new Vector2(-20, 1), Position = new Vector2(-20, 1), Next = startEnd }, startEnd };

		// The start cage sits on the island top at y 1, with the animal parent half a unit above
		// it.
		var cage = Add<StartCage>("StartCage", root, 0, 1);
		cage.gameObject.AddComponent<Animation>();
		cage.AnimalParent = Add("AnimalParent", cage.transform, 0, 0.5f).transform;
		Model(cage.transform, "CageBars");
		cage.StartAnimationTime = 1;
		cage.StartAnimationSpeed = 1;
		cage.IdleAnimationSpeed = 1;

		// The chef waits at x 6 on the start island.
		var chef = Add<Chef>("Chef", root, 6, 1);
		chef.Animator = chef.gameObject.AddComponent<Animator>();
		chef.Follower = chef.gameObject.AddComponent<Follower>();
		// The follower is off at first; the chef wakes when something comes within WakeupDistance
		// 3.
		chef.Follower.enabled = false;
		Follow(chef.Follower, islands, water);
		// Set after Follow, which writes 2, so the chef ends with speed 3; swapping these lines
		// would undo it.
		chef.Follower.SpeedConstant = 3;
		chef.WakeupDistance = 3;
		Model(chef.transform, "ChefModel");

		// The game, the hero prefab and the stats.
		var game = Add<GameManager>("GameManager", root);
		Game = game;
		// The spawn point is a child of the game manager at local height 1, level with the island
		// top.
		game.SpawnPoint = Add("SpawnPoint", game.transform, 0, 1).transform;
		game.IslandCollection = islands;
		game.Chef = chef;
		game.Cage = cage;
		game.FruitBonusTierDistance = 100;
		game.FruitBonuses = new[] { 0, 10, 25, 50, 100 };
		// Global stats add "Plays" to the run stats and save under "Stats.Global"; best stats save
		// under "Stats.Best".
		game.GlobalStats = Stats("GlobalStats", game.transform, RunStatNames.Prepend("Plays"), GlobalHooks, "Stats.Global");
		game.BestStats = Stats("BestStats", game.transform, RunStatNames, BestHooks, "Stats.Best");
		cage.GameManager = game;
		var wobbler = Add<ObstacleWobbler>("ObstacleWobbler", root);
		wobbler.Game = game;
		var shadow = Add<BlobShadow>("HeroShadow", root);
		shadow.IslandCollection = islands;
		shadow.QualityManager = quality;
		var shadowFollow = shadow.gameObject.AddComponent<MoveToTransform>();
		shadowFollow.MakeFollowPlayer = true;
		shadowFollow.Rotation = false;

		// The base tuning for every animal; the upgrade paths name three of these fields ("HPMax",
		// "BoostMax", "RunSpeedMax") and add to them per level.
		var features = Prefab<AnimalFeatures>("AnimalFeatures");
		features.HPMax = 3;
		features.HPRegen = 0.05f;
		features.RunSpeedMin = 5;
		features.RunSpeedMax = 8;
		features.DashDuration = 0.5f;
		features.DashSpeedMin = 14;
		features.DashSpeedMax = 18;
		features.Acceleration = 10;
		features.Deceleration = 20;
		features.ChaseDistanceMin = 4;
		features.ChaseDistanceMax = 10;
		features.CameraDistanceMin = 10;
		features.CameraDistanceMax = 12;
		features.BoostMax = 3;
		features.BoostPerFruit = 0.2f;
		features.BoostFromSmashingBrambles = 0.5f;
		features.BoostFromSmashingHives = 1;
		features.AirJumpMax = 1;
		features.AirJumpFactor = 0.8f;
		features.JumpVelocity = 10;
		features.SkipVelocity = 7;
		features.JumpingLungeSpeedFactorBonus = 0.1f;
		features.WaterHealingMax = 1;
		features.WaterHealingRate = 1;
		features.BubblesFromWater = 1;
		features.DamageInvulnerability = 1.5f;
		features.HealthFromAnimals = 1;
		features.FruitFromAnimals = 6;
		game.AnimalFeaturesPrefab = features;

		// One fruit prefab per name, built by the Fruit method and shared by every fruit spawner
		// below.
		var fruits = new[] { "Apple", "Pear", "Plum" }.Select(Fruit).ToArray();
		// Built in AnimalTable order so visuals[i] matches the unlock made for row i.
		var visuals = AnimalTable.Select(a => Visuals(a.Name)).ToArray();
		var hero = Hero(chase, water);
		game.AnimalPrefab = hero;

		// The level generator: tutorials first, then sequences of island builders from the tables.
		var composer = Add<Composer>("Composer", root);
		composer.Islands = islands;
		composer.FruitPrefabs = fruits;
		composer.LoadDistance = 40;
		composer.StartX = 40;
		composer.StartY = 1;
		composer.ChefPrefab = chef;
		// The campfire prefab is a front-layer decor with a Campfire added, handed over through
		// its Obstacle.
		composer.CampfirePrefab = Decor("Campfire", Obstacle.ObstacleLayers.Front, 1, 0).gameObject.AddComponent<Campfire>().GetComponent<Obstacle>();
		game.Composer = composer;
		// The empty island template is deactivated on its own object as well as lying under the
		// inactive prefabs root.
		var island = IslandObject("Island", prefabs.transform);
		island.gameObject.SetActive(false);
		// One bramble prefab serves the jumping and dashing tutorials and the thorny and rescue
		// builders.
		var bramble = Bramble();
		var jumping = Tutorial<JumpingTutorial>(composer, island);
		jumping.Chef.Text = "Tap the left side to jump!";
		jumping.RequiredObjectives = 1;
		jumping.BramblePrefab = bramble;
		jumping.ObjectivePrefab = Objective();
		var dashing = Tutorial<DashingTutorial>(composer, island);
		dashing.DashChef.Text = "Tap the right side to dash through brambles!";
		dashing.RequiredObstacles = 3;
		dashing.BramblePrefab = bramble;
		dashing.FruitPrefabs = fruits;
		var fruitTutorial = Tutorial<FruitTutorial>(composer, island);
		fruitTutorial.FruitChef.Text = "Jump for fruit to fill up your boost!";
		fruitTutorial.RequiredBoost = 2;
		fruitTutorial.FruitPrefabs = fruits;
		var clear = Tutorial<StateClearTutorial>(composer, island);
		clear.Chef.Text = "You're ready. Run!";
		// Min and max surface height are both 1, so the last tutorial island is flat at height 1
		// and 12 to 16 long.
		AutoSurface(clear.GetComponent<IslandBuilder>(), 1, 1, 12, 16);
		composer.Tutorials = new BaseTutorial[] { jumping, dashing, fruitTutorial, clear };

		// Five fruit in one row half a unit up; FruitLine gives it margin 5/2 + 0.5 = 3 and
		// placement width 5.
		var fruitLine = FruitLine("FruitLine", fruits, 5, 1, 0.5f);
		var fruitArc = FruitLine("FruitArc", fruits, 4, 2, 1.5f);
		// A single fruit on the surface, used by the skip sequence.
		var skipFruit = FruitLine("SkipFruit", fruits, 1, 1, 0);
		var decorations = new[] { Decor("Flower", Obstacle.ObstacleLayers.Front, 0.5f, 25), Decor("Bush", Obstacle.ObstacleLayers.Front, 1, 15),
			Decor("Rock", Obstacle.ObstacleLayers.Front, 1, 0) };
		var hive = Hive();
		var cagePrefab = Cage(visuals, fruits);
		var pickups = new[] { Pickup<BubblePickup>("BubblePickup"), Pickup<Magnet>("Magnet"), Pickup<MegaBoost>("MegaBoost"), Pickup<ScoreMultiplier>("ScoreMultiplier") };
		// Index 2 is the MegaBoost pickup, as listed in the line above.
		pickups[2].GetComponent<MegaBoost>().Duration = 4;
		// Each tuple is one decoration set: its prefabs, its density per unit of width and its
		// guaranteed spawns.
		var plain = Builder(composer, "Plain", island, (decorations, 0.3f, 0), (new[] { fruitLine, fruitArc }, 0.1f, 1));
		var thorny = Builder(composer, "Thorny", island, (decorations, 0.2f, 0), (new[] { bramble }, 0.1f, 1), (new[] { fruitLine }, 0.05f, 0));
		var hives = Builder(composer, "Hives", island, (decorations, 0.2f, 0), (new[] { hive }, 0.05f, 1), (new[] { fruitArc }, 0.05f, 0));
		// The cage set has density 0 and one guaranteed spawn, so its count does not grow with
		// island width.
		var rescue = Builder(composer, "Rescue", island, (decorations, 0.2f, 0), (new[] { cagePrefab }, 0, 1), (new[] { bramble }, 0.05f, 0));
		var treats = Builder(composer, "Treats", island, (decorations, 0.2f, 0), (pickups, 0, 1), (new[] { fruitLine }, 0.1f, 0));
		// Skip sequences keep gaps of 8 to 10 where the others use 2 to 4.
		var skips = Sequence<SkipSequence>(composer, "Skips", 8, 10, plain, plain);
		skips.Margin = 1;
		skips.MaxSpawns = 4;
		skips.SpawnPrefab = skipFruit;
		skips.SpawnHeight = 0.5f;
		// Table 0 is the warm-up and table 1 the main table; the loop index below points at table
		// 1.
		composer.SequenceTables = new[] {
			Table(composer, "Warmup", Sequence<Sequence>(composer, "Easy", 2, 3, plain, plain)),
			Table(composer, "Main", Sequence<Sequence>(composer, "Brambles", 2, 4, thorny, plain, thorny), Sequence<Sequence>(composer, "Hives", 2, 4, hives, plain),
				Sequence<Sequence>(composer, "Rescue", 2, 4, rescue, thorny), Sequence<Sequence>(composer, "Treats", 2, 4, treats, plain), skips) };
		composer.SequenceTableLoopIndex = 1;

		// Backdrop, clouds and the sun, far behind the islands.
		var backdrop = Add<BackdropManager>("Backdrop", root, 0, 0, 60);
		backdrop.CameraManager = cameraManager;
		// Each backdrop tile is a model under the prefabs root, spanning 30 to each side.
		backdrop.Prefabs = new[] { "Hills", "Trees" }.Select(n => new SpawnHorizontal.Tile { Object = Model(prefabs.transform, n).transform, SizeLeft = 30, SizeRight = 30 }).ToArray();
		// The sun follows the main camera and turns at rate 5, with a glow fading between alphas
		// 0.6 and 1 over a period of 4.
		var sun = Add<CloneAxis>("Sun", root, 0, 15, 80);
		sun.Following = cameraObject.transform;
		sun.gameObject.AddComponent<Rotate>().Rate = 5;
		var glow = Model(sun.transform, "SunGlow").gameObject.AddComponent<FadeInOut>();
		glow.AlphaMin = 0.6f;
		glow.AlphaMax = 1;
		glow.Period = 4;

		// Unlocks: the animals with their archetypes and upgrade paths, and the themes.
		var unlocks = Add<UnlocksManager>("UnlocksManager", root);
		game.UnlocksManager = unlocks;
		// One set of paths shared by every animal; each names the AnimalFeatures field it raises,
		// how much per level and up to which level.
		var paths = new[] { Upgrade("Hearts", "One more heart.", "HPMax", 1, 3), Upgrade("Boost", "Room for one more dash.", "BoostMax", 1, 3),
			Upgrade("Speed", "Runs faster.", "RunSpeedMax", 0.5f, 5) };
		var store = Add<Store>("Store", root);
		store.ReloadAttemptCooldown = 30;
		var purchases = new List<Purchasable>();
		// The loop index decides the start state and the default animal, so the first row is the
		// free starting animal.
		for (int i = 0; i < AnimalTable.Length; i++)
		{
			var a = AnimalTable[i];
			var unlock = Add<UnlockAnimal>(a.Name, unlocks.transform);
			unlock.Identifier = a.Name;
			unlock.Description = a.Description;
			unlock.StartsUnlocked = i == 0;
			// A negative cost means the store sells the animal, so its fruit cost is clamped to 0;
			// Lion's -1 becomes 0.
			unlock.Cost = Math.Max(a.Cost, 0);
			unlock.Visuals = visuals[i];
			unlock.UpgradeCostConstant = 100;
			unlock.UpgradeCostLevelFactor = 100;
			unlock.Archetype = unlock.gameObject.AddComponent<AnimalArchetype>();
			unlock.Archetype.UpgradePaths = paths;
			unlock.Archetype.PlayAsAchievement = "PlayAs" + a.Name;
			unlock.Archetype.NoFruitAchievement = "NoFruit";
			unlock.Archetype.JumpOverHiveAchievement = "JumpOverHive";
			// Only the frog gets an extra hook, counting its skips toward "FrogSkips", which the
			// config lists with target 100.
			if (a.Name == "Frog")
			{
				unlock.Archetype.AdditionalAchievementHooks = new[] { new StatAchievementTrigger.Hook { StatName = "Skips", AchievementId = "FrogSkips" } };
			}
			if (a.Cost < 0)
			{
				// Store-sold animals get a product id such as "animal_lion" with no fruit button,
				// and are later added to the store's products.
				unlock.Purchasable = Purchase(store, "animal_" + a.Name.ToLowerInvariant(), null);
				purchases.Add(unlock.Purchasable);
			}
			if (i == 0)
			{
				game.DefaultAnimalUnlock = unlock;
			}
		}

		// The theme manager gets every object a theme changes: quality, backdrop, water, composer,
		// camera, start island and chef camp.
		var themes = Add<ThemeManager>("ThemeManager", root);
		themes.QualityManager = quality;
		themes.Backdrop = backdrop;
		themes.Water = waterVisual;
		themes.Composer = composer;
		composer.ThemeManager = themes;
		themes.Camera = camera;
		themes.IslandsToChange = new[] { start };
		themes.PropsMaterials = new[] { Host.Placeholder<Material>("PropsMaterial") };
		// The chef camp prop sits at (9, 1, 1), beside the sleeping chef.
		themes.ThemeProp = Add<ThemeProp>("ChefCamp", root, 9, 1, 1);
		foreach (var t in ThemeTable)
		{
			var theme = Add<ThemeConfig>(t.Name, themes.transform);
			// Each theme gets its own "Grass" and "Sand" biome configs as children.
			theme.Biomes = new[] { "Grass", "Sand" }.Select(b => Add<BiomeConfig>(b, theme.transform)).ToArray();
			theme.ChefCampPropPrefab = Camp(t.Name + "Camp");
			if (t.Name == "Winter")
			{
				// Only Winter gets weather: a snow follower at the top of the screen, 10 units
				// out, left inactive until the theme turns it on.
				var snow = Add<ScreenSpaceFollower>("Snow", root);
				snow.ScreenY = 1;
				snow.Distance = 10;
				snow.gameObject.AddComponent<WaterSplash>().SplashSystem = snow.gameObject.AddComponent<ParticleSystem>();
				theme.WeatherParticles = snow.gameObject;
				snow.gameObject.SetActive(false);
			}
			var unlock = Add<UnlockTheme>(t.Name, unlocks.transform);
			unlock.Identifier = t.Name;
			unlock.Description = t.Name;
			// Themes with cost 0 (only Paradise here) start unlocked.
			unlock.StartsUnlocked = t.Cost == 0;
			unlock.Cost = t.Cost;
			unlock.Theme = theme;
		}

		// Platform services and the store's products.
		Add<VibrationManager>("VibrationManager", root);
		var social = Add<Social>("Social", root);
		social.FakeDelay = 1;
		var interstitials = Add<InterstitialManager>("InterstitialManager", root);
		interstitials.AttemptsBeforeFirstAd = 3;
		interstitials.SecondsBetweenAds = 180;
		interstitials.LoadRetryCooldown = 10;
		// These four singletons are named by their classes' SingletonName constants, so they can
		// be found by name.
		Add<SoundSourcePool>(SoundSourcePool.SingletonName, root);
		Add<ManagedPool>(ManagedPool.SingletonName, root);
		Add<Loop>(Loop.SingletonName, root);
		Add<Dispatch>(Dispatch.SingletonName, root);
		// The fruit products; the fruit doubler and unlimited fruit carry an amount of 0.
		var storeItems = new[] {
			Purchase(store, "fruit_small", Fruits("Fruit basket", "basket", 2500, "A basket full of fruit.")),
			Purchase(store, "fruit_large", Fruits("Fruit truck", "truck", 10000, "A truck full of fruit.")),
			Purchase(store, "fruit_doubler", Fruits("Fruit doubler", "doubler", 0, "All fruit you gather counts twice.")),
			Purchase(store, "unlimited_fruit", Fruits("Unlimited fruit", "unlimited", 0, "Unlock everything without spending fruit.")) };
		// The store sells the fruit products plus each store-sold animal.
		store.AvailablePurchases = storeItems.Concat(purchases).ToArray();
		unlocks.Store = store;
		unlocks.FruitDoublerProductId = "fruit_doubler";
		unlocks.UnlimitedFruitProductId = "unlimited_fruit";
		// These bonus amounts repeat the fruit buttons' FruitAmount values, 2500 and 10000, and
		// must be changed together with them.
		unlocks.FruitBonuses = new[] { new UnlocksManager.FruitBonus { ProductId = "fruit_small", Amount = 2500 },
			new UnlocksManager.FruitBonus { ProductId = "fruit_large", Amount = 10000 } };
		unlocks.Game = game;

		// Music and sound.
		var music = Add<MusicPlayer>("MusicPlayer", root);
		music.CurrentTrack = MusicPlayer.Tracks.Menu;
		var sound = Add<SoundPlayer>("SoundPlayer", root);

		// The menus.
		var menus = Add<MenuManager>("Menus", root);
		Menus = menus;
		unlocks.Menus = menus;
		menus.CameraManager = cameraManager;
		menus.GameCamera = chase;
		// The menus' default UI resources and the GUI shim sit on the menu manager's own object.
		menus.DefaultResources = menus.gameObject.AddComponent<UIResources>();
		menus.gameObject.AddComponent<GUIShim>();
		var controls = Add<ButtonFramed>("Controls", menus.transform);
		controls.gameObject.AddComponent<FillImage>();

		// The overload with coordinates gives the menu a BaseCamera under the level root at that
		// spot, where the engine camera is moved when the menu shows.
		var main = Menu<MainMenu>(menus, "MainMenu", 1.5f, 2.5f, -7);
		MainMenu = main;
		main.Game = game;
		main.Title = Add<Image>("Title", main.transform);
		menus.StartingMenu = main;
		var options = Menu<OptionsMenu>(menus, "OptionsMenu", -4, 3, -9);
		// Each badge is a WebLink child of the options menu carrying a name and a URL.
		options.CreditsContent = new WindowContents { TitleText = "Credits", TaglineText = "Made by a small team", Badges = new[] { Link(options, "Website", "https://example.com/"), Link(options, "Twitter", "https://twitter.com/") } };
		options.MusicContent = new WindowContents { TitleText = "Music", TaglineText = "Songs by our composer", Badges = new[] { Link(options, "Listen", "https://example.com/music") } };
		options.MusicPlayer = music;
		options.SoundPlayer = sound;
		options.QualityManager = quality;
		options.UnlocksManager = unlocks;
		options.AutoScrollWaitTime = 6;
		options.AutoScrollPeriod = 4;
		var animals = Menu<AnimalSelectListMenu>(menus, "AnimalSelectListMenu", 3, 2, -6);
		animals.Game = game;
		animals.UnlocksManager = unlocks;
		var worlds = Menu<UnlockThemesMenu>(menus, "UnlockThemesMenu", 0, 6, -12);
		worlds.ThemeManager = themes;
		worlds.UnlocksManager = unlocks;
		worlds.PadlockImage = Add<Image>("Padlock", worlds.transform);
		var shop = Menu<ShopMenu>(menus, "ShopMenu", 8, 3, -8);
		shop.Unlocks = unlocks;
		shop.Store = store;
		shop.StoreItems = storeItems;
		// Menus made without coordinates get no BaseCamera of their own.
		var inGame = Menu<InGameUI>(menus, "InGameUI");
		inGame.Camera = chase;
		inGame.Game = game;
		inGame.MusicPlayer = music;
		inGame.Interstitials = interstitials;
		inGame.BoostY = 0.03f;
		inGame.BoostHeight = 50;
		inGame.HealthY = 0.97f;
		inGame.HealthHeight = 40;
		inGame.Water = waterVisual;
		inGame.AdShowDelay = 1;
		// The fruit zoomer lives under the in-game UI and draws its trails from a LineRenderer
		// prefab.
		inGame.FruitZoomer = Add<FruitZoomer>("FruitZoomer", inGame.transform);
		inGame.FruitZoomer.LineRendererPrefab = Prefab<LineRenderer>("Trail");
		game.InGameUI = inGame;
		var paused = Menu<PausedMenu>(menus, "PausedMenu");
		paused.LabelContent = new GUIContent("paused");
		paused.MusicPlayer = music;
		inGame.PausedUI = paused;
		var tap = Menu<TapToBreakMenu>(menus, "TapToBreakMenu");
		tap.InGameUI = inGame;
		inGame.TapToBreakUI = tap;
		var end = Menu<EndGameUI_New>(menus, "EndGameUI");
		end.Social = social;
		// One placeholder icon per fruit prefab, named after it, in the fruit order.
		end.FruitIcons = fruits.Select(f => Host.Placeholder<Texture2D>(f.name + "Icon")).ToArray();
		end.MusicPlayer = music;
		end.MainMenu = main;
		end.Game = game;
		inGame.EndGameUI = end;
		main.OptionsMenu = options;
		main.ThemesMenu = worlds;
		main.ShopMenu = shop;
		main.GameUI = inGame;
		main.AnimalSelectList = animals;
		var overlay = Menu<Overlay>(menus, "Overlay");
		overlay.ShopMenu = shop;
		overlay.MainMenu = main;
		overlay.InGameMenu = inGame;
		overlay.UnlocksManager = unlocks;
		// Clouds come before the overlay in the overlay list.
		menus.OverlayMenus = new List<Menu> { Menu<Clouds>(menus, "Clouds"), overlay };
		// The dialogs are prefabs; the animal list reuses the unlock confirmation dialog instead
		// of making its own.
		unlocks.ConfirmationButtons = Dialog("ConfirmationDialog", "yes", "no");
		unlocks.InformationButtons = Dialog("InformationDialog", "shop", "ok");
		animals.ConfirmationButtons = unlocks.ConfirmationButtons;
		themes.WindowFrameStyle = Style("WindowFrame");

		// Blank art and sound, then the wake-up of the whole level.
		foreach (var behaviour in level.transform.GetComponentsInChildren<MonoBehaviour>(true).Concat(prefabs.transform.GetComponentsInChildren<MonoBehaviour>(true)).ToArray())
		{
			// At the top level the owner and the target are the same component and the prefix is
			// empty.
			Fill(behaviour, behaviour, "");
		}
		// The level wakes only now, after every field is wired and filled; the prefabs root stays
		// inactive.
		level.SetActive(true);
	}

	Animal Hero(ChaseCamera chase, Water water)
	{
		// The collider radius and the animal's Radius are both 0.5 and should stay equal.
		var hero = Prefab<SphereCollider>("Hero");
		hero.radius = 0.5f;
		hero.gameObject.AddComponent<HeroInputs>();
		var animal = hero.gameObject.AddComponent<Animal>();
		hero.gameObject.AddComponent<ActorDebug>();
		animal.Radius = 0.5f;
		animal.ChaseCamera = chase;
		animal.Water = water;
		animal.Bubble = Add<Bubble>("Bubble", hero.transform);
		Model(animal.Bubble.transform, "BubbleModel");
		// The bubble starts inactive, hidden until the hero gets one.
		animal.Bubble.gameObject.SetActive(false);
		animal.Dust = Add<ParticleSystem>("Dust", hero.transform);
		animal.DashDust = Add<ParticleSystem>("DashDust", hero.transform);
		animal.MovementAudioSource = hero.gameObject.AddComponent<AudioSource>();
		animal.FruitAudioSource = hero.gameObject.AddComponent<AudioSource>();
		// Run stats have no save key, so they are not saved, and they carry only the per-run
		// hooks.
		animal.RunStats = Stats("RunStats", hero.transform, RunStatNames, RunHooks, null);
		animal.Gravity = -30;
		animal.Buoyancy = 60;
		animal.WaterEntrySlowdownFactor = 0.3f;
		animal.SplashVelocityThreshold = 3;
		animal.DeadDrag = 3;
		animal.JumpGroundGraceDuration = 0.15f;
		animal.SkipGraceAbove = 0.5f;
		animal.SkipGraceBelow = 0.5f;
		animal.DashVerticalVelocityFactor = 0.2f;
		animal.DashGravityFactor = 0.3f;
		animal.DashBurstFactor = 1.2f;
		animal.CanVariantDash = true;
		animal.VariantDashTimerFactor = 0.5f;
		animal.TrampleDuration = 0.2f;
		animal.ReviveCounter = 1;
		animal.ReviveDuration = 1;
		animal.ReviveInvulnerabilityDuration = 2;
		animal.AirTiltRate = 5;
		animal.TiltRate = 10;
		animal.FruitPickupPitchDuration = 1;
		animal.FruitPickupPitchBonus = 0.05f;
		animal.FruitBonusPeriod = 10;
		animal.FruitScoreMultiplier = 1;
		animal.MagnetDuration = 8;
		animal.FollowerSpacing = 1.2f;
		var damage = Prefab<DamageEffect>("DamageEffect");
		damage.Alpha = 0.5f;
		damage.Duration = 0.4f;
		animal.DamageEffectPrefab = damage;
		return animal;
	}

	AnimalVisuals Visuals(string name)
	{
		// Prefab<Animator> puts the Animator on the object first, so the GetComponent below finds
		// it.
		var visuals = Prefab<Animator>(name + "Visuals").gameObject.AddComponent<AnimalVisuals>();
		visuals.Animator = visuals.GetComponent<Animator>();
		visuals.CagedRotation = 20;
		Model(visuals.transform, name + "Model");
		return visuals;
	}

	Fruit Fruit(string name)
	{
		// The Fruit component goes on a sphere trigger of radius 0.35 whose model spins at rate
		// 90.
		var fruit = Prefab<SphereCollider>(name);
		fruit.radius = 0.35f;
		Model(fruit.transform, name + "Model").gameObject.AddComponent<Rotate>().Rate = 90;
		return fruit.gameObject.AddComponent<Fruit>();
	}

	FruitLine FruitLine(string name, Fruit[] fruits, int count, int rows, float height)
	{
		var line = Prefab<FruitLine>(name);
		line.FruitPrefabs = fruits;
		line.FruitsSpawned = count;
		line.Rows = rows;
		line.Separation = 1;
		line.Height = height;
		line.Layer = global::Obstacle.ObstacleLayers.Fruit;
		// The margin is half the count plus half a unit, with placement width equal to the count;
		// four fruit give margin 2.5 and width 4.
		line.Margin = count / 2f + 0.5f;
		line.PlacementWidth = count;
		return line;
	}

	Obstacle Decor(string name, Obstacle.ObstacleLayers layer, float margin, float wobble)
	{
		var obstacle = Prefab<Obstacle>(name);
		obstacle.Layer = layer;
		obstacle.Margin = margin;
		// The placement width is twice the margin: a margin of 1.5 gives width 3.
		obstacle.PlacementWidth = margin * 2;
		obstacle.WobbleAmount = wobble;
		Model(obstacle.transform, name + "Model");
		return obstacle;
	}

	/// <summary>
	/// An obstacle the hero runs into: its trigger sits at height y above the ground.
	/// </summary>
	T Dangerous<T>(string name, float margin, float y, float radius) where T : Component
	{
		// Every dangerous obstacle is on the main layer with wobble 15, and its trigger sphere
		// sits at height y.
		var obstacle = Decor(name, global::Obstacle.ObstacleLayers.Main, margin, 15);
		var trigger = obstacle.gameObject.AddComponent<SphereCollider>();
		trigger.center = new Vector3(0, y, 0);
		trigger.radius = radius;
		// The identifier is the prefab name, "Bramble", "Hive" or "Cage".
		obstacle.gameObject.AddComponent<DangerousObstacle>().Identifier = name;
		// The caller gets the added T, and reaches the Obstacle on the same object with
		// GetComponent when it needs one.
		return obstacle.gameObject.AddComponent<T>();
	}

	Obstacle Bramble()
	{
		var bramble = Dangerous<Bramble>("Bramble", 1.5f, 0.4f, 0.4f);
		// The bramble's three states are separate child models; the stretch and break ones get
		// their own Animators.
		bramble.staticBramble = Model(bramble.transform, "StaticBramble").gameObject;
		bramble.stretchBramble = Model(bramble.transform, "StretchBramble").gameObject;
		bramble.stretchBramble.AddComponent<Animator>();
		bramble.breakBramble = Model(bramble.transform, "BreakBramble").gameObject;
		bramble.breakBramble.AddComponent<Animator>();
		bramble.ThornsPrefab = Prefab<Thorns>("Thorns");
		// Thorns left by a bramble last 6 seconds.
		bramble.ThornsPrefab.Duration = 6;
		Model(bramble.ThornsPrefab.transform, "ThornsModel");
		return bramble.GetComponent<Obstacle>();
	}

	Obstacle Hive()
	{
		var hive = Dangerous<Hive>("Hive", 2, 0.6f, 0.5f);
		hive.Animator = hive.gameObject.AddComponent<Animator>();
		var parts = Add("Visuals", hive.transform);
		hive.HiveTopHalfRenderer = Model(parts.transform, "HiveTop");
		hive.HiveBottomHalfRenderer = Model(parts.transform, "HiveBottom");
		Add("HiveAnchor", parts.transform, 0, 1.2f);
		hive.HitFadeDelay = 0.5f;
		// A trigger of radius 1 placed 3 above the hive detects the hero jumping over it.
		var over = Add<SphereCollider>("JumpOver", hive.transform, 0, 3);
		over.radius = 1;
		over.gameObject.AddComponent<JumpOverDetector>();
		hive.HeadHivePrefab = Prefab<HeadHive>("HeadHive");
		hive.HeadHivePrefab.Duration = 3;
		hive.HeadHivePrefab.transform.localPosition = new Vector3(0, 0.6f, 0);
		Model(hive.HeadHivePrefab.transform, "HeadHiveModel");
		var swarm = Prefab<Swarm>("Swarm");
		swarm.Animator = swarm.gameObject.AddComponent<Animator>();
		swarm.BuzzSource = swarm.gameObject.AddComponent<AudioSource>();
		// Five bee models are made and ActiveBees is 3.
		swarm.Bees = Enumerable.Range(0, 5).Select(i => Model(swarm.transform, "Bee" + i).transform).ToArray();
		swarm.ActiveBees = 3;
		swarm.LifeTime = 4;
		swarm.MoveSpeed = 7;
		// One swarm prefab fills both the swarm and the bees field.
		hive.SwarmPrefab = hive.BeesPrefab = swarm;
		return hive.GetComponent<Obstacle>();
	}

	Obstacle Cage(AnimalVisuals[] visuals, Fruit[] fruits)
	{
		var cage = Dangerous<Cage>("Cage", 2, 2.3f, 0.6f);
		cage.AnimalVisualsParent = Add("AnimalParent", cage.transform, 0, 2).transform;
		cage.AnimalVisualsPrefabs = visuals;
		cage.CageAnimation = Model(cage.transform, "Bars").gameObject.AddComponent<Animation>();
		cage.FruitPrefabs = fruits;
		var follower = Prefab<Follower>("FollowerAnimal");
		// The freed animal's follower gets the shared follower numbers with no island collection
		// and no water.
		Follow(follower, null, null);
		var followerAnimal = follower.gameObject.AddComponent<FollowerAnimal>();
		followerAnimal.JumpHeightVariance = 0.2f;
		followerAnimal.JumpDistanceVariance = 0.3f;
		followerAnimal.TiltRate = 10;
		cage.FollowerPrefab = followerAnimal;
		return cage.GetComponent<Obstacle>();
	}

	Obstacle Pickup<T>(string name) where T : Component
	{
		var pickup = Decor(name, global::Obstacle.ObstacleLayers.Front, 1.5f, 0);
		// Pickups are placed upwards, with their trigger one unit above the ground.
		pickup.PlaceUpwards = true;
		var trigger = pickup.gameObject.AddComponent<SphereCollider>();
		trigger.center = new Vector3(0, 1, 0);
		trigger.radius = 0.5f;
		pickup.gameObject.AddComponent<T>();
		return pickup;
	}

	Transform Objective()
	{
		var objective = Prefab<SphereCollider>("Objective");
		objective.radius = 0.6f;
		objective.gameObject.AddComponent<Objective>().AnimationRate = 2;
		// The target model turns to face the camera.
		Model(objective.transform, "Target").gameObject.AddComponent<FaceCamera>();
		return objective.transform;
	}

	Transform Camp(string name)
	{
		var camp = Prefab<CombineChildren>(name);
		camp.gameObject.AddComponent<Campfire>();
		Model(camp.transform, "Tent");
		var quad = camp.gameObject.AddComponent<BoxCollider>();
		// A flat box, 4 by 2 with height 0, left disabled so it takes no part in collisions.
		quad.size = new Vector3(4, 0, 2);
		quad.enabled = false;
		var decorate = camp.gameObject.AddComponent<DecorateQuad>();
		// The log model is made under the prefabs root; the camp spawns 3 decorations from it.
		decorate.Decorations = new[] { new DecorateQuad.Decoration { Model = Model(prefabs.transform, "Log").transform } };
		decorate.SpawnCount = 3;
		return camp.transform;
	}

	void Follow(Follower follower, IslandCollection islands, Water water)
	{
		// Shared follower numbers, used by the chef and by the freed animals; callers may override
		// them afterwards.
		follower.IslandCollection = islands;
		follower.Water = water;
		follower.SpeedConstant = 2;
		follower.SpeedDistanceFactor = 3;
		follower.SlowDownAfterTargetDies = true;
		follower.SlowDownDeceleration = 5;
		follower.WaterDip = 0.3f;
		follower.JumpHeight = 1.5f;
		follower.JumpDistance = 3;
	}

	Island IslandObject(string name, Transform parent)
	{
		// The Island is fetched from the object that received IslandVisual, so IslandVisual must
		// bring an Island along or this returns null.
		var island = Add<IslandVisual>(name, parent).GetComponent<Island>();
		Add<IslandRipples>("Ripples", island.transform);
		return island;
	}

	T Tutorial<T>(Composer composer, Island island) where T : BaseTutorial
	{
		// The builder is named after the tutorial type and made under the composer.
		var builder = Add<IslandBuilder>(typeof(T).Name, composer.transform);
		builder.EmptyIslandPefab = island;
		return builder.gameObject.AddComponent<T>();
	}

	static void AutoSurface(IslandBuilder builder, int yMin, int yMax, int lengthMin, int lengthMax)
	{
		builder.AutoSurface = true;
		builder.AutoSurfaceYMin = yMin;
		builder.AutoSurfaceYMax = yMax;
		// The surface start height is always drawn from -1 to 1, whatever range the caller passes.
		builder.AutoSurfaceYStartMin = -1;
		builder.AutoSurfaceYStartMax = 1;
		builder.AutoSurfaceLengthMin = lengthMin;
		builder.AutoSurfaceLengthMax = lengthMax;
	}

	/// <summary>
	/// An island builder whose decoration tables each place one set: entries, density per unit of
	/// width, and spawns guaranteed.
	/// </summary>
	IslandBuilder Builder(Composer composer, string name, Island island, params (Component[] Entries, float Density, int Guaranteed)[] sets)
	{
		var builder = Add<IslandBuilder>(name, composer.transform);
		builder.EmptyIslandPefab = island;
		AutoSurface(builder, 1, 3, 12, 24);
		builder.AutomaticallyDecorate = true;
		// Each set gets its own DecorationTable with chance 1, and each entry's Obstacle is looked
		// up on the prefab.
		builder.DecorationTables = sets.Select(set =>
		{
			var table = Add<DecorationTable>(name + "Table", builder.transform);
			table.Chance = 1;
			// Minimum duplicates are forced only when a set has more than one entry.
			table.Sets = new[] { new DecorationTable.DecorationSet { Entries = set.Entries.Select(e => e.GetComponent<Obstacle>()).ToArray(),
				Density = set.Density, GuaranteedSpawns = set.Guaranteed, ForceMinimumDuplicates = set.Entries.Length > 1 } };
			return table;
		}).ToArray();
		return builder;
	}

	T Sequence<T>(Composer composer, string name, int gapMin, int gapMax, params IslandBuilder[] builders) where T : Sequence
	{
		var sequence = Add<T>(name, composer.transform);
		sequence.GapMin = gapMin;
		sequence.GapMax = gapMax;
		// One element per builder in the given order; a builder may repeat, as in "Easy" (plain,
		// plain).
		sequence.Elements = builders.Select(b => new Sequence.Element { Builder = b }).ToArray();
		return sequence;
	}

	static SequenceTable Table(Composer composer, string name, params Sequence[] sequences)
	{
		var table = Add<SequenceTable>(name, composer.transform);
		table.Sequences = sequences;
		return table;
	}

	UpgradePath Upgrade(string name, string description, string feature, float amount, int maxLevel)
	{
		var path = Add<UpgradePath>(name, level.transform);
		// One name serves as both identifier and display name.
		path.Identifier = path.DisplayName = name;
		path.Description = description;
		path.Feature = feature;
		path.AmountPerLevel = amount;
		path.MaxLevel = maxLevel;
		return path;
	}

	static StatCounter Stats(string name, Transform parent, IEnumerable<string> stats, (string Stat, string Id, int Target)[] hooks, string key)
	{
		var counter = Add<StatCounter>(name, parent);
		counter.Stats = stats.Select(s => new StatCounter.Stat(s)).ToArray();
		// A null key turns saving off, as for the run stats.
		counter.SerializationEnabled = key != null;
		counter.SerializationKey = key;
		counter.SerializationDelay = 1;
		var trigger = counter.gameObject.AddComponent<StatAchievementTrigger>();
		trigger.StatCounter = counter;
		trigger.Hooks = hooks.Select(h => new StatAchievementTrigger.Hook { StatName = h.Stat, AchievementId = h.Id }).ToArray();
		return counter;
	}

	static Purchasable Purchase(Store store, string productId, FruitButton button)
	{
		// The object is named after the product id.
		var purchasable = Add<Purchasable>(productId, store.transform);
		purchasable.ProductId = productId;
		purchasable.Button = button;
		return purchasable;
	}

	FruitButton Fruits(string name, string shortName, int amount, string description)
	{
		// The button is named by its short name and sits under the level root, not under the
		// store.
		var button = Add<FruitButton>(shortName, level.transform);
		button.Name = name;
		button.ShortName = shortName;
		button.FruitAmount = amount;
		button.Description = description;
		return button;
	}

	T Menu<T>(MenuManager menus, string name) where T : Menu
	{
		return Add<T>(name, menus.transform);
	}

	T Menu<T>(MenuManager menus, string name, float x, float y, float z) where T : Menu
	{
		var menu = Menu<T>(menus, name);
		// The menu's camera spot lives under the level root at the given position.
		menu.Camera = Add<BaseCamera>(name + "Camera", level.transform, x, y, z);
		return menu;
	}

	static WebLink Link(Menu menu, string name, string url)
	{
		var link = Add<WebLink>(name, menu.transform);
		link.Name = name;
		link.Url = url;
		return link;
	}

	ConfirmationButtons Dialog(string name, string confirm, string cancel)
	{
		var dialog = Prefab<ConfirmationButtons>(name);
		dialog.ConfirmContent = new GUIContent(confirm);
		dialog.CancelContent = new GUIContent(cancel);
		// The description starts empty, ready to be set when the dialog is used.
		dialog.Description = new GUIContent(string.Empty);
		return dialog;
	}

	/// <summary>
	/// A shared style named after the field that reads it; frames and panels get a blank background.
	/// </summary>
	UIStyle Style(string name)
	{
		// Made once per name; the cache is keyed by the field name, so every field of one name
		// shares a style.
		if (!styles.TryGetValue(name, out var style))
		{
			style = styles[name] = Add<UIStyle>(name, level.transform);
			int size;
			// "ScoreFont" gets 32, while a name missing from FontSizes, such as "WindowFrame",
			// gets 20.
			style.Style = new GUIStyle { fontSize = FontSizes.TryGetValue(name, out size) ? size : 20, alignment = TextAnchor.MiddleCenter };
			// The match is case-sensitive on the name: "WindowFrame" gets a placeholder
			// background.
			if (name.Contains("Frame") || name.Contains("Panel") || name.Contains("Selected"))
			{
				style.Style.normal.background = Host.Placeholder<Texture2D>(name);
			}
		}
		return style;
	}

	SoundGenerator Sound(string name)
	{
		// Made once per name with a single placeholder clip of the same name.
		if (!sounds.TryGetValue(name, out var sound))
		{
			sound = sounds[name] = Add<SoundGenerator>(name, level.transform);
			sound.Clips = new[] { Host.Placeholder<AudioClip>(name) };
		}
		return sound;
	}

	/// <summary>
	/// Gives every empty art and sound field a blank placeholder named after it (nested ones after
	/// their object and outer field), every empty sound effect a shared generator and every empty
	/// style a shared style.
	/// </summary>
	void Fill(Component owner, object target, string prefix)
	{
		// Walks the class and its bases but stops at the engine's own assembly, so engine base
		// classes are skipped; DeclaredOnly keeps each field to one visit.
		for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
		{
			foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Only public fields and fields marked SerializeField are filled.
				if (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))
				{
					continue;
				}
				var value = field.GetValue(target);
				var name = prefix + field.Name;
				var kind = field.FieldType;
				if (kind == typeof(Texture2D) || kind == typeof(AudioClip) || kind == typeof(Material) || kind == typeof(Mesh))
				{
					// The cast makes the null test use the engine's own equality on objects.
					if ((Object)value == null)
					{
						// The placeholder method is generic, so it is invoked through reflection
						// with the field's type and the prefixed name.
						field.SetValue(target, typeof(Host).GetMethod("Placeholder").MakeGenericMethod(kind).Invoke(null, new object[] { name }));
					}
				}
				else if (kind == typeof(SoundGenerator) && (Object)value == null)
				{
					// Sounds and styles are keyed by the bare field name, without the prefix, so
					// the same field name on any component gets one shared object.
					field.SetValue(target, Sound(field.Name));
				}
				else if (kind == typeof(UIStyle) && (Object)value == null)
				{
					field.SetValue(target, Style(field.Name));
				}
				else if (prefix == "" && value != null && kind.IsClass && kind.Assembly == typeof(Island).Assembly && kind.IsDefined(typeof(SerializableAttribute)))
				{
					// Nested names get the owner's object name and the field, as in
					// "Owner.Field.", before the inner field name.
					Fill(owner, value, owner.name + "." + field.Name + ".");
				}
			}
		}
	}

	static GameObject Add(string name, Transform parent, float x = 0, float y = 0, float z = 0)
	{
		var gameObject = new GameObject(name);
		// The position is local to the parent, so children move with it.
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = new Vector3(x, y, z);
		return gameObject;
	}

	static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float z = 0) where T : Component
	{
		return Add(name, parent, x, y, z).AddComponent<T>();
	}

	T Prefab<T>(string name) where T : Component
	{
		// Templates go under the inactive prefabs root, so they never wake.
		return Add<T>(name, prefabs.transform);
	}

	static Renderer Model(Transform parent, string name)
	{
		var model = Add<MeshFilter>(name, parent);
		// The placeholder mesh and material both take the model's name.
		model.sharedMesh = Host.Placeholder<Mesh>(name);
		var renderer = model.gameObject.AddComponent<MeshRenderer>();
		renderer.material = Host.Placeholder<Material>(name);
		return renderer;
	}
}
