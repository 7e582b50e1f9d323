/*
 * Runs the round lifecycle for a single hero Animal. The hero is built from the saved unlocked
 * selection, or from the default unlock. BeginRound starts the Composer, Chef, cage and island
 * collection; EndRound folds the run's stats into the global and best counters and pays out the
 * gathered fruit plus a distance bonus. Reset ends any active round, tears down those subsystems
 * and returns the hero, paused, to the spawn point; Restart is Reset followed by BeginRound. Each
 * frame, Update raises Score from the hero's x and switches the tutorial UI when the hero's island
 * belongs to a different tutorial.
 */
using System.Linq;
using UnityEngine;
using DORDETEC;

public class GameManager : MonoBehaviour
{
	public Animal Hero { get { return hero; } }
	public int ReviveCount { get; private set; }

	public Transform SpawnPoint;
	public UnlockAnimal DefaultAnimalUnlock;
	public IslandCollection IslandCollection;
	public Composer Composer;
	public Chef Chef;
	public InGameUI InGameUI;
	public UnlocksManager UnlocksManager;
	public int GameFruit;
	public int Score;

	private Animal hero;
	public StartCage Cage;
	public Animal AnimalPrefab;
	public AnimalFeatures AnimalFeaturesPrefab;
	public StatCounter GlobalStats;
	public StatCounter BestStats;
	public int FruitBonusTierDistance;
	public int[] FruitBonuses;

	public bool IsTutorialActive { get { return Hero.TutorialActive; } }

	public BaseTutorial CurrentlyRunningTutorial;
	public BaseTutorial PreviousRunningTutorial;

	protected void Start()
	{
		LoadSelectedAnimal();
	}

	public void Update()
	{
		if (Hero != null)
		{
			// After a tutorial, distance counts only from the tutorial end (0 in a round without
			// one), so tutorial islands earn no score.
			float startX = SpawnPoint.position.x + 3;
			startX = Mathf.Max(Hero.TutorialEndX, startX);

			// Score only ever rises within a round. For example, a spawn at x 10 gives startX 13,
			// and a hero at x 63 gives (63 - 13) / 5 = 10.
			Score = Mathf.Max(Score, (int)(Hero.Position.x - startX) / 5);

            Island runningIsland = Hero.RunningIsland;
            // The tutorial only switches while the hero is on an island, so in the gaps between
            // islands the last tutorial keeps its UI.
            if(runningIsland != null && CurrentlyRunningTutorial != runningIsland.Tutorial)
            {
                if (CurrentlyRunningTutorial != null)
                {
                    CurrentlyRunningTutorial.NotifyUIActive(false);
                }
                // The tutorial just left is kept so that GetTutorialUIActivation can still answer
                // for it.
                PreviousRunningTutorial = CurrentlyRunningTutorial;
                CurrentlyRunningTutorial = runningIsland.Tutorial;
                if (CurrentlyRunningTutorial != null)
                {
                    CurrentlyRunningTutorial.NotifyUIActive(true);
                }
            }
		}
	}

	public void LoadSelectedAnimal()
	{
		UnlockAnimal animalUnlock = GetSelectedStartAnimal();
		if (animalUnlock != null)
		{
			ChangeHeroVariant(animalUnlock);
		}
		// A null hero means no saved selection was found or it was locked, so the default animal
		// is used and also saved as the selection.
		if (hero == null)
		{
			ChangeHeroVariant(DefaultAnimalUnlock);
			SetStartHero(DefaultAnimalUnlock);
		}
	}
	public void SetStartHero(UnlockAnimal animal)
	{
		PlayerPrefs.SetString(UnlocksManager.CurrentAnimalPrefsKey, animal.Identifier);
		PlayerPrefs.Save();
	}
	public UnlockAnimal GetSelectedStartAnimal()
	{
		if (PlayerPrefs.HasKey(UnlocksManager.CurrentAnimalPrefsKey))
		{
			string currentAnimal = PlayerPrefs.GetString(UnlocksManager.CurrentAnimalPrefsKey);
			for (int ii = 0; ii < UnlocksManager.Animals.Length; ii++)
			{
				UnlockAnimal unlockables = UnlocksManager.Animals[ii];
				// An identifier that matches but belongs to a locked animal is skipped, which
				// yields null unless a later entry matches and is unlocked.
				if (unlockables.Identifier != currentAnimal)
					continue;

				if (unlockables.Unlocked)
				{
					return unlockables;
				}
			}
		}
		return null;
	}

	private bool roundActive = false;
	public void BeginRound()
	{
		// The round only logs here and then carries on starting.
		if (roundActive)
		{
			Debug.LogError("Round already active!");
		}
		roundActive = true;
		Debug.Log("Starting round...");

		bool tutorial = UnlocksManager.IsTutorialEnabled;
		// Tutorial rounds always replace the hero with the default animal, whatever animal was
		// selected.
		if (tutorial)
			ChangeHeroVariant(DefaultAnimalUnlock);
		Composer.BeginRound(hero, tutorial);
		Chef.BeginRound(hero);
		if (Cage != null)
		{
			Cage.BeginRound(hero);
		}
		IslandCollection.BeginRound(hero.transform);
		hero.SetTutorial(tutorial);

		ReviveCount = 0;

		string analyticKey = hero.Features.Archetype.PlayAsAchievement;
		if (!string.IsNullOrEmpty(analyticKey))
		{
			Social.UnlockAchievement(analyticKey);
		}
		GlobalStats.Increment("Plays", 1);

		PreviousRunningTutorial = null;
		CurrentlyRunningTutorial = null;
	}
	public PostGameBonuses EndRound()
	{
		if (!roundActive)
		{
			Debug.LogError("Round not active!");
		}
		roundActive = false;

		GlobalStats.IncrementFromCounter(hero.RunStats);
		BestStats.BestFromCounter(hero.RunStats);
		hero.RunStats.Reset();

		if (UnlocksManager.IsTutorialEnabled)
		{
			// The tutorial counts as finished once the hero has left tutorial mode, or at once
			// when the state is OneRound.
			if (!hero.TutorialActive || UnlocksManager.TutorialState == UnlocksManager.TutorialStates.OneRound)
			{
				UnlocksManager.NotifyTutorialFinished();
			}
		}

		int fruitBonus = CalculateFruitBonus(Score);

		int bonusFruit = GameFruit + fruitBonus;
		UnlocksManager.AddFruitCurrency(bonusFruit, UnlocksManager.FruitIncomeDomains.Gathered);

		PreviousRunningTutorial = null;
		CurrentlyRunningTutorial = null;

		return new PostGameBonuses() { FruitBonus = fruitBonus };
	}

	public struct PostGameBonuses
	{
		public int FruitBonus;
	}

	public void Reset()
	{
		if (roundActive)
		{
			EndRound();
		}
		Debug.Log("Ending round...");
		Composer.EndRound();
		Chef.EndRound();
		IslandCollection.EndRound();
		ResetHero();
		GameFruit = 0;
		Score = 0;
		Swarm[] swarms = GetComponentsInChildren<Swarm>();
		for (int ii = 0; ii < swarms.Length; ii++)
		{
			if (swarms[ii].Target == null) continue;
			// Only swarms that have a target are destroyed; swarms without one are left in place.
			ManagedPool.Destroy(swarms[ii].gameObject);
		}
	}

	private int CalculateFruitBonus(int distance)
	{
		// FruitBonusTierDistance must be non-zero. For example, with a tier distance of 100 and
		// bonuses [0, 5, 10], a score of 250 reaches tier 2 and earns 10, and a score of 900 is
		// clamped to the last tier.
		int bonusTier = distance / FruitBonusTierDistance;
		return FruitBonuses[Mathf.Clamp(bonusTier, 0, FruitBonuses.Length - 1)];
	}

	public void Animal_OnFruit(Animal animal, Fruit fruit)
	{
		GameFruit += fruit.FruitGranted;
		if (InGameUI.IsActiveOrDialog)
		{
			InGameUI.Game_OnFruit(animal, fruit);
		}
	}

	public void ChangeHeroVariant(UnlockAnimal unlockAnimal)
	{
		AnimalFeatures animal = CreateAnimalFeatures(unlockAnimal.Archetype, unlockAnimal.UpgradeLevels);
		AnimalVisuals visuals = unlockAnimal.Visuals;
		if (hero != null)
		{
			// The handler is unsubscribed before the old hero is destroyed, so fruit events stop
			// reaching this manager from that hero.
			hero.OnFruit -= this.Animal_OnFruit;
			Destroy(hero.gameObject);
			hero = null;
		}
		hero = AnimalPrefab.Instantiate(IslandCollection);
		hero.name = unlockAnimal.name;
		hero.transform.parent = transform;
		hero.SetFeatures(animal, false);
		hero.SetVisuals(visuals, true);
		for (int ii = 0; ii < unlockAnimal.Archetype.AdditionalAchievementHooks.Length; ii++)
		{
			hero.RunStats.GetComponent<StatAchievementTrigger>().AddHook(unlockAnimal.Archetype.AdditionalAchievementHooks[ii]);
		}
		hero.OnFruit += this.Animal_OnFruit;
		ResetHero();

		(InGameUI.Camera as ChaseCamera).Following = hero;
	}

	private AnimalFeatures CreateAnimalFeatures(AnimalArchetype archetype, int[] upgradeLevels)
	{
		AnimalFeatures animal = Instantiate(AnimalFeaturesPrefab);
		if (archetype != null)
		{
			animal.Archetype = archetype;
			// The loop is bounded by both arrays, so extra levels or paths are ignored. A level of
			// 0 or less is skipped, and higher levels are clamped to the path's MaxLevel.
			for (int ii = 0; ii < archetype.UpgradePaths.Length && ii < upgradeLevels.Length; ii++)
			{
				UpgradePath upgrade = archetype.UpgradePaths[ii];
				if (upgrade == null)
					continue;

				int id = upgradeLevels[ii];
				if (id > 0)
				{
					upgrade.Apply(animal, Mathf.Clamp(id, 0, upgrade.MaxLevel));
				}
			}
		}
		return animal;
	}

	private void ResetHero()
	{
		// The hero is placed one radius above the spawn point and paused; it stays bound to the
		// cage when one exists.
		hero.Restart(UnityHelper.XY(SpawnPoint.position + new Vector3(0, hero.Radius, 0)));
		hero.Paused = true;
		if (Cage != null)
		{
			Cage.Bind(hero);
		}
	}

	public void Restart()
	{
		Reset();
		BeginRound();
	}

	public void Revive()
	{
		Hero.Revive();
		ReviveCount++;
	}

	public float GetTutorialUIActivation<Tutorial>(float duration, float offset) where Tutorial : BaseTutorial
	{
		// The current tutorial takes precedence over the previous one, and 0 is returned when
		// neither is of the requested type.
		if(CurrentlyRunningTutorial is Tutorial)
		{
			return CurrentlyRunningTutorial.GetUIActivation(duration, offset);
		}
		if (PreviousRunningTutorial is Tutorial)
		{
			return PreviousRunningTutorial.GetUIActivation(duration, offset);
		}
		return 0;
	}
}
