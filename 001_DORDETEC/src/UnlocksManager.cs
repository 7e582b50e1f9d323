/*
 * Keeps the fruit currency, the fruit perks and the animal and theme unlocks, all mirrored to
 * PlayerPrefs. Awake gathers unlock components from children, sorts them, loads saved values and
 * subscribes to store events. Store callbacks then bind consumable fruit bonuses to products and
 * set the doubler and unlimited flags. AttemptUnlock unlocks directly with unlimited fruit, sends
 * purchasables to the store, or asks for confirmation before DoUnlock spends the cost. Achievement
 * progress is sent on Start and after gathered fruit or unlocks.
 */
using UnityEngine;
using System;
using System.Linq;

public class UnlocksManager : MonoBehaviour
{
	public const string FruitCurrencyKey = "FruitCurrency";
	public const string FruitLifetimeTotalKey = "FruitLifetimeTotal";
	public const string FruitDoublerKey = "FruitDoubler";
	public const string UnlimitedFruitKey = "UnlimitedFruit";
	public const string CurrentAnimalPrefsKey = "CurrentAnimal";
	public const string TutorialStateKey = "TutorialState";

	/// <summary>
	/// Only Gathered income counts toward the lifetime total and gets doubled.
	/// </summary>
	public enum FruitIncomeDomains { Gathered, Bought }
	public enum TutorialStates { Off, OneRound, UntilCompletion }

	[System.Serializable]
	public class FruitBonus
	{
		public string ProductId;
		public DORDETEC.Product Product;
		public int Amount;
	}

	public GameManager Game;
	public MenuManager Menus;
	public ConfirmationButtons ConfirmationButtons;
	public ConfirmationButtons InformationButtons;
	public TutorialStates TutorialState = TutorialStates.UntilCompletion;

	public int FruitCurrency;
	public int FruitLifetimeTotal;
	public Store Store;
	public string FruitDoublerProductId;
	public bool HasFruitDoubler;
	public string UnlimitedFruitProductId;
	public bool HasUnlimitedFruit;
	public FruitBonus[] FruitBonuses;
	public SoundGenerator FruitBonusConsumedSound;

	public UnlockAnimal[] Animals { get; set; }
	public UnlockTheme[] Themes { get; set; }

	public bool IsTutorialEnabled { get { return TutorialState != TutorialStates.Off; } }

	protected void Awake()
	{
		Animals = GetComponentsInChildren<UnlockAnimal>()
			.OrderBy ( x => x.Purchasable ? int.MaxValue : x.Cost )
			.ToArray();
		Themes = GetComponentsInChildren<UnlockTheme>()
			.OrderBy ( x => x.Cost )
			.ToArray();
		// Must come after Animals and Themes are built, since Load walks both arrays.
		Load();
				
		DORDETEC.Shopping.LoadStateChanged += OnShoppingLoaded;
		DORDETEC.Shopping.PurchasesUpdated += OnPurchasesUpdated;
	}
	
	protected void Start()
	{
		CheckFruitLifetimeAchievements();
		CheckUnlockAchievements();
	}

	private void Load()
	{
		FruitCurrency = PlayerPrefs.GetInt(FruitCurrencyKey, 0);
		FruitLifetimeTotal = PlayerPrefs.GetInt(FruitLifetimeTotalKey, 0);
		HasFruitDoubler = PlayerPrefs.GetInt(FruitDoublerKey, 0) != 0;
		HasUnlimitedFruit = PlayerPrefs.GetInt(UnlimitedFruitKey, 0) != 0;

		LoadUnlocks (Animals);
		LoadUnlocks (Themes);
		
		// A missing key defaults to running the tutorial until completion.
		TutorialState = (TutorialStates)PlayerPrefs.GetInt(TutorialStateKey, (int)TutorialStates.UntilCompletion);
	}

	private void LoadUnlocks(Unlock[] unlocks)
	{
		for (int i = 0; i < unlocks.Length; i++)
		{
			unlocks[i].Load();
		}
	}

	[ContextMenu("Reset All")]
	private void ResetAll()
	{
		FruitCurrency = 0;
		PlayerPrefs.SetInt(FruitCurrencyKey, 0);
		HasFruitDoubler = false;
		PlayerPrefs.SetInt(FruitDoublerKey, 0);
		HasUnlimitedFruit = false;
		PlayerPrefs.SetInt(UnlimitedFruitKey, 0);

		// Set(false) is followed by Reset, so upgrade levels are cleared as well. None of these
		// flush; the single Save at the end writes everything.
		SetUnlocks(Animals, false, false);
		for (int i = 0; i < Animals.Length; i++)
		{
			Animals[i].Reset(false);
		}
		SetUnlocks(Themes, false, false);
		
		TutorialState = TutorialStates.UntilCompletion;
		PlayerPrefs.SetInt(TutorialStateKey, (int)TutorialState);

		PlayerPrefs.Save();
	}
	
	[ContextMenu("Unlock All")]
	private void UnlockAll()
	{
		HasFruitDoubler = true;
		PlayerPrefs.SetInt(FruitDoublerKey, 1);
		HasUnlimitedFruit = true;
		PlayerPrefs.SetInt(UnlimitedFruitKey, 1);
		
		// Set(true) logs an error and leaves purchasable items locked, so those stay tied to
		// ownership.
		SetUnlocks(Animals, true, false);
		SetUnlocks(Themes, true, false);
		
		PlayerPrefs.Save();
	}
	
	private void SetUnlocks(Unlock[] unlocks, bool unlocked, bool flush)
	{
		for (int i = 0; i < unlocks.Length; i++)
		{
			unlocks[i].Set(unlocked, false);
		}
		if (flush)
		{
			PlayerPrefs.Save();
		}
	}
	
	private void CheckUnlockAchievements()
	{
		// The count of unlocked animals is progress toward one achievement.
		int totalUnlocks = 0;
		for (int i = 0; i < Animals.Length; i++)
		{
			if (Animals[i].Unlocked) { totalUnlocks++; }
		}
		Social.SetAchievement("AllAnimals", totalUnlocks);

		// The upgrades achievement fires only if every non-null path of every animal is at its
		// max, which also holds when there are no animals.
		bool allMaxed = true;
		for (int i = 0; i < Animals.Length; i++)
		{
			UnlockAnimal animal = Animals[i];

			for (int j = 0; j < animal.Archetype.UpgradePaths.Length; j++)
			{
				UpgradePath upgradePath = animal.Archetype.UpgradePaths[j];
				if (upgradePath == null) { continue; }
				int level = animal.UpgradeLevels[j];

				if (level < upgradePath.MaxLevel)
				{
					allMaxed = false;
				}
			}
		}
		if (allMaxed)
		{
			Social.UnlockAchievement("AllUpgrades");
		}
	}
	
	private void OnShoppingLoaded (DORDETEC.LoadStates loadState)
	{
		// Binding happens only once the store reports Loaded.
		if (loadState != DORDETEC.LoadStates.Loaded) { return; }

		DORDETEC.Product[] products = DORDETEC.Shopping.Products;

		for (int i = 0; i < FruitBonuses.Length; i++)
		{
			FruitBonus fruitBonus = FruitBonuses[i];

			for (int j = 0; j < products.Length; j++)
			{
				DORDETEC.Product product = products[j];

				// Bonuses that are already bound are skipped, so a repeated Loaded event attaches
				// no second set of handlers.
				if (fruitBonus.Product != null) { continue; }
				if (fruitBonus.ProductId != product.ProductId) { continue; }
				
				fruitBonus.Product = product;

				Debug.Log("Bound fruit bonus to product " + product.productId + ".");
				// The lambdas capture this iteration's bonus, so each product credits its own
				// amount.
				product.PurchaseConsumed += (purchase) => OnFruitBonusConsumed(fruitBonus, purchase);
				product.PurchasesUpdated += () => OnFruitBonusPurchasesUpdated(fruitBonus);

				// Run once at bind time so that purchases already waiting get consumed.
				OnFruitBonusPurchasesUpdated(fruitBonus);
				break;
			}

			if (fruitBonus.Product == null)
			{
				Debug.LogError("Fruit bonus for amount " + fruitBonus.Amount + " could not be bound to product.");
			}
		}
	}

	private void OnFruitBonusPurchasesUpdated (FruitBonus fruitBonus)
	{
		// Each unconsumed purchase is handed off for consumption; the fruit is credited later, in
		// OnFruitBonusConsumed.
		foreach (DORDETEC.Purchase purchase in fruitBonus.Product.Purchases)
		{
			if (!purchase.IsConsumed)
			{
				DORDETEC.Shopping.ConsumePurchase(purchase);
				Debug.Log("Consuming fruit bonus purchase " + purchase.PurchaseId + ".");
			}
		}
	}
	
	private void OnFruitBonusConsumed (FruitBonus fruitBonus, DORDETEC.Purchase purchase)
	{
		AddFruitCurrency(fruitBonus.Amount, FruitIncomeDomains.Bought);
		Debug.Log("Consumed fruit bonus successfully with purchase " + purchase.PurchaseId + ", adding " + fruitBonus.Amount + " fruit.");
		FruitBonusConsumedSound.Play();
	}
	
	private void OnPurchasesUpdated ()
	{
		// These flags are only ever set here and never cleared, so a perk stays on even if a later
		// purchase list leaves the product out.
		foreach (DORDETEC.Purchase purchase in DORDETEC.Shopping.Purchases)
		{
			if (purchase.Product.ProductId == FruitDoublerProductId)
			{
				HasFruitDoubler = true;
				PlayerPrefs.SetInt(FruitDoublerKey, 1);
				PlayerPrefs.Save();
			}
			if (purchase.Product.ProductId == UnlimitedFruitProductId)
			{
				HasUnlimitedFruit = true;
				PlayerPrefs.SetInt(UnlimitedFruitKey, 1);
				PlayerPrefs.Save();
			}
		}
	}
	
	public void AddFruitCurrency(int amount, FruitIncomeDomains domain)
	{
		if (domain == FruitIncomeDomains.Gathered)
		{
			// The lifetime total takes the raw amount before doubling: gathering 10 with the
			// doubler adds 10 here and 20 to the balance.
			FruitLifetimeTotal += amount;
			PlayerPrefs.SetInt(FruitLifetimeTotalKey, FruitLifetimeTotal);
			CheckFruitLifetimeAchievements();
		}

		if (domain == FruitIncomeDomains.Gathered && HasFruitDoubler)
		{
			amount *= 2;
		}

		// Clamped at zero, so a negative amount cannot push the balance below 0.
		FruitCurrency = Mathf.Max(FruitCurrency + amount, 0);
		PlayerPrefs.SetInt(FruitCurrencyKey, FruitCurrency);
		PlayerPrefs.Save();
	}
	
	private void CheckFruitLifetimeAchievements()
	{
		// Five milestone achievements, FruitTotal0 to FruitTotal4, all receive the same lifetime
		// total.
		int milestonesCount = 5;
		for (int i = 0; i < milestonesCount; i++)
		{
			Social.SetAchievement("FruitTotal" + i, FruitLifetimeTotal);
		}
	}
	
	public bool CanAfford(int amount)
	{
		return HasUnlimitedFruit || FruitCurrency >= amount;
	}

	public bool Spend(int amount)
	{
		// With unlimited fruit nothing is deducted and the call succeeds; otherwise a short
		// balance fails with no change.
		if (HasUnlimitedFruit) { return true; }
		if (FruitCurrency < amount) { return false; }

		FruitCurrency = Mathf.Max(FruitCurrency - amount, 0);
		PlayerPrefs.SetInt(FruitCurrencyKey, FruitCurrency);
		PlayerPrefs.Save();

		return true;
	}

	/// <summary>
	/// Returns true when the item is already unlocked, unlocked now, sent to the store or waiting
	/// for confirmation. It returns false only after showing the too-poor dialog. next is not
	/// called on the store path.
	/// </summary>
	public bool AttemptUnlock<T>(T unlock, Action<T> next) where T : Unlock
	{
		if (unlock.Unlocked)
		{
			if (next != null) { next(unlock); }
			return true;
		}

		Debug.Log("Attempting to unlock " + unlock.Identifier + ".");

		if (HasUnlimitedFruit)
		{
			DoUnlock(unlock);

			CheckUnlockAchievements();
			// DoUnlock can leave a purchasable item locked, so the animal is reloaded only on
			// success.
			if (unlock.Unlocked) { Game.LoadSelectedAnimal(); }
			if (next != null) { next(unlock); }

			return true;
		}

		if (unlock.Purchasable != null)
		{
			Store.Purchase(unlock.Purchasable);
			return true;
		}

		if (CanAfford(unlock.Cost))
		{
			Debug.Log("Showing 'unlock confirmation' dialogue.");
			// The callback runs later, on the player's answer, and DoUnlock checks the state again
			// and spends then.
			ConfirmationButtons.Show(Menus, delegate (bool res)
			{
				if (res)
				{
					DoUnlock(unlock);

					CheckUnlockAchievements();
					if (unlock.Unlocked) { Game.LoadSelectedAnimal(); }
					if (next != null) { next(unlock); }
				}
			}, "spend " + unlock.Cost + " fruit for " + unlock.name + "?"
				
			);
			return true;
		}

		else
		{
			ShowTooPoorDialog(unlock.name, unlock.Cost);
		}
		return false;
	}

	public void ShowTooPoorDialog(string name, int cost, Action<bool> callback = null)
	{
		Debug.Log("Showing 'too poor' dialogue.");
		InformationButtons.Show(Menus, delegate (bool res)
		{
			// The caller's callback runs first, on either answer; on acceptance the shop menu is
			// found in the scene and opened.
			if (callback != null) { callback(res); }

			if (res)
			{
				ShopMenu shopMenu = FindObjectOfType<ShopMenu>();
				Menus.GotoMenu(shopMenu);
			}
		}, "You need " + cost + " fruit for " + name + ".");
	}

	public void DoUnlock(Unlock unlock)
	{
		// The cost is spent only when the item is still locked, and nothing changes if Spend
		// fails.
		if (!unlock.Unlocked && Spend(unlock.Cost))
		{
			unlock.Set(true, true);
		}
	}
	
	public void NotifyTutorialFinished()
	{
		if (IsTutorialEnabled)
		{
			TutorialState = TutorialStates.Off;
			PlayerPrefs.SetInt(TutorialStateKey, (int)TutorialState);
			PlayerPrefs.Save();
		}
	}
}
