/*
 * An unlockable animal that also keeps one upgrade level for each upgrade path of its archetype,
 * each stored under its own PlayerPrefs key. Load must run before the level methods because it
 * allocates UpgradeLevels. Null paths are skipped, count as maxed and cost nothing.
 */
using UnityEngine;

public class UnlockAnimal : Unlock
{
	public AnimalArchetype Archetype;
	public int[] UpgradeLevels;
	public AnimalVisuals Visuals;
	public int UpgradeCostConstant;
	public int UpgradeCostLevelFactor;

	public override void Load ()
	{
		base.Load ();

		// Sized to the archetype's paths so that index i matches UpgradePaths[i]; a missing key
		// reads as level 0.
		UpgradeLevels = new int[Archetype.UpgradePaths.Length];

		for (int i = 0; i < Archetype.UpgradePaths.Length; i++)
		{
			UpgradePath upgradePath = Archetype.UpgradePaths[i];
			if (upgradePath == null) { continue; }

			UpgradeLevels[i] = PlayerPrefs.GetInt(GetUpgradeKey(upgradePath), 0);
		}
	}

	public override void Save(bool flush)
	{
		for (int i = 0; i < Archetype.UpgradePaths.Length; i++)
		{
			UpgradePath upgradePath = Archetype.UpgradePaths[i];
			if (upgradePath == null) { continue; }

			PlayerPrefs.SetInt(GetUpgradeKey(upgradePath), UpgradeLevels[i]);
		}

		base.Save(flush);
	}

	public void Reset(bool flush)
	{
		for (int i = 0; i < UpgradeLevels.Length; i++)
		{
			UpgradeLevels[i] = 0;
		}
		Save(flush);
	}

	public bool IsUpgradeMaxed(int index)
	{
		UpgradePath upgradePath = Archetype.UpgradePaths[index];
		if (upgradePath == null) { return true; }

		return UpgradeLevels[index] >= upgradePath.MaxLevel;
	}

	public bool LevelUpUpgrade(int index)
	{
		UpgradePath upgradePath = Archetype.UpgradePaths[index];
		if (upgradePath == null) { return false; }

		if (UpgradeLevels[index] >= upgradePath.MaxLevel) { return false; }
		
		UpgradeLevels[index]++;
		// Each level-up saves and flushes at once, and that includes the base unlock flag.
		Save(true);

		return true;
	}

	public int GetUpgradeCost(int index)
	{
		UpgradePath upgradePath = Archetype.UpgradePaths[index];
		if (upgradePath == null) { return 0; }

		// The cost grows linearly with the level: with constant 100 and factor 50, an upgrade at
		// level 2 costs 100 + 2 × 50 = 200.
		return UpgradeCostConstant + UpgradeLevels[index] * UpgradeCostLevelFactor;
	}

	protected override string GetBaseKey()
	{
		return "Unlocks.Animals." + Identifier;
	}

	public string GetLevelKey()
	{
		return GetBaseKey() + ".Level";
	}

	public string GetUpgradeKey(UpgradePath upgradePath)
	{
		return GetBaseKey() + ".Upgrade." + upgradePath.Identifier;
	}
}
