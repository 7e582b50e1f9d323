/*
 * Base for persisted unlockable items stored in PlayerPrefs under a key that each subclass
 * supplies. An item counts as unlocked if its stored flag is set or its purchasable is owned; Set
 * refuses to unlock purchasable items.
 */
using UnityEngine;

public abstract class Unlock : MonoBehaviour
{
	[SerializeField]
	bool unlocked;

	public string Identifier;
	public string Description;
	public bool StartsUnlocked;
	public int Cost;
	public Texture2D Icon;
	public Purchasable Purchasable;

	public bool Unlocked { get { return unlocked || (Purchasable != null && Purchasable.IsOwnedOrInOwnedBundle); } }

	public virtual void Load()
	{
		if (Purchasable != null)
		{
			Cost = 0;
			unlocked = StartsUnlocked;
		}
		else
		{
			unlocked = StartsUnlocked || PlayerPrefs.GetInt(GetBaseKey()) != 0;
		}
	}

	public virtual void Save(bool flush)
	{
		// Skips the write for items that start unlocked and are still unlocked.
		if (!Unlocked || !StartsUnlocked)
		{
			PlayerPrefs.SetInt(GetBaseKey(), Unlocked ? 1 : 0);
		}

		if (flush)
		{
			PlayerPrefs.Save();
		}
	}

	public void Set(bool unlocked, bool flush)
	{
		if (Purchasable != null && unlocked)
		{
			Debug.LogError("Attempted to buy an upgrade without purchasing!");
			return;
		}

		this.unlocked = unlocked;
		Save(flush);
	}

	protected abstract string GetBaseKey();
}
